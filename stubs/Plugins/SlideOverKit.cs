// Stand-in for the SlideOverKit package (namespace SlideOverKit), which no package registry here serves.
// Some files import the namespace but use none of its types, so it only has to exist.
namespace SlideOverKit
{
    /// <summary>
    /// Makes the namespace exist for the files that import it; the callers use no type from it.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

// The shell imports these namespaces of the menu without using a type from them; a namespace
// exists only through a type, so each holds one internal marker.

namespace Bravatec.Xamarin.Forms.Menu.Enums
{
    /// <summary>
    /// Marks the namespace.
    /// </summary>
    internal static class MenuEnumsNamespace
    {
    }
}

namespace Bravatec.Xamarin.Forms.Menu.Abstracts
{
    /// <summary>
    /// Marks the namespace.
    /// </summary>
    internal static class MenuAbstractsNamespace
    {
    }
}

// Placeholders for types that other helpers write; the contracts need them to compile.
// This file is deleted at merge.

namespace Bravatec.Xamarin.Forms
{
    /// <summary>Placeholder for the data-access Location (a map position).</summary>
    public class Location
    {
    }
}

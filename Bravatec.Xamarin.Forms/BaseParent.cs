namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Shared statics of the maker's parent pages; Videos imports it with using static.
    /// </summary>
    public static class BaseParent
    {
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Whether the page on screen wants a notice before the user navigates away from it (the
    /// incident form sets it).
    /// </summary>
    public static class PreNavigationNotice
    {
        /// <summary>
        /// True while the notice is wanted.
        /// </summary>
        public static bool Active { get; set; }
    }
}

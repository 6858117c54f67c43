namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user below another in the hierarchy.
    /// </summary>
    public class Descendant
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }
    }
}

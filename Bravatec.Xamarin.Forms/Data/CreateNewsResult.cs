namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Answer of CreateNews: the new news item and how many it was sent to.
    /// </summary>
    public class CreateNewsResult
    {
        /// <summary>News id.</summary>
        public int NewsId { get; set; }

        /// <summary>Total recipients.</summary>
        public int TotalRecipients { get; set; }
    }
}

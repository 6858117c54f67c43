namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course a single user may take, with their progress.
    /// </summary>
    public class SingleUsersValidUsers_View
    {
        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Current status.</summary>
        public string CurrentStatus { get; set; }

        /// <summary>Percentage complete.</summary>
        public double PercentageComplete { get; set; }
    }
}

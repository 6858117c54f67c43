namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course an employee may take, with their progress.
    /// </summary>
    public class MultiUsersValidUsers_Employees_View
    {
        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Current status.</summary>
        public string CurrentStatus { get; set; }

        /// <summary>Percentage complete.</summary>
        public double PercentageComplete { get; set; }
    }
}

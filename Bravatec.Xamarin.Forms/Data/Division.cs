namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A division of the company.
    /// </summary>
    public class Division
    {
        /// <summary>Division id.</summary>
        public int DivisionId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A division of the company.
    /// </summary>
    public class Division
    {
        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

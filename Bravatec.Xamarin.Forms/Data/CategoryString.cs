namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A social learning category.
    /// </summary>
    public class CategoryString
    {
        /// <summary>Category.</summary>
        public string Category { get; set; }
    }
}

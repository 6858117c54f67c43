namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A pathway.
    /// </summary>
    public class GetPathwayResult
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A resource a user has viewed.
    /// </summary>
    public class GetMultiUserResourcesViewedResult
    {
        /// <summary>Resource id.</summary>
        public int ResourceId { get; set; }
    }
}

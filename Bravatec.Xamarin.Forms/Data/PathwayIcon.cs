namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An icon of a pathway folder or item.
    /// </summary>
    public class PathwayIcon
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Pathway icon id.</summary>
        public int? Pathway_Icon_Id { get; set; }

        /// <summary>Where the image is served from.</summary>
        public string CDN_Address { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A category of resources.
    /// </summary>
    public class ResourceCategories
    {
        /// <summary>Resource category id.</summary>
        public int ResourceCategoryId { get; set; }

        /// <summary>Parent category id.</summary>
        public int ParentCategoryId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

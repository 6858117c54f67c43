namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course product of the company, with how to launch it.
    /// </summary>
    public class ProductsUsed
    {
        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Custom course id.</summary>
        public int CustomCourseId { get; set; }

        /// <summary>Title.</summary>
        public string Title { get; set; }

        /// <summary>Colour.</summary>
        public string Colour { get; set; }

        /// <summary>Icon url.</summary>
        public string IconUrl { get; set; }

        /// <summary>Image url.</summary>
        public string ImageUrl { get; set; }

        /// <summary>Scorm launch url.</summary>
        public string ScormLaunchUrl { get; set; }

        /// <summary>HTML5 live.</summary>
        public int HTML5Live { get; set; }

        /// <summary>Enabled.</summary>
        public bool Enabled { get; set; }

        /// <summary>Disabled title.</summary>
        public string DisabledTitle { get; set; }

        /// <summary>Disabled reason.</summary>
        public string DisabledReason { get; set; }
    }
}

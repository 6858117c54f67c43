namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A course a user may take, with their progress.
    /// </summary>
    public class ValidProduct
    {
        /// <summary>Product id.</summary>
        public int ProductId { get; set; }

        /// <summary>Custom course id.</summary>
        public int CustomCourseId { get; set; }

        /// <summary>Current status.</summary>
        public string CurrentStatus { get; set; }

        /// <summary>Percentage complete.</summary>
        public int PercentageComplete { get; set; }

        /// <summary>Order.</summary>
        public int Order { get; set; }

        /// <summary>Type.</summary>
        public string Type { get; set; }
    }
}

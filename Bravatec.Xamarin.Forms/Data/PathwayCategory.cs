namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A category of a pathway.
    /// </summary>
    public class PathwayCategory
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Order index.</summary>
        public int Order_Index { get; set; }
    }
}

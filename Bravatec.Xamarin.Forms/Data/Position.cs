namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A job position.
    /// </summary>
    public class Position
    {
        /// <summary>Position id.</summary>
        public int PositionId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

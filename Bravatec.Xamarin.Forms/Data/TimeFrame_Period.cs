namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A period of the points time frame.
    /// </summary>
    public class TimeFrame_Period
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user who trains on events.
    /// </summary>
    public class EventTrainer
    {
        /// <summary>Event trainer id.</summary>
        public int EventTrainerId { get; set; }
    }
}

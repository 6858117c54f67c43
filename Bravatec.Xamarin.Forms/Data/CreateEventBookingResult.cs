namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Answer of the event booking procedures.
    /// </summary>
    public class CreateEventBookingResult
    {
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A generic configuration key.
    /// </summary>
    public class Generic_Configuration_Keys
    {
    }
}

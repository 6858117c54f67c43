namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A generic configuration level (table).
    /// </summary>
    public class Generic_Configuration_Tables
    {
    }
}

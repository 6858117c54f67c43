namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A note held against a generic configuration object.
    /// </summary>
    public class GenericNotes
    {
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An authorisation a user may be signed off for.
    /// </summary>
    public class Authorisations
    {
    }
}

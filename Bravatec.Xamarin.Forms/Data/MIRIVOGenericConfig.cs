namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A configuration value of the stats service.
    /// </summary>
    public class MIRIVOGenericConfig
    {
    }
}

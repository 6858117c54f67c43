namespace Bravatec.Xamarin.Forms.Visuals
{
    /// <summary>
    /// Factory of shared visuals; SurveyInfo imports it with using static.
    /// </summary>
    public static class VisualFactory
    {
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Whether a feature applies to a user.
    /// </summary>
    public class CheckMultiUserFeatureResult
    {
        /// <summary>Feature name.</summary>
        public string FeatureName { get; set; }

        /// <summary>1 when the feature applies.</summary>
        public int Applicable { get; set; }
    }
}

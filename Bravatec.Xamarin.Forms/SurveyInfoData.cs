using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Look and texts of the survey information and section introduction pages.
    /// </summary>
    public class SurveyInfoData
    {
        #region Texts

        /// <summary>Introduction to surveys.</summary>
        public string Description { get; set; }

        /// <summary>Text of the button of a survey not yet started.</summary>
        public string NotStartedButtonText { get; set; } = "Start Survey";

        /// <summary>Text of the button of a survey already started.</summary>
        public string StartedButtonText { get; set; } = "Resume Survey";

        #endregion

        #region Look

        /// <summary>Background image of the pages.</summary>
        public ImageSource BackgroundImageSource { get; set; }

        /// <summary>Colour of the panel behind the text.</summary>
        public Color TextPanelColor { get; set; } = Color.White;

        /// <summary>Opacity of the panel behind the text.</summary>
        public double TextPanelOpacity { get; set; } = 0.9;

        /// <summary>Header text colour.</summary>
        public Color HeaderTextColor { get; set; } = Color.Black;

        /// <summary>Description text colour.</summary>
        public Color DescriptionTextColor { get; set; } = Color.Black;

        /// <summary>Button background colour.</summary>
        public Color ButtonBackgroundColor { get; set; } = Color.Default;

        /// <summary>Button text colour.</summary>
        public Color ButtonTextColor { get; set; } = Color.Default;

        /// <summary>Button border colour.</summary>
        public Color ButtonBorderColor { get; set; } = Color.Default;

        /// <summary>Button border thickness.</summary>
        public double ButtonBorderThickness { get; set; }

        /// <summary>Button font size.</summary>
        public double ButtonFontSize { get; set; } = 14;

        #endregion
    }
}

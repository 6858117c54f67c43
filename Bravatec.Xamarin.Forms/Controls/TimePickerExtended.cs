using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The time picker of the incident forms, with a placeholder colour for the platform renderer
    /// (a <see cref="TimePicker"/> always shows a time, so Xamarin.Forms itself draws no
    /// placeholder).
    /// </summary>
    public class TimePickerExtended : TimePicker
    {
        #region Bindable properties

        /// <summary>
        /// The bindable property of <see cref="PlaceholderTextColor"/>.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextColorProperty =
            BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color), typeof(TimePickerExtended), Color.Default);

        #endregion

        #region Properties

        /// <summary>
        /// The colour of the placeholder text.
        /// </summary>
        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue(PlaceholderTextColorProperty); }
            set { SetValue(PlaceholderTextColorProperty, value); }
        }

        #endregion
    }
}

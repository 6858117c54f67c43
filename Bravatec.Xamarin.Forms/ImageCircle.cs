using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An image clipped to a circle; it carries the border colour and width a renderer draws.
    /// </summary>
    public class ImageCircle : Image
    {
        #region Bindable properties

        /// <summary>Border colour.</summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ImageCircle), Color.Transparent);

        /// <summary>Border width.</summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(ImageCircle), 0d);

        /// <summary>Whether the image is scaled down to the view's size when loaded.</summary>
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(ImageCircle), false);

        /// <summary>Border colour.</summary>
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>Border width.</summary>
        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        /// <summary>Whether the image is scaled down to the view's size when loaded.</summary>
        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }

        #endregion

        #region Layout

        /// <summary>Clips the image to the circle that fits its new size.</summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            double d_Radius = System.Math.Min(width, height) / 2;
            Clip = new EllipseGeometry(new Point(width / 2, height / 2), d_Radius, d_Radius);
        }

        #endregion
    }
}

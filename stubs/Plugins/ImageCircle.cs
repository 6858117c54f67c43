// Stand-in for the Xam.Plugins.Forms.ImageCircle package (namespace ImageCircle.Forms.Plugin.Abstractions),
// which no package registry here serves. CircleImage is a Xamarin.Forms Image that keeps the circle's
// colours and border; with no renderer here nothing clips it to a circle.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    /// <summary>
    /// An image shown in a circle, with a border and a fill colour behind it.
    /// </summary>
    public class CircleImage : Image
    {
        #region Properties
        /// <summary>
        /// Colour of the circle's border.
        /// </summary>
        public Color BorderColor { get; set; }

        /// <summary>
        /// Width of the circle's border.
        /// </summary>
        public int BorderThickness { get; set; }

        /// <summary>
        /// Colour that fills the circle behind the image.
        /// </summary>
        public Color FillColor { get; set; }
        #endregion
    }
}

using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Pieces the list row cells share. Rows bind to their item's TitleText, DescriptionText,
    /// TextColour, BackgroundColour, DividerColour, Spacing, IconUrl and RightIcon, as the list
    /// items of the screens name them.
    /// </summary>
    internal static class CellParts
    {
        #region Constants

        /// <summary>Side of a row icon.</summary>
        internal const int IconSize = 38;

        #endregion

        #region Parts

        /// <summary>A label bound to a text property, coloured by the item's TextColour.</summary>
        internal static Label BoundLabel(string s_TextPath, double d_FontSize)
        {
            Label lbl = new Label
            {
                FontSize = d_FontSize,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center
            };
            lbl.SetBinding(Label.TextProperty, s_TextPath);
            lbl.SetBinding(Label.TextColorProperty, "TextColour");
            return lbl;
        }

        /// <summary>An icon bound to the item's IconUrl.</summary>
        internal static Image Icon()
        {
            Image img = new Image
            {
                WidthRequest = IconSize,
                HeightRequest = IconSize,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            img.SetBinding(Image.SourceProperty, "IconUrl");
            return img;
        }

        /// <summary>
        /// Puts a row's content on the item's BackgroundColour with a one-unit divider in the
        /// item's DividerColour along its bottom edge.
        /// </summary>
        internal static View Framed(View v_Content)
        {
            Grid g_Root = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            g_Root.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColour");
            g_Root.Children.Add(v_Content);
            BoxView bv_Divider = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.End };
            bv_Divider.SetBinding(VisualElement.BackgroundColorProperty, "DividerColour");
            g_Root.Children.Add(bv_Divider);
            return g_Root;
        }

        #endregion
    }
}

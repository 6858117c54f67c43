using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// List row with a title and a description, a leading gap of the item's Spacing, and an
    /// optional view at the end taken from the item's RightIcon.
    /// </summary>
    public class ListViewRow : ViewCell
    {
        #region RightIcon

        /// <summary>The item's extra view at the end of the row.</summary>
        public static readonly BindableProperty RightIconProperty =
            BindableProperty.Create(nameof(RightIcon), typeof(View), typeof(ListViewRow), null, propertyChanged: OnRightIconChanged);

        /// <summary>The item's extra view at the end of the row.</summary>
        public View RightIcon
        {
            get { return (View)GetValue(RightIconProperty); }
            set { SetValue(RightIconProperty, value); }
        }

        #endregion

        #region Fields

        private readonly ContentView cv_Right;

        #endregion

        #region Constructor

        /// <summary>Builds the row and binds it to the item.</summary>
        public ListViewRow()
        {
            Grid g_Row = new Grid { Padding = new Thickness(8, 4), ColumnSpacing = 6, RowSpacing = 0 };
            ColumnDefinition cd_Spacing = new ColumnDefinition();
            cd_Spacing.SetBinding(ColumnDefinition.WidthProperty, "Spacing");
            g_Row.ColumnDefinitions.Add(cd_Spacing);
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            StackLayout sl_Text = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center };
            sl_Text.Children.Add(CellParts.BoundLabel("TitleText", 14));
            sl_Text.Children.Add(CellParts.BoundLabel("DescriptionText", 11));
            g_Row.Children.Add(sl_Text, 1, 0);

            cv_Right = new ContentView { VerticalOptions = LayoutOptions.Center };
            g_Row.Children.Add(cv_Right, 2, 0);

            this.SetBinding(RightIconProperty, "RightIcon");
            View = CellParts.Framed(g_Row);
        }

        #endregion

        #region Handlers

        private static void OnRightIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ListViewRow)bindable).cv_Right.Content = newValue as View;
        }

        #endregion
    }

    /// <summary>
    /// List row with the item's StartText at the start and EndText at the end.
    /// </summary>
    public class ListViewRowTextStartAndEnd : ViewCell
    {
        /// <summary>Builds the row and binds it to the item.</summary>
        public ListViewRowTextStartAndEnd()
        {
            Grid g_Row = new Grid { Padding = new Thickness(8, 4), ColumnSpacing = 6 };
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            g_Row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g_Row.Children.Add(CellParts.BoundLabel("StartText", 14), 0, 0);
            Label lbl_End = CellParts.BoundLabel("EndText", 12);
            lbl_End.HorizontalTextAlignment = TextAlignment.End;
            g_Row.Children.Add(lbl_End, 1, 0);
            View = CellParts.Framed(g_Row);
        }
    }

    /// <summary>
    /// List row with the item's icon and title.
    /// </summary>
    public class ListViewRowWithIconNoDesc : ViewCell
    {
        /// <summary>Builds the row and binds it to the item.</summary>
        public ListViewRowWithIconNoDesc()
        {
            StackLayout sl_Row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(8, 4), Spacing = 8 };
            sl_Row.Children.Add(CellParts.Icon());
            sl_Row.Children.Add(CellParts.BoundLabel("TitleText", 14));
            View = CellParts.Framed(sl_Row);
        }
    }

    /// <summary>
    /// List row with the item's icon, title and description.
    /// </summary>
    public class ListViewRowWithIcon : ViewCell
    {
        /// <summary>Builds the row and binds it to the item.</summary>
        public ListViewRowWithIcon()
        {
            View = CellParts.Framed(IconRow());
        }

        /// <summary>The icon, then the title over the description.</summary>
        internal static StackLayout IconRow()
        {
            StackLayout sl_Text = new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            sl_Text.Children.Add(CellParts.BoundLabel("TitleText", 14));
            sl_Text.Children.Add(CellParts.BoundLabel("DescriptionText", 11));
            StackLayout sl_Row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(8, 4), Spacing = 8 };
            sl_Row.Children.Add(CellParts.Icon());
            sl_Row.Children.Add(sl_Text);
            return sl_Row;
        }
    }
}

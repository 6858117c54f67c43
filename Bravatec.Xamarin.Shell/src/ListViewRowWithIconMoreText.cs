/*
 * Defines a list cell with an icon, three stacked labels and a bottom divider. Their texts and
 * colours are bound by property name to the cell's binding context. The constructor builds the
 * view tree once and keeps the horizontal row in RowStack. Setting RightIcon later adds, swaps or
 * removes a view in that row through the property-changed callback.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Shell;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewRowWithIconMoreText : ViewCell
    {

        #region RightIcon
        /// <summary>
        /// Downsample target for the icon, in device-independent units because
        /// DownsampleUseDipUnits is set.
        /// </summary>
        public const int IconSize = 38;
        /// <summary>
        /// The null default means the callback does not run at construction. Later value changes go
        /// to HandleCellProperyChanged, which edits RowStack.
        /// </summary>
        public static readonly BindableProperty RightIconProperty = BindableProperty.Create<ListViewRowWithIconMoreText, View>(
          p => p.RightIcon, null, BindingMode.OneWay,
          null,
          HandleCellProperyChanged);

        public View RightIcon
        {
            get
            {
                return (View)GetValue(RightIconProperty);
            }
            set
            {
                SetValue(RightIconProperty, value);
            }
        }

        public StackLayout RowStack { get; set; }
        #endregion

        #region Ctor
        public ListViewRowWithIconMoreText()
        {


            var root = new Grid();

            // Cached images are kept for 40 seconds, and loading runs at highest priority after a
            // loading delay of 10.
            var icon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                DownsampleWidth = IconSize,
                DownsampleHeight = IconSize,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                LoadingDelay = 10,
                LoadingPriority = FFImageLoading.Work.LoadingPriority.Highest,
                CacheDuration = new TimeSpan(0, 0, 40)

            };
            icon.SetBinding(CachedImage.SourceProperty, "IconUrl");
            // 38 + 16 gives 54 units per side, which leaves a margin around the 38-unit
            // downsampled image.
            icon.WidthRequest = icon.HeightRequest = IconSize + 16;
            // The shadowless, transparent frame serves only to add 3 units of padding around the
            // icon.
            var iconClose = new Frame() { HasShadow = false };
            iconClose.BackgroundColor = Color.Transparent;
            iconClose.Padding = 3;
            iconClose.Content = icon;



            var headerLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 10,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            headerLabel.SetBinding(Label.TextProperty, "HeaderText");
            headerLabel.SetBinding(Label.TextColorProperty, "HeaderTextColour");

            // text label
            var textLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            textLabel.SetBinding(Label.TextProperty, "TitleText");
            textLabel.SetBinding(Label.TextColorProperty, "TitleTextColour");
            textLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

            var descLabel = new Label
            {
                TextColor = Color.FromHex("666666"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 10,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            descLabel.SetBinding(Label.TextProperty, "DescriptionText");
            descLabel.SetBinding(Label.TextColorProperty, "DescriptionTextColour");

            // Row 0 sizes to the header, and rows 1 and 2 split the remaining height equally as
            // star rows.
            var innerStack = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 2
            };


            innerStack.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            innerStack.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            innerStack.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            innerStack.Children.Add(headerLabel);
            innerStack.Children.Add(textLabel, 0, 1);
            innerStack.Children.Add(descLabel, 0, 2);

            // The row holds the icon frame first and the text grid second, and any RightIcon is
            // appended after them.
            RowStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };

            RowStack.Children.Add(iconClose);
            RowStack.Children.Add(innerStack);
            RowStack.SetBinding(StackLayout.BackgroundColorProperty, "BackgroundColour");
            root.Children.Add(RowStack);

            // The divider shares the root grid's single cell with the row. Because it is 1 unit
            // high and aligned to End, it draws as a line along the bottom.
            var dividerView = new BoxView();
            dividerView.HeightRequest = 1;
            dividerView.VerticalOptions = LayoutOptions.End;
            dividerView.SetBinding(BoxView.BackgroundColorProperty, "DividerColour");
            root.Children.Add(dividerView);
            View = root;

        }

        /// <summary>
        /// If both values are null, or there is no cell or RowStack, nothing happens. A null value
        /// replacing a view removes that view. Otherwise the old view is swapped for the new one.
        /// Any exception from these child edits is swallowed.
        /// </summary>
        private static void HandleCellProperyChanged(BindableObject bindable, object oldValue, object newValue)
        {

            try
            {

                var viewCell = bindable as ListViewRowWithIconMoreText;
                if (viewCell == null || viewCell.RowStack == null || (oldValue == null && newValue == null))
                    return;

                if (newValue == null && oldValue != null && oldValue is View && viewCell.RowStack.Children.Contains(oldValue as View))
                {
                    viewCell.RowStack.Children.Remove(oldValue as View);
                    return;
                }

                // A non-null value that is not a View leaves the row unchanged, including any old
                // view still in it.
                if (!(newValue is View))
                    return;

                // The old view is removed when a non-null value replaces another, so only the new
                // one stays in the row.
                if (oldValue is View && viewCell.RowStack.Children.Contains(oldValue as View))
                    viewCell.RowStack.Children.Remove(oldValue as View);
                // The new view is appended after the existing children, so it sits at the right
                // end of the row.
                viewCell.RowStack.Children.Add(newValue as View);
            }
            catch { }

        }

        #endregion

    }
}

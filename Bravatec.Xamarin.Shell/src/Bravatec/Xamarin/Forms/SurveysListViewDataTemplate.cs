/*
 * Defines the list cell for a survey: a 30-unit title row above a 25-unit row that splits evenly
 * into an end-date half and a status half, each an icon beside a label. All text and the cell
 * background come from bindings to the item's formatted properties. The status icon is chosen from
 * the bound status text whenever the cell's data item changes.
 */
using System;

using Xamarin.Forms;
using FFImageLoading.Forms;


namespace Bravatec.Xamarin.Forms
{
	public class SurveysListViewDataTemplate : ViewCell
    {
        private readonly Grid cellGrid;

        public SurveysListViewDataTemplate() : base()
        {
            // Fixed row heights give every cell 55 units of content, plus 10 units of padding
            // above and below, for 75 in all.
            cellGrid = new Grid
            {
                Padding = new Thickness(0, 10),
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                RowDefinitions = { new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) }, new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) } },
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // The item must expose a property named BackgroundColour, with that spelling, for the
            // cell colour to follow the item.
            cellGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColour"));
         
            Label titleLabel = new Label
            {
                Margin = new Thickness(10,0,0,5),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Long titles are cut off at the end rather than wrapped, so they stay within the
            // fixed 30-unit row.
            titleLabel.SetBinding(Label.TextProperty, new Binding("TitleFormatted"));
            
            cellGrid.Children.Add(titleLabel, 0, 0);

            
            var dateView = new Grid
            {
                Padding = new Thickness(0,0),
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
				RowSpacing = 0,
				ColumnSpacing = 0,
                BackgroundColor= Color.Transparent
            };


            // Stars of 0.2 and 0.8 give the icon a fifth of this half-row and the label the rest;
            // the status grid below uses the same split.
            var dateLeftGrid = new Grid
            {
                Padding = new Thickness(5, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(0.2, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) }
                },
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
			    BackgroundColor = Color.Transparent
            };


            var endDateLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            endDateLabel.SetBinding(Label.TextProperty, new Binding("EndDateFormatted"));

            
            // The date icon is always the same image, loaded from an embedded resource.
            Image dateImage = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.survey_date.png"), Aspect = Aspect.AspectFit };
            
            dateLeftGrid.Children.Add(dateImage, 0, 0);
            dateLeftGrid.Children.Add(endDateLabel, 1, 0);

            var statusLeftGrid = new Grid
            {
                Padding = new Thickness(5, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(0.2, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) }
                },
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                BackgroundColor = Color.Transparent
            };

            Label statusLabel = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusFormatted"));

            // The cell starts with the not-started icon, which shows until a status text is
            // available.
            Image statusImage = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.survey_not_started.png"), Aspect = Aspect.AspectFit };
            // The icon is swapped only when the binding context changes, so a later change to
            // StatusFormatted on the same item updates the text but not the icon. A null status
            // text leaves the current icon in place, which in a reused cell is the previous item's
            // icon.
            statusLabel.BindingContextChanged += (sender, e) =>
            {
                if (statusLabel == null || statusLabel.Text == null)
                    return;

                // Builds the resource name from the status text, lower-cased with spaces turned
                // into underscores, so "In Progress" becomes survey_in_progress.png.
                statusImage.Source =ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.survey_" +  statusLabel.Text.ToLower().Replace(" ","_") + ".png");
            };

            
            statusLeftGrid.Children.Add(statusImage, 0, 0);
            statusLeftGrid.Children.Add(statusLabel, 1, 0);
            // Each half of the second row holds one icon-and-label grid, with the date on the left
            // and the status on the right.
            dateView.Children.Add(dateLeftGrid, 0,0);
            dateView.Children.Add(statusLeftGrid,1, 0);
           
            cellGrid.Children.Add(dateView, 0, 1);

            View = cellGrid;
        }
    }
}

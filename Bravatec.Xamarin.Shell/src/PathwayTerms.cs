/*
 * Builds a horizontal scrolling strip of tabs, one per PathwayItem ordered by GroupOrder and
 * filtered by ActionTypes. The tab whose AlternativeAction equals the current page's ClassId gets
 * the selected text colour and an underline BoxView. Every other tab shares one tap recognizer
 * that fades the tapped tab and asks the parent carousel to switch to that tab's ClassId. After
 * construction, a one-shot 750 ms timer scrolls the strip toward the underlined tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PathwayTerms : ScrollView
    {
        /// <summary>
        /// Its ClassId decides which tab is drawn as active and left without a tap handler.
        /// </summary>
        PathwayAction sp_CurrentPage;
        StackLayout sl;

        PathwayCarousel pc_Parent;

        /// <summary>
        /// Total width of the tab row; it is only meaningful once the layout has been measured.
        /// </summary>
        internal double PathwayActionsWidth
        {
            get
            {
                return sl.Width;
            }
        }

        /// <summary>
        /// Build parent/sub menu switch for new Carousel.
        /// </summary>
        public PathwayTerms(DataManager dm, List<PathwayItem> l_Folders, PathwayCarousel pc, PathwayAction CurrentPage, string ActionTypes = "")
        {
            pc_Parent = pc;
            sp_CurrentPage = CurrentPage;
            BackgroundColor = dm.Options.PathwayCarouselBG;
            Padding = 0;
            HeightRequest = 45;

            Orientation = ScrollOrientation.Horizontal;
            sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0
            };
            Content = sl;

            // A single recognizer is shared by all inactive tabs; the handler tells them apart
            // through the sender's ClassId.
            TapGestureRecognizer tgrSwitch = new TapGestureRecognizer();
            
            foreach (PathwayItem p in l_Folders.OrderBy(o => o.GroupOrder))
            {
                // An empty ActionTypes keeps every item, and items with a null AlternativeAction
                // are always kept; otherwise a substring match is required.
                if (ActionTypes == "" || p.AlternativeAction == null || p.AlternativeAction.Contains(ActionTypes))
                {
                    // Create a grid for the item
                    Grid sp_folder = new Grid
                    {
                        ClassId = p.AlternativeAction,
                        Padding = new Thickness(25, 5),
                        BackgroundColor = dm.Options.PathwayCarouselBG
                    };

                    // Add label
                    Label lblCategory = new Label
                    {
                        XAlign = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 12,
                        TextColor = CurrentPage.ClassId == p.AlternativeAction ? dm.Options.SelectedTabText : dm.Options.TabText
                    };
                    string sp_CatOverride = p.AlternativeAction;
                    // Categorising changes only the label text; ClassId and the active-tab test
                    // still use AlternativeAction.
                    if (pc.b_CategoriseItems) { sp_CatOverride = p.CategoryAction; }
                    // A null key becomes an empty label; two keys are matched case-insensitively
                    // to friendlier text, and any other key is shown as is.
                    switch ((sp_CatOverride ?? "").ToLower())
                    {
                        case "elearning":
                            lblCategory.Text = "Courses";
                            break;
                        case "authorisationgroups":
                            lblCategory.Text = "Authorisation Groups";
                            break;
                        default:
                            lblCategory.Text = sp_CatOverride;
                            break;
                    }
                    sp_folder.Children.Add(lblCategory);

                    // ScrollIntoView locates the active tab by looking for this BoxView.
                    if (CurrentPage.ClassId == p.AlternativeAction)
                    {
                        sp_folder.Children.Add(new BoxView
                        {
                            HeightRequest = 2,
                            BackgroundColor = dm.Options.AlternatingRowBackground1,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            Margin = new Thickness(0, 0, 0, 5),
                            VerticalOptions = LayoutOptions.End
                        });
                    }

                    // Add to the page
                    sl.Children.Add(sp_folder);

                    // Add Gesture Recognition to non-active items
                    if (CurrentPage.ClassId != sp_folder.ClassId)
                    {
                        // The active tab gets no recognizer, so tapping it does nothing.
                        sp_folder.GestureRecognizers.Add(tgrSwitch);
                    }
                }
            }

            tgrSwitch.Tapped += (sender, e) => 
            {
                Grid sp = (Grid)sender;
                // Drops to half opacity and fades back as tap feedback before the switch.
                sp.Opacity = 0.5;
                sp.FadeTo(1);

                pc_Parent.SwitchPage(sp.ClassId);
            };

            // The field initializer has already run, so this passes 0.
            DelayedScrollIntoView(d_DeviceWidth);
        }

        double d_DeviceWidth = 0;

        internal void DelayedScrollIntoView(double DeviceWidth)
        {
            d_DeviceWidth = DeviceWidth;
            // ScrollIntoView returns false, so the timer fires only once.
            Device.StartTimer(new TimeSpan(0, 0, 0, 0, 750), ScrollIntoView);
        }

        bool ScrollIntoView()
        {
            int i = 0;
            foreach (Grid sp in sl.Children)
            {
                // A tab holding a BoxView is the active one, so counting stops there.
                if (sp.Children.Count(cw => cw.GetType().ToString().EndsWith("BoxView")) > 0)
                {
                    break;
                }
                // Assumes roughly 90 units per tab before the active one; with the active tab
                // fourth, i becomes 270.
                i = i + 90;
            }

            // Offsets up to 180, meaning the active tab is among the first three, leave the strip
            // at its start.
            if (i <= 180) { i = 0; }
            ScrollToAsync(i, 0, true);

            return false;
        }
    }
}

/*
 * Builds the horizontal tab strip for the appraisals screen. It always has a User Appraisals tab,
 * and a Staff Appraisals tab beside it when the user has descendants or the staff button option is
 * on. The tab for the page passed in uses the selected colours and gets no tap handler. Tapping
 * any other tab fades it and asks the owning AppraisalsPage to switch page. The owner later calls
 * DelayedScrollIntoView with the device width so that, on the staff page, the strip scrolls right
 * to show the staff tab.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class AppraisalsNavButtons : ScrollView
    {
        /// <summary>
        /// The page this strip was built for; it picks the highlighted tab and decides in
        /// ScrollIntoView whether any scrolling happens.
        /// </summary>
        AppraisalsPage.AppraisalsPages sp_CurrentPage;
        Grid g_Container;
        internal double AppraisalNavButtonsWidth { get { return g_Container.Width; } }

        /// <summary>
        /// Stored by DelayedScrollIntoView and read by ScrollIntoView when its timer fires.
        /// </summary>
        double d_DeviceWidth;
        AppraisalsPage s_ParentPage;

        public AppraisalsNavButtons(DataManager DataManager, AppraisalsPage AppCarousel, AppraisalsPage.AppraisalsPages CurrentPage)
        {
            s_ParentPage = AppCarousel;
            sp_CurrentPage = CurrentPage;
            BackgroundColor = DataManager.Options.TabBackground;
            Padding = 0;
            HeightRequest = 50;
            Orientation = ScrollOrientation.Horizontal;

            g_Container = new Grid() { HorizontalOptions = LayoutOptions.FillAndExpand, ColumnSpacing = 0 };
            g_Container.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The second star column is added under the same condition that adds the staff tab
            // below, so two tabs share the width equally and a lone user tab fills it.
            if (DataManager.MultiUser.HasDescendants || DataManager.MultiUser.ShowStaffAppraisalsButton) g_Container.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            Content = g_Container;

            Grid g_UserAppraisalsBtn = new Grid() { Padding = new Thickness(0), BackgroundColor = CurrentPage == AppraisalsPage.AppraisalsPages.UserAppraisals ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            Label lbl_UserAppraisalsBtn = new Label()
            {
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15,
                TextColor = CurrentPage == AppraisalsPage.AppraisalsPages.UserAppraisals ? DataManager.Options.SelectedTabText : DataManager.Options.TabText
            };
            // A custom title is used only when UserTitles exists and holds the exact key "User
            // Appraisals"; otherwise the default text is shown.
            lbl_UserAppraisalsBtn.Text = DataManager.Options.UserTitles == null || !DataManager.Options.UserTitles.Keys.Contains("User Appraisals") ? "User Appraisals" : DataManager.Options.UserTitles["User Appraisals"];
            g_UserAppraisalsBtn.Children.Add(lbl_UserAppraisalsBtn);
            g_Container.Children.Add(g_UserAppraisalsBtn);

            // The current tab gets no tap recognizer, so tapping it does nothing.
            if (CurrentPage != AppraisalsPage.AppraisalsPages.UserAppraisals)
            {
                //User Appraisals Button
                g_UserAppraisalsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        //Make a cool little animation ;p
                        g_UserAppraisalsBtn.Opacity = 1.0 / 2.0;
                        // FadeTo is not awaited, so the page switch is requested while the tab is
                        // still fading from half to full opacity over 250 ms.
                        g_UserAppraisalsBtn.FadeTo(1, 250);

                        AppCarousel.SwitchPage(AppraisalsPage.AppraisalsPages.UserAppraisals);
                    })
                });
            }

            Grid g_StaffAppraialsBtn = new Grid() { Padding = new Thickness(0), BackgroundColor = CurrentPage == AppraisalsPage.AppraisalsPages.StaffAppraisals ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            if (DataManager.MultiUser.HasDescendants || DataManager.MultiUser.ShowStaffAppraisalsButton)
            {
                Label lbl_StaffAppraialsBtn = new Label()
                {
                    XAlign = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 15,
                    TextColor = CurrentPage == AppraisalsPage.AppraisalsPages.StaffAppraisals ? DataManager.Options.SelectedTabText : DataManager.Options.TabText
                };
                lbl_StaffAppraialsBtn.Text = DataManager.Options.StaffTitles == null || !DataManager.Options.StaffTitles.Keys.Contains("Staff Appraisals") ? "Staff Appraisals" : DataManager.Options.StaffTitles["Staff Appraisals"];
                g_StaffAppraialsBtn.Children.Add(lbl_StaffAppraialsBtn);
                // Placed at column 1, row 0, to the right of the user tab, in the column that only
                // exists under the same condition.
                g_Container.Children.Add(g_StaffAppraialsBtn, 1, 0);
            }



            if (CurrentPage != AppraisalsPage.AppraisalsPages.StaffAppraisals)
            {
                //Staff Appraisals Button
                g_StaffAppraialsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        //Make a cool little animation ;p
                        g_StaffAppraialsBtn.Opacity = 1.0 / 2.0;
                        g_StaffAppraialsBtn.FadeTo(1, 250);

                        AppCarousel.SwitchPage(AppraisalsPage.AppraisalsPages.StaffAppraisals);
                    })
                });
            }

        }

        /// <summary>
        /// Automatically scrolls the buttons into view
        /// </summary>
        /// <param name="DeviceWidth"></param>
        internal void DelayedScrollIntoView(double DeviceWidth)
        {
            d_DeviceWidth = DeviceWidth;
            // ScrollIntoView returns false, so the timer fires once, half a second later, and the
            // container width is read then.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), ScrollIntoView);
        }

        bool ScrollIntoView()
        {
            if (sp_CurrentPage == AppraisalsPage.AppraisalsPages.StaffAppraisals)
            {
                // Container width minus device width is how far to scroll to bring the right end,
                // where the staff tab sits, into view. For example, a 500-wide container on a
                // 360-wide device scrolls 140, and a container narrower than the device gives a
                // negative value that is clamped to 0.
                double Offset = g_Container.Width - d_DeviceWidth;
                if (Offset < 0) Offset = 0;
                ScrollToAsync(Offset, 0, true);
            }
            return false;
        }
    }
}

/*
 * Builds the horizontal tab strip for the stats screen: five tabs in a fixed order (Individual
 * Stats, Hierarchy, Training Record, Descendant Stats, Certificates), laid side by side in a
 * centred stack with no spacing. The tab for the page passed in uses the selected colours and gets
 * no tap handler. Tapping any other tab fades it, records a Stats activity naming that tab, then
 * asks the owning Stats carousel to switch page. Scrolling runs on a half-second timer so that,
 * when one of the last three tabs is current, the strip scrolls toward its right end.
 */
using Bravatec.Xamarin.Forms;
using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class StatsNavButtons : ScrollView
    {
        /// <summary>
        /// The current page; it drives the highlight colours, which tabs get handlers, and whether
        /// ScrollIntoView scrolls at all.
        /// </summary>
        StatsPage sp_CurrentPage;
        StackLayout sl;
        /// <summary>
        /// Width of the stack holding all five tabs, which is the span the strip can scroll across.
        /// </summary>
        internal double StatNavButtonsWidth { get { return sl.Width; } }

        /// <summary>
        /// Shared state: DelayedScrollIntoView stores it and ScrollIntoView reads it when the timer
        /// fires.
        /// </summary>
        double d_DeviceWidth;
        Stats s_ParentPage;

        public StatsNavButtons(DataManager DataManager, Stats StatsCarousel, StatsPage CurrentPage)
        {
            s_ParentPage = StatsCarousel;
            sp_CurrentPage = CurrentPage;
            BackgroundColor = DataManager.Options.TabBackground;
            Padding = 0;
            // Fixed 35-unit height; the horizontal orientation lets the row scroll when the five
            // tabs are wider than the screen.
            HeightRequest = 35;
            Orientation = ScrollOrientation.Horizontal;
            // Zero spacing makes adjacent tab backgrounds touch, so only each tab's 15-unit side
            // padding separates the labels.
            sl = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = 0 };
            Content = sl;

            //Individual Stats btn
            Grid g_IndStatsBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = CurrentPage == StatsPage.IndividualStats ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            g_IndStatsBtn.Children.Add(new Label()
            {
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = CurrentPage == StatsPage.IndividualStats ? DataManager.Options.SelectedTabText : DataManager.Options.TabText,
                Text = "Individual Stats"
            });
            sl.Children.Add(g_IndStatsBtn);
            // The current tab gets no tap recognizer, so tapping it neither logs activity nor
            // switches page; the same pattern repeats for every tab below.
            if (CurrentPage != StatsPage.IndividualStats)
            {
                g_IndStatsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        //Make a cool little animation ;p
                        g_IndStatsBtn.Opacity = 1.0 / 2.0;
                        // FadeTo is not awaited: the activity record and the page switch run while
                        // the tab is still fading from 0.5 back to full opacity over 250 ms.
                        g_IndStatsBtn.FadeTo(1, 250);

                        //Continue.
                        DataManager.RecordActivity(Bravatec.Xamarin.Forms.Enums.Activities.Stats, "Stats - Nav Button - Individual Stats");
                        // The activity is recorded first, then the switch is requested; each tab
                        // logs its own description string.
                        StatsCarousel.SwitchPage(StatsPage.IndividualStats);
                    })
                });
            }

            //Hierarchy btn
            Grid g_HierarchyBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = CurrentPage == StatsPage.Hierarchy ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            g_HierarchyBtn.Children.Add(new Label()
            {
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = CurrentPage == StatsPage.Hierarchy ? DataManager.Options.SelectedTabText : DataManager.Options.TabText,
                Text = "Hierarchy"
            });
            sl.Children.Add(g_HierarchyBtn);
            if (CurrentPage != StatsPage.Hierarchy)
            {
                g_HierarchyBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        //Make a cool little animation ;p
                        g_HierarchyBtn.Opacity = 1.0 / 2.0;
                        g_HierarchyBtn.FadeTo(1, 250);

                        //Continue.
                        DataManager.RecordActivity(Bravatec.Xamarin.Forms.Enums.Activities.Stats, "Stats - Nav Button - Hierarchy");
                        StatsCarousel.SwitchPage(StatsPage.Hierarchy);
                    })
                });
            }

            //Training Record btn
            Grid g_TrainingRecordBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = CurrentPage == StatsPage.TrainingRecord ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            g_TrainingRecordBtn.Children.Add(new Label()
            {
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = CurrentPage == StatsPage.TrainingRecord ? DataManager.Options.SelectedTabText : DataManager.Options.TabText,
                Text = "Training Record"
            });
            sl.Children.Add(g_TrainingRecordBtn);
            if (CurrentPage != StatsPage.TrainingRecord)
            {
                g_TrainingRecordBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        //Make a cool little animation ;p
                        g_TrainingRecordBtn.Opacity = 1.0 / 2.0;
                        g_TrainingRecordBtn.FadeTo(1, 250);

                        //Continue.
                        DataManager.RecordActivity(Bravatec.Xamarin.Forms.Enums.Activities.Stats, "Stats - Nav Button - Training Record");
                        StatsCarousel.SwitchPage(StatsPage.TrainingRecord);
                    })
                });
            }


            //Desc Stats btn
            Grid g_DescStatsBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = CurrentPage == StatsPage.DescStats ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            g_DescStatsBtn.Children.Add(new Label()
            {
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = CurrentPage == StatsPage.DescStats ? DataManager.Options.SelectedTabText : DataManager.Options.TabText,
                Text = "Descendant Stats"
            });
            sl.Children.Add(g_DescStatsBtn);
            if (CurrentPage != StatsPage.DescStats)
            {
                g_DescStatsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        //Make a cool little animation ;p
                        g_DescStatsBtn.Opacity = 1.0 / 2.0;
                        g_DescStatsBtn.FadeTo(1, 250);

                        //Continue.
                        DataManager.RecordActivity(Bravatec.Xamarin.Forms.Enums.Activities.Stats, "Stats - Nav Button - Desc Stats");
                        StatsCarousel.SwitchPage(StatsPage.DescStats);
                    })
                });
            }

            //Certs stats btn
            Grid g_CertsBtn = new Grid() { Padding = new Thickness(15, 5), BackgroundColor = CurrentPage == StatsPage.Certificates ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground };
            g_CertsBtn.Children.Add(new Label()
            {
                XAlign = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                TextColor = CurrentPage == StatsPage.Certificates ? DataManager.Options.SelectedTabText : DataManager.Options.TabText,
                Text = "Certificates"
            });
            sl.Children.Add(g_CertsBtn);
            if (CurrentPage != StatsPage.Certificates)
            {
                g_CertsBtn.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        //Make a cool little animation ;p
                        g_CertsBtn.Opacity = 1.0 / 2.0;
                        g_CertsBtn.FadeTo(1, 250);

                        //Continue.
                        DataManager.RecordActivity(Bravatec.Xamarin.Forms.Enums.Activities.Stats, "Stats - Nav Button - Certificates");
                        StatsCarousel.SwitchPage(StatsPage.Certificates);
                    })
                });
            }

            // d_DeviceWidth is still at its default of 0 here, so this first run uses the stack's
            // whole width as the offset. A later call from the owner with the real device width
            // overwrites the field and schedules another one-shot scroll.
            DelayedScrollIntoView(d_DeviceWidth);
        }

        /// <summary>
        /// Automatically scrolls the buttons into view
        /// </summary>
        /// <param name="DeviceWidth"></param>
        internal void DelayedScrollIntoView(double DeviceWidth)
        {
            d_DeviceWidth = DeviceWidth;
            // ScrollIntoView returns false, so each call schedules exactly one run, half a second
            // later.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), ScrollIntoView);
        }

        bool ScrollIntoView()
        {
            // Only the last three tabs trigger scrolling; on the first two pages the strip is left
            // where it is.
            if (sp_CurrentPage == StatsPage.TrainingRecord || sp_CurrentPage == StatsPage.DescStats || sp_CurrentPage == StatsPage.Certificates)
            {
                // The offset is how far the stack overflows the device width, clamped to 0 when
                // the stack fits.
                double Offset = sl.Width - d_DeviceWidth;
                if (Offset < 0) Offset = 0;

                // Training Record stops 50 short of the right end, but only when the overflow
                // exceeds 50. For example, a 700-wide stack on a 400-wide device gives 300, so
                // Training Record scrolls to 250 while Descendant Stats and Certificates scroll to
                // 300. With an overflow of 40, all three scroll to 40.
                ScrollToAsync(Offset - (sp_CurrentPage == StatsPage.TrainingRecord && Offset > 50 ? 50 : 0), 0, true);
            }
            return false;
        }
    }
}

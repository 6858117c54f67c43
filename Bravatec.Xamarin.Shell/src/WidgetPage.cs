/*
 * Shows a dashboard's widgets as web pages, one at a time, beneath a strip of numbered tabs.
 * Construction runs in a fixed order. First a loading spinner goes into the content row. Then
 * widget parameter values of "{multiuserid}" are replaced with the current user id. Last, one web
 * view container per widget is stacked in that same row, with only widget 0 shown. Tab taps are
 * ignored until the first web view finishes navigating. After that, DisplayWidget finds containers
 * by their ClassId and recolours tabs by their position.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public class WidgetPage : MenuContainerPage
    {
        DataManager DataManager;
        Dashboard dashboard;

        ActivityIndicator ai_Loading;
        Grid widgetGrid;
        Grid widgetTabs;

        /// <summary>
        /// Pairs a widget with the background colour its web view uses.
        /// </summary>
        public class WidgetItem
        {
            Widget widget;
            public Widget Widget
            {
                get
                {
                    return widget;
                }
                set
                {
                    widget = value;
                }
            }
            public Color BackgroundColour { get; set; }
        }

        List<WidgetItem> l_WidgetItems;

        /// <summary>
        /// FormatWidgets must run before BuildWidgetGrid, which reads l_WidgetItems.
        /// BuildWidgetGrid also needs widgetGrid to exist.
        /// </summary>
        public WidgetPage(DataManager dataManager, Dashboard dashboard) : base(false)
        {
            DataManager = dataManager;
            this.dashboard = dashboard;

            Title = dashboard.DisplayName;

            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            ai_Loading = new ActivityIndicator()
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            FormatWidgets();

            widgetGrid = new Grid { Padding = 0, RowSpacing = 0 };

            // Row 0 is a fixed 50-unit tab strip. Row 1 takes the rest and holds both the spinner
            // and every widget container.
            widgetGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            widgetGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            widgetGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            widgetGrid.Children.Add(ai_Loading, 0, 1);

            Content = widgetGrid;
            BuildWidgetGrid();
        }

        void FormatWidgets()
        {
            l_WidgetItems = new List<WidgetItem>();
            // Values are replaced on the Widget objects themselves. The loop walks a copied key
            // list so it can assign values while looping.
            foreach (Widget w in new List<Widget>(dashboard.GetWidgets()))
            {
                // Paramaters
                if (w.RoxieParamaters != null)
                {
                    foreach (string k in new List<string>(w.RoxieParamaters.Keys))
                    {
                        if (w.RoxieParamaters[k] != null)
                        {
                            // The match ignores case, so "{MultiUserId}" is replaced too; other
                            // values are left as they are.
                            if (w.RoxieParamaters[k].ToLower() == "{multiuserid}")
                            {
                                w.RoxieParamaters[k] = DataManager.MultiUser.MultiUserId.ToString();
                            }
                        }
                    }
                }

                l_WidgetItems.Add(new WidgetItem()
                {
                    Widget = w,
                    BackgroundColour = DataManager.Options.PageBackground
                });
            }
        }
        void BuildWidgetGrid()
        {
            widgetTabs = new Grid() { ColumnSpacing = 0 };
            // Each widget adds an equal-width column and its tab goes into column widget.Id, so
            // the tabs line up only when ids run 0, 1, 2 and so on.
            foreach (Widget widget in dashboard.GetWidgets())
            {
                widgetTabs.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Grid wTab = new Grid()
                {
                    BackgroundColor = widget.Id == 0 ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground,
                    IsVisible = true
                };


                // The label shows the id plus one, e.g. id 0 is tab "1". Widget 0 starts with the
                // selected colours.
                Label ltab = new Label()
                {
                    Text = (widget.Id + 1).ToString(),
                    TextColor = widget.Id == 0 ? DataManager.Options.SelectedTabText : DataManager.Options.TabText,
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                wTab.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Taps do nothing while the spinner is running, that is, until some web
                        // view raises Navigated.
                        if (ai_Loading.IsRunning)
                        {
                            return;
                        }
                        DisplayWidget(widget.Id);
                    })
                });

                wTab.Children.Add(ltab);

                widgetTabs.Children.Add(wTab, widget.Id, 0);
            }

            String apiKey = "YOUR_API_KEY";
            // Each token in braces is filled by a chained Replace. For example, widget id 2 yields
            // widgetId=2, with the dashboard's SafeDisplayName as its name.
            String url = "https://dashboard.widgets.example/api/?apiKey={apiKey}&multiUserId={multiUserId}&multiId={multiId}&dashboardName={dashboardName}&widgetId={widgetId}";

            foreach (WidgetItem widget in l_WidgetItems)
            {
                // DisplayWidget parses this ClassId later to find the container for a tab.
                Grid widgetItemContainer = new Grid { Padding = 0, RowSpacing = 0, ClassId = "widgetId=" + widget.Widget.Id };

                WebView webView = new WebView
                {
                    BackgroundColor = widget.BackgroundColour,
                    Source = url.Replace("{apiKey}", apiKey).Replace("{multiId}", DataManager.MultiUser.MultiId.ToString()).Replace("{multiUserId}", DataManager.MultiUser.MultiUserId.ToString()).Replace("{dashboardName}", widget.Widget.Dashboard.SafeDisplayName).Replace("{widgetId}", widget.Widget.Id.ToString())
                };
                // The first Navigated from any web view, hidden or not, stops and hides the
                // spinner; later events repeat the same settings.
                webView.Navigated += (object sender, WebNavigatedEventArgs e) =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                };
                widgetItemContainer.Children.Add(webView);

                // All containers share row 1 and only widget 0 starts visible, so exactly one
                // shows at a time if ids are unique.
                widgetItemContainer.IsVisible = widget.Widget.Id == 0;

                widgetGrid.Children.Add(widgetItemContainer, 0, 1);
            }
            // The tab strip is added last, into row 0, apart from the containers.
            widgetGrid.Children.Add(widgetTabs, 0, 0);
        }

        void DisplayWidget(int widgetId)
        {
            // The spinner is not a Grid, and the tab strip has no ClassId, so only widget
            // containers match. For example, "widgetId=3" splits into "" and "3" and parses as 3.
            foreach (View v in widgetGrid.Children)
            {
                if (v is Grid)
                {
                    Grid grid = (Grid)v;
                    int wId;
                    if (grid.ClassId != null && grid.ClassId.Contains("widgetId=") && int.TryParse((grid.ClassId.Split(new string[] { "widgetId=" }, StringSplitOptions.None)[1]), out wId))
                    {
                        grid.IsVisible = (widgetId == wId);
                        // Hidden containers are also disabled, so a stacked web view that is not
                        // shown does not take input.
                        grid.IsEnabled = (widgetId == wId);
                    }
                }
            }
            // Tabs are matched by position, counting only Grid children, not by widget id. This
            // agrees with the containers only while tab order matches ids 0, 1, 2 and so on.
            int i = 0;
            foreach (View v in widgetTabs.Children)
            {
                if (v is Grid)
                {
                    Grid grid = (Grid)v;
                    grid.BackgroundColor = (widgetId == i) ? DataManager.Options.SelectedTabBackground : DataManager.Options.TabBackground;
                    foreach (View l in grid.Children)
                    {
                        if (l is Label)
                        {
                            ((Label)l).TextColor = (widgetId == i) ? DataManager.Options.SelectedTabText : DataManager.Options.TabText;
                        }
                    }
                    i++;
                }
            }
        }

    }
}

/*
 * Shows the sites a user can pick for incidents, with a search box above a list. The constructor
 * builds a two-row grid. It then either draws the site list already cached on DataManager or
 * requests it through GetIncidentSites. The request's callback stores the result and redraws on
 * the main thread. Each change of search text records the activity and calls DrawSiteList again,
 * which filters by site name and rebuilds every row. Tapping a row records the choice and opens
 * IncidentsList for that site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class IncidentsSites : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        private DataManager DataManager;
        private Entry e_Search;
        private ListView lv_List;
        private Label lbl_NoResults;
        private Label lbl_NoItems;
        private ActivityIndicator ai_Loading;

        private Color c_AlternatingRowColour;
        /// <summary>
        /// Each read flips the stored colour between the two alternating backgrounds, so reading it
        /// changes state; starting from Background2, successive reads give Background1,
        /// Background2, Background1.
        /// </summary>
        private Color AlternatingRowColour 
        { 
            get 
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                else
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;

                return c_AlternatingRowColour;
            }
        }

        public IncidentsSites(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;
            BackgroundColor = DataManager.Options.PageBackground;
            // Starting on Background2 means the first row read through AlternatingRowColour gets
            // Background1.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            Title = "Select Site";
            if (DataManager.Options.BackgroundImage != null)
                BackgroundImage = DataManager.Options.BackgroundImage;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid grid = new Grid
            {
                Padding = 0,
                RowSpacing = 0
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // The box and the search frame both go into row 0, column 0, so the box sits behind
            // the search field as its backdrop.
            grid.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.SearchBackground });

            // Disabled until DrawSiteList has run, so searching cannot start before sites are
            // loaded.
            e_Search = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, IsEnabled = false, Placeholder = "Search", VerticalOptions = LayoutOptions.Center, Keyboard = Keyboard.Create(KeyboardFlags.None) };

            e_Search.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Incidents - Sites - Search Text Changed - " + e_Search.Text);
                DrawSiteList();
            };
           
            Frame f_Wrapper = new Frame() { BackgroundColor = DataManager.Options.Transparent, Padding = 10, HasShadow = false, Content = e_Search };
            grid.Children.Add(f_Wrapper);

            lv_List = new ListView() { RowHeight = 40, BackgroundColor = DataManager.Options.PageBackground, SeparatorVisibility = SeparatorVisibility.None };
            if (Device.OS == TargetPlatform.Android)
                lv_List.RowHeight = 50;
            lv_List.ItemTemplate = new DataTemplate(typeof(Bravatec.Xamarin.Forms.ListViewRow));
            lv_List.ItemTapped += new EventHandler<ItemTappedEventArgs>(ItemClicked);

            lbl_NoResults = new Label() { IsVisible = false, Text = "No search results", TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 14 };
            lbl_NoItems = new Label() { IsVisible = false, Text = "No sites", TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 14 };

            // The list, both empty-state labels and the loading indicator all overlap in row 1;
            // DrawSiteList chooses which of them are visible.
            grid.Children.Add(lv_List, 0, 1);
            grid.Children.Add(lbl_NoResults, 0, 1);
            grid.Children.Add(lbl_NoItems, 0, 1);

            ai_Loading = new ActivityIndicator() { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            grid.Children.Add(ai_Loading, 0, 1);

            // The site list is kept on DataManager and fetched only when it is empty, so a fetch
            // that returned no sites is repeated the next time this page is built.
            if (DataManager.l_IncidentSites.Count > 0)
                DrawSiteList();
            else
            {
                ai_Loading.IsVisible = true;
                ai_Loading.IsRunning = true;
                // The call returns before the data arrives; GetIncidentSitesCompleted receives the
                // result later.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetIncidentSites", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetIncidentSitesCompleted);
            }

            Content = grid;
        }
        /// <summary>
        /// Stores the fetched sites on DataManager, then redraws through
        /// Device.BeginInvokeOnMainThread because the controls must be changed on the UI thread; an
        /// exception while reading the result goes to GenericFaultHandling.
        /// </summary>
        private void GetIncidentSitesCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_IncidentSites = DataManager.DataAccess.GetList<Site_View>(result, true, null);
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawSiteList();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        private void DrawSiteList()
        {
            // Resetting the stripe state makes every redraw start on Background1, whatever number
            // of rows the previous draw produced.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            ai_Loading.IsVisible = false;
            ai_Loading.IsRunning = false;
            e_Search.IsEnabled = true;
            lbl_NoResults.IsVisible = false;
            lbl_NoItems.IsVisible = false;

            List<ListViewItemSiteWithAddress> l_ItemSource = new List<ListViewItemSiteWithAddress>();

            // An empty search leaves the term as "", which every name contains, so all sites show;
            // "  Barn " becomes "barn" and matches "Old Barn Yard" case-insensitively.
            string s_SearchTerm = string.IsNullOrWhiteSpace(e_Search.Text) ? "" : e_Search.Text.ToLower().Trim();

            foreach (Site_View site in DataManager.l_IncidentSites.Where(w => w.SiteName.ToLower().Contains(s_SearchTerm)).OrderBy(o => o.SiteName))
            {
                ListViewItemSiteWithAddress item = new ListViewItemSiteWithAddress()
                {
                    MultiId = site.MultiId,
                    SiteId = site.SiteId,
                    SiteName = site.SiteName,
                    SiteMultiUserId = site.SiteMultiUserId,
                    ExternalReference = site.ExternalReference,
                    DivisionId = site.DivisionId,
                    Division = site.Division,
                    Region = site.Region,
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = AlternatingRowColour,
                    Address = site.Address,
                    SiteNo = site.SiteNo
                };

                // Only this branding name gets a dark grey divider; other brandings leave
                // DividerColour at its default.
                if (DataManager.Options.BrandingName == "Loungers")
                    item.DividerColour = DataManager.Options.DarkGrey;

                l_ItemSource.Add(item);
            }

            lv_List.ItemsSource = l_ItemSource;
            // An empty source list shows "No sites"; sites that exist but match nothing show "No
            // search results".
            if (DataManager.l_IncidentSites.Count == 0)
                lbl_NoItems.IsVisible = true;
            else if (l_ItemSource.Count == 0)
                lbl_NoResults.IsVisible = true;

        }

        /// <summary>
        /// Rows are ListViewItemSiteWithAddress, which derives from Site_View, so the cast yields
        /// the tapped row. Clearing SelectedItem removes the highlight so the same row can be
        /// tapped again after returning.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as Site_View;
            ((ListView)sender).SelectedItem = null;
            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Incidents - Sites - Selected SiteId:" + item.SiteId.Value.ToString());
            Navigation.PushAsync(new IncidentsList(DataManager, item));
        }
    } 
}

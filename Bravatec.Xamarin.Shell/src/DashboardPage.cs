/*
 * Builds a list of dashboards for the signed-in user and opens a widget page for the one tapped.
 * The constructor shows a loading spinner in a grid, then builds the list at once.
 * CreateDashboardListView hides the spinner, fills the list with row items whose background
 * alternates, and adds a label that shows only when no rows remain. Each row item wraps a
 * dashboard together with the colours and values the row template reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class DashboardPage : MenuContainerPage
	{
		public DataManager DataManager { get; private set; }
		ActivityIndicator ai_Loading;
		ListView lv_Dashboards;
		List<Dashboard> dashboards;
		Grid dashboardGrid = new Grid();
		Label lbl_NoDashboards;

		//This is part of a series of methods to style the background of the dashboards. They change the background colour after every dashboard is added
		Color c_AlternatingRowColour;
		/// <summary>
		/// Reading this property flips the stored colour, so each read returns the other
		/// background. With no previous value, the first read gives Background1, the second
		/// Background2 and the third Background1 again, so it must be read exactly once per row.
		/// </summary>
		Color AlternatingRowColour
		{
			get
			{
				if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
				{
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
					return c_AlternatingRowColour;
				}
				else
				{
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
					return c_AlternatingRowColour;
				}
			}
		}

		public DashboardPage(DataManager dataManager) : base (false)
		{
			DataManager = dataManager;
			Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Dashboard") ? DataManager.Options.PageTitles["Dashboard"] : "Dashboard";

			ai_Loading = new ActivityIndicator
			{
				IsVisible = true,
				IsRunning = true,
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			dashboardGrid = new Grid
			{
				Padding = 0,
				RowSpacing = 0
			};

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			dashboardGrid.Children.Add(ai_Loading);
			Content = dashboardGrid;

			CreateDashboardListView();
		}

		public void CreateDashboardListView()
		{
			dashboards = new DashboardData().GetDashboards();
			lv_Dashboards = new ListView
			{
				RowHeight = 40,
				BackgroundColor = Color.White,
				SeparatorVisibility = SeparatorVisibility.None,
			};
			if (DataManager.Options.BackgroundImage != null)
			{
				lv_Dashboards.BackgroundColor = Color.Transparent;
			}
			lv_Dashboards.ItemTemplate = new DataTemplate(typeof(ListViewRow));
			lv_Dashboards.ItemTapped += DashboardListTapEvent;

			lbl_NoDashboards = new Label
			{
				Text = "No dashboards found!",
				IsVisible = false,
				FontSize = 16,
				TextColor = DataManager.Options.DarkText,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
			};

			List<DashboardListItem> ContentItems = new List<DashboardListItem>();
			//This foreach loop adds content to the list that will be used to set the itemsource at the bottom of this method
			foreach (Dashboard dashboard in dashboards)
			{
				// Two dashboards are skipped by display name, so they never get a row or use up a
				// colour.
				if (dashboard.DisplayName != "CGAExample" && dashboard.DisplayName != "CDG360Form")
				{
					ContentItems.Add(new DashboardListItem { Dashboard = dashboard, TextColour = DataManager.Options.DarkText, BackgroundColour = AlternatingRowColour});
				}
				
			}

			ai_Loading.IsEnabled = false;
			ai_Loading.IsVisible = false;
			lv_Dashboards.ItemsSource = ContentItems;

			// The label was created hidden just above, so it shows only when no row was added. It
			// is added after the list, so it sits over the list in the same grid cell.
			lbl_NoDashboards.IsVisible = lbl_NoDashboards.IsVisible || ContentItems.Count == 0;
			dashboardGrid.Children.Add(lv_Dashboards);
			dashboardGrid.Children.Add(lbl_NoDashboards);
		}

		/// <summary>
		/// Clears the selection so the tapped row does not stay highlighted, then pushes a widget
		/// page for that row's dashboard.
		/// </summary>
		public void DashboardListTapEvent(object sender, ItemTappedEventArgs e)
		{
			((ListView)sender).SelectedItem = null;

			var selectedDashboard = (DashboardListItem)e.Item;
			Navigation.PushAsync(new WidgetPage(DataManager, selectedDashboard.Dashboard));
		}
	}

	/// <summary>
	/// Row data for the dashboard list. TitleText reads Dashboard.DisplayName, so Dashboard must be
	/// set before the row is bound. The description is always empty and the spacing always zero.
	/// </summary>
	public class DashboardListItem
	{
		Dashboard dashboard;

		public Dashboard Dashboard
		{
			get { return dashboard; }
			set { dashboard = value; }
		}

		public string TitleText
		{
			get { return Dashboard.DisplayName; }
		}

		public string DescriptionText
		{
			get { return ""; }
		}

		public Color TextColour { get; set; }

		public Color BackgroundColour { get; set; }

		public GridLength Spacing
		{
			get { return new GridLength(0, GridUnitType.Absolute); }
		}
	}
}

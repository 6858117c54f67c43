/*
 * Shows the list of staff whose authorisation assignments the current user can manage, and opens a
 * staff member's detail page when their row is tapped. The constructor builds the layout and
 * starts the asynchronous procedure calls. It shows a loading spinner, an optional row of
 * navigation buttons, a scrolling list and a hidden "no results" label. The descendants callback
 * keeps one entry per MultiUserId and then redraws the list on the UI thread. When
 * DataManager.l_MultiAuths is empty, a second chain of calls loads authorisation groups and then
 * authorisations into DataManager's shared lists.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class StaffAuthorisationsList : MenuContainerPage
	{
		/// <summary>
		/// Shared state: options used for colours and layout, the session id, data access, and the
		/// cached lists that the callbacks below write into.
		/// </summary>
		private DataManager DataManager;
        
		private Label lbl_NoStaffAuthorisationsMsg;
		AuthorisationsPage s_ParentPage;
		StackLayout sl_Authorisations;
		ActivityIndicator ai_Loading;

		#region Colour Fetcher
		/// <summary>
		/// Holds the colour that AlternatingRowColour returned last.
		/// </summary>
		private Color c_AlternatingRowColour;

		/// <summary>
		/// Each read flips the stored colour between the two option colours and returns the new
		/// value. For example, if Background2 is stored, the first read returns Background1 and the
		/// next returns Background2. Callers reset the field to Background2 so that the first row
		/// always gets Background1.
		/// </summary>
		Color AlternatingRowColour
		{
			get
			{
				if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
				{
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
				}
				else
				{
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
				}

				return c_AlternatingRowColour;
			}
		}
		#endregion

		/// <summary>
		/// Holds one entry per MultiUserId. Entries are only ever added, never removed, so a
		/// repeated callback adds only ids it has not seen before.
		/// </summary>
		internal List<AuthorisationsAssign_View> l_StaffDescendants = new List<AuthorisationsAssign_View>();

		public StaffAuthorisationsList(DataManager dataManager, AuthorisationsPage ParentPage) : base(false)
		{
			this.DataManager = dataManager;

			this.s_ParentPage = ParentPage;

			c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

			BackgroundColor = this.DataManager.Options.PageBackground;
			Padding = 0;

			if (DataManager.Options.BackgroundImage != null)
			{
				this.BackgroundImage = this.DataManager.Options.BackgroundImage;
			}

			#region Main Grid
			var g_Main = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = 0,
				BackgroundColor = DataManager.Options.PageBackground
			};

			// Row 0 sizes to fit the optional navigation buttons. Row 1 takes the remaining height
			// for the list.
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// Consultant buttons
			if (DataManager.MultiUser != null)
			{
				// This is added before any other child, so it becomes Children[0], which
				// ScrollNavButtonIntoView relies on.
				g_Main.Children.Add(new AuthorisationsNavButtons(this.DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.StaffAuthorisations));
			}

			// Nav bar setup.
			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

			#region Headings Grid
			var g_Content = new Grid { RowSpacing = 0 };
			g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			#region Title Grid
			var g_Titles = new Grid
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = DataManager.Options.PageBackground,
				Padding = 7,
				RowSpacing = 0,
				ColumnSpacing = 10
			};

			g_Titles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			sl_Authorisations = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3 };
			ScrollView sv_Authorisations = new ScrollView { Content = sl_Authorisations, Padding = new Thickness(0, 1) };
			g_Content.Children.Add(sv_Authorisations, 0, 1);
			#endregion

			#endregion

			// ActivityIndicator
			this.ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			// The spinner, the list and the empty message all share row 1 and overlap.
			// DrawStaffAuthorisations decides which of them is visible.
			g_Main.Children.Add(ai_Loading, 0, 1);
			g_Main.Children.Add(g_Content, 0, 1);
			#endregion

			// No display msg
			lbl_NoStaffAuthorisationsMsg = new Label { Text = "No Staff Authorisations", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			g_Main.Children.Add(lbl_NoStaffAuthorisationsMsg, 0, 1);


			Content = g_Main;

			List<Param> l_Params = new List<Param>
			{
				new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
				new Param("Levels", 4)
			};
			// This call returns at once. The callback runs later and may run off the UI thread.
			DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Direct_Descendant_Authorisation_Assigns", l_Params, GetDescendantsAuthorisationsCompleted);

			// Groups and authorisations are fetched only when the shared cache is empty. The
			// authorisations request is made from the groups callback, so the groups are stored
			// first.
			if (DataManager.l_MultiAuths.Count == 0)
			{
				List<Param> l_GroupParams = new List<Param>
				{
					new Param("MultiId", DataManager.MultiUser.MultiId)
				};

				// Get Authorisation Groups
				DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAuthorisationGroupsByMultiId", l_GroupParams, GetAuthorisationGroupsCompleted);
			}
		}

		internal void ScrollNavButtonIntoView(double deviceWidth)
		{
			// Without a MultiUser no buttons were added, so Children[0] is the spinner and nothing
			// happens.
			if (((Grid)Content).Children[0] is AuthorisationsNavButtons)
			{
				((AuthorisationsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
			}
		}

		void GetAuthorisationGroupsCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result);

				List<Param> l_Params = new List<Param>
			    {
				    new Param("MultiId", DataManager.MultiUser.MultiId)
			    };

				// Get Authorisations
				this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetAuthorisationsByMultiId", l_Params, GetAuthorisationsCompleted);
			}
			catch (Exception ex)
			{
				// If the groups load fails, the chain stops here and the authorisations are never
				// requested.
				DataManager.GenericFaultHandling(ex);
			}
		}

		void GetAuthorisationsCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		#region Callbacks
		void GetDescendantsAuthorisationsCompleted(IAsyncResult result)
		{
			try
			{
				DataManager.l_DescendantAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result);

				// Sorting by AuthDisplayOrder from highest down and keeping the first match means
				// each person keeps their highest-ordered assignment. For example, user 7 with
				// orders 1 and 3 is kept with the order-3 entry.
				foreach (AuthorisationsAssign_View aa_Names in DataManager.l_DescendantAssigns.OrderByDescending(o => o.AuthDisplayOrder))
				{
					if (l_StaffDescendants.Where(c => c.MultiUserId == aa_Names.MultiUserId).Count() == 0)
					{
						l_StaffDescendants.Add(aa_Names);
					}
				}

				DrawStaffAuthorisations(l_StaffDescendants);
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}
		#endregion

		private void DrawStaffAuthorisations(List<AuthorisationsAssign_View> l_StaffNames)
		{
			// Controls can only be changed on the UI thread, and the callback that calls this
			// method may run on another thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				// Clearing first stops a second draw from duplicating the rows.
				sl_Authorisations.Children.Clear();
				ai_Loading.IsVisible = false;
				ai_Loading.IsRunning = false;

				if (l_StaffNames.Count > 0)
				{
					lbl_NoStaffAuthorisationsMsg.IsVisible = false;
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

					// The list starts fully transparent and fades in over 250 ms once all rows are
					// added.
					sl_Authorisations.Opacity = 0;

					// People who share a surname keep their earlier relative order.
					foreach (AuthorisationsAssign_View aav in l_StaffNames.OrderBy(o => o.Surname))
					{
						#region User Grid
						Grid g_App = new Grid
						{
							BackgroundColor = AlternatingRowColour,
							HeightRequest = 50,
							Padding = 0,
							ColumnSpacing = 3
						};

						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

						#region Main Grid
						// Status indicator
						g_App.Children.Add(new BoxView { WidthRequest = 18, HeightRequest = 50, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, BackgroundColor = DataManager.Options.Primary });
						#endregion

						#region Name Title
						Label l_Title = new Label { TextColor = DataManager.Options.DarkText, VerticalOptions = LayoutOptions.Center, FontSize = 13 };
						l_Title.Text = aav.Firstname + " " + aav.Surname;
						// The name sits in column 1 of row 0 and spans up to column 3.
						g_App.Children.Add(l_Title, 1, 3, 0, 1);
						#endregion

						sl_Authorisations.Children.Add(g_App);

						g_App.GestureRecognizers.Add(new TapGestureRecognizer
						{
							Command = new Command(x =>
							{
								// Dimming the row and fading it back gives tap feedback. The
								// detail page receives the captured aav for this row.
								g_App.Opacity = 0.5;
								g_App.FadeTo(1, 250);
								Navigation.PushAsync(new StaffAuthorisations(this.DataManager, aav, s_ParentPage, "Root"));
							})
						});
						#endregion
					}

					sl_Authorisations.FadeTo(1, 250);
				}
				else
				{
					// Shown when there are no staff. The spinner has already been hidden above.
					lbl_NoStaffAuthorisationsMsg.IsVisible = true;
				}
			});
		}
	}
}

/*
 * Builds a page listing the signed-in user's authorisation assignments under one parent group, and
 * handles the switches that self-authorise an item or mark it N/A. The constructor lays out a
 * two-row grid: a header row, then a body cell shared by a loading spinner, a scrolling list and
 * an empty-list label. The first time, it chains server calls. Each completion stores a list on
 * DataManager or the parent page and starts the next call, and the last one draws the list on the
 * main thread. Once DataManager.b_AuthResourcesCalled is set, later pages refetch only the two
 * evidence lists. The toggle handlers send the change to the server and mirror it into
 * DataManager.l_UserAssigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class UserAuthorisations : MenuContainerPage
	{
		/// <summary>
		/// A parent group of "Root" gets the navigation button bar as its header, and any other
		/// value gets a title row with the user's name and column captions.
		/// </summary>
		public UserAuthorisations(DataManager dataManager, AuthorisationsPage ParentPage, String s_ParentGroup, String s_Name) : base(false)
		{
			Title = s_Name;
			DataManager = dataManager;
			s_ParentGroupId = s_ParentGroup;
			s_ParentPage = ParentPage;
			// Seeds the colour that AlternatingRowColour flips. Starting from Background2, the
			// first read returns the Lighter colour and the second returns Background2 again,
			// unless the two options are equal.
			c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

			BackgroundColor = DataManager.Options.PageBackground;
			Padding = 0;

			// When the option is null, the page keeps its current background image.
			if (DataManager.Options.BackgroundImage != null) {
				BackgroundImage = DataManager.Options.BackgroundImage;
			}

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);


			var g_MainGrid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			g_MainGrid.BackgroundColor = DataManager.Options.PageBackground;
			g_MainGrid.Padding = 0;

			// Row 0 sizes to the header, and row 1 takes the remaining height for the list.
			g_MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }); // Nav Row
			g_MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// With no MultiUser, no header is added and lbl_Name, lbl_NA and lbl_Authorise stay
			// null. They are still passed to DrawUserAuthsList.
			if (DataManager.MultiUser != null) {
				// Gets NavBar
				if (s_ParentGroupId == "Root") {
					// With no row given, the bar goes to row 0, column 0 as the grid's first
					// child, which is where ScrollNavButtonIntoView looks for it.
					g_MainGrid.Children.Add(new AuthorisationsNavButtons(DataManager, s_ParentPage, AuthorisationsPage.AuthorisationsPages.UserAuthorisations));
				} else {
					// Three columns (star, 50 units, auto); the name spans all three, and the N/A
					// and Authorise captions sit in the last two.
					var g_Title = new Grid { HeightRequest = 20, Padding = new Thickness(5, 10, 5, 10), ColumnSpacing = 5, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
					g_Title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					g_Title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
					g_Title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

					g_Title.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

					lbl_Name = new Label { Text = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname, FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

					// Both captions are created fully transparent (Opacity 0) and are handed to
					// DrawUserAuthsList.
					lbl_NA = new Label { Text = "N/A", Opacity = 0, FontSize = 11, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
					lbl_Authorise = new Label { Text = "Authorise", Opacity = 0, FontSize = 11, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

					// On Windows the Authorise caption is larger and has a 20-unit right margin.
					if (Device.OS == TargetPlatform.Windows) {
						lbl_Authorise.FontSize = 13;
						lbl_Authorise.Margin = new Thickness(0, 0, 20, 0);
					}

					g_Title.Children.Add(lbl_Name, 0, 0); Grid.SetColumnSpan(lbl_Name, 3);
					g_Title.Children.Add(lbl_NA, 1, 0);
					g_Title.Children.Add(lbl_Authorise, 2, 0);

					g_MainGrid.Children.Add(g_Title);
				}
			}

			// The scroll view goes in row 1 of this grid, and row 0 gets no child here.
			var g_Authorisations = new Grid { RowSpacing = 0 };
			g_Authorisations.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Authorisations.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			var g_Authorisor = new Grid();
			g_Authorisor.VerticalOptions = LayoutOptions.Start;
			g_Authorisor.HorizontalOptions = LayoutOptions.Fill;
			g_Authorisor.BackgroundColor = DataManager.Options.PageBackground;
			g_Authorisor.Padding = 7;
			g_Authorisor.RowSpacing = 0;
			g_Authorisor.ColumnSpacing = 10;
			// Two columns in a 2:1 width ratio, with the second kept in cd_ProfileBtnCol.
			g_Authorisor.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			cd_ProfileBtnCol = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
			g_Authorisor.ColumnDefinitions.Add(cd_ProfileBtnCol);

			// Every draw clears this stack and adds one DrawUserAuthsList, which also receives the
			// stack itself.
			sl_Authorisations = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 3 };

			var sc_AuthorisationScroll = new ScrollView { Content = sl_Authorisations, Padding = new Thickness(0, 1) };
			g_Authorisations.Children.Add(sc_AuthorisationScroll, 0, 1);
			// The spinner, the body grid and the empty label all sit in row 1, column 0 and layer
			// in the order they are added. The spinner is hidden only when a draw completes.
			ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			g_MainGrid.Children.Add(ai_Loading, 0, 1);
			g_MainGrid.Children.Add(g_Authorisations, 0, 1);

			lbl_NoAuthorisationsMsg = new Label { Text = "No Authorisations", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
			g_MainGrid.Children.Add(lbl_NoAuthorisationsMsg, 0, 1);

			Content = g_MainGrid;

			// First time: seven calls run in sequence through the Completed handlers below.
			// Otherwise only the two evidence calls run, and drawing reuses the cached
			// DataManager.l_UserAssigns.
			if (!DataManager.b_AuthResourcesCalled) {
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationGroupsByMultiId", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, GetAuthorisationGroupsCompleted);
			} else {
				// The HIT links call starts only after the evidence list has been parsed. Each
				// level has its own try, so an exception stops the chain at that point, reports
				// through GenericFaultHandling, and leaves the spinner running.
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Evidence_Required_Auths", new List<Param> { new Param("MultiId", dataManager.MultiUser.MultiId) }, res => {
					try {
					s_ParentPage.l_ResourceNeedUpload = DataManager.DataAccess.GetList<Generic_Configuration>(res);
					DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_HIT_Criteria_Links", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, res2 => {
						try {
						s_ParentPage.l_AuthEvidence = DataManager.DataAccess.GetList<GenericLink>(res2);

						// The callbacks arrive off the UI thread, so the stack and spinner changes
						// are posted to the main thread.
						Device.BeginInvokeOnMainThread(() => {
							sl_Authorisations.Children.Clear();
							sl_Authorisations.Children.Add(new DrawUserAuthsList(DataManager, DataManager.l_UserAssigns, s_ParentGroup, s_ParentGroupId, this.sl_Authorisations, lbl_NoAuthorisationsMsg, lbl_Name, lbl_NA, lbl_Authorise, s_ParentPage, new List<Generic_Dependency>()));
							ai_Loading.IsVisible = false;
							ai_Loading.IsRunning = false;
						});
						} catch (Exception ex) {
							DataManager.GenericFaultHandling(ex);
						}
					});
					} catch (Exception ex) {
						DataManager.GenericFaultHandling(ex);
					}
				});
			}
		}

		/// <summary>
		/// Acts only when the content grid's first child is the nav bar. That happens when the page
		/// was built with "Root" and a non-null MultiUser; otherwise the first child is the title
		/// grid or the spinner.
		/// </summary>
		internal void ScrollNavButtonIntoView(double deviceWidth) {
			if (((Grid)this.Content).Children[0] is AuthorisationsNavButtons)
				((AuthorisationsNavButtons)((Grid)this.Content).Children[0]).DelayedScrollIntoView(deviceWidth);
		}

		protected override void OnAppearing()
		{
			// Redraws from the cached DataManager.l_UserAssigns, with s_ParentPage.s_AuthParent as
			// the parent group. Clearing the flag afterwards makes later appearances skip the
			// redraw until it is set again.
			if (DataManager.b_RefreshAppraisalAssignList) {
				base.OnAppearing();
				sl_Authorisations.Children.Clear();
				sl_Authorisations.Children.Add(new DrawUserAuthsList(DataManager, DataManager.l_UserAssigns, s_ParentPage.s_AuthParent, s_ParentGroupId, this.sl_Authorisations, lbl_NoAuthorisationsMsg, lbl_Name, lbl_NA, lbl_Authorise, s_ParentPage, new List<Generic_Dependency>()));
				ai_Loading.IsVisible = false;
				ai_Loading.IsRunning = false;

				DataManager.b_RefreshAppraisalAssignList = false;
			}
		}

		/// <summary>
		/// First link of the chain. Each handler stores its list and passes the next handler as the
		/// callback, so the seven calls never overlap.
		/// </summary>
		private void GetAuthorisationGroupsCompleted(IAsyncResult result)
		{
			try {
				DataManager.l_MultiAuthGroups = DataManager.DataAccess.GetList<AuthorisationGroups>(result);
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsByMultiId", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, GetAuthorisationsCompleted);
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Second link: stores the authorisations, then requests this user's assignment views by
		/// MultiUserId.
		/// </summary>
		private void GetAuthorisationsCompleted(IAsyncResult result)
		{
			try {
				DataManager.l_MultiAuths = DataManager.DataAccess.GetList<Authorisations>(result);
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationAssignViews", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetUserAuthorisationsCompleted);
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Third link: l_UserAssigns filled here is the list every draw and toggle handler reads.
		/// </summary>
		private void GetUserAuthorisationsCompleted(IAsyncResult result) {
			try {
				DataManager.l_UserAssigns = DataManager.DataAccess.GetList<AuthorisationsAssign_View>(result);
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserResourcesViewed", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, GetMultiUserResourcesViewedCompleted);
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Fourth link: records which resources the user has viewed.
		/// </summary>
		private void GetMultiUserResourcesViewedCompleted(IAsyncResult result) {
			try {
				DataManager.l_ResourceIdsViewed = DataManager.DataAccess.GetList<GetMultiUserResourcesViewedResult>(result);
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuthorisationsResourceConfigByMultiId", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, GetAuthorisationsResourceConfigByMultiIdCompleted);
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Last stored list, followed by the same two evidence calls as the constructor's second
		/// branch. b_AuthResourcesCalled is set only after both succeed, so a failure anywhere
		/// leaves the full chain to run for the next page built. This draw always passes "Root" as
		/// the parent.
		/// </summary>
		private void GetAuthorisationsResourceConfigByMultiIdCompleted(IAsyncResult result) {
			try {
				DataManager.l_MultiAuthResourceConfig = DataManager.DataAccess.GetList<Generic_Configuration>(result);
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Evidence_Required_Auths", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId) }, res => {
					try {
					s_ParentPage.l_ResourceNeedUpload = DataManager.DataAccess.GetList<Generic_Configuration>(res);
					DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_HIT_Criteria_Links", new List<Param> { new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, res2 => {
						try {
						s_ParentPage.l_AuthEvidence = DataManager.DataAccess.GetList<GenericLink>(res2);
						DataManager.b_AuthResourcesCalled = true;

						Device.BeginInvokeOnMainThread(() => {
							sl_Authorisations.Children.Clear();
							sl_Authorisations.Children.Add(new DrawUserAuthsList(DataManager, DataManager.l_UserAssigns, "Root", s_ParentGroupId, this.sl_Authorisations, lbl_NoAuthorisationsMsg, lbl_Name, lbl_NA, lbl_Authorise, s_ParentPage, new List<Generic_Dependency>()));
							ai_Loading.IsVisible = false;
							ai_Loading.IsRunning = false;
						});
						} catch (Exception ex) {
							DataManager.GenericFaultHandling(ex);
						}
					});
					} catch (Exception ex) {
						DataManager.GenericFaultHandling(ex);
					}
				});
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		private void DrawUserAuthorisations(List<AuthorisationsAssign_View> l_AuthorisationsList, string s_Parent)
		{

		}

		/// <summary>
		/// The sender's ClassId is the assignment id as text, and its N/A partner in the same grid
		/// has "NA" prefixed: id 42 gives switches "42" and "NA42". Single throws unless exactly
		/// one assignment has that id.
		/// </summary>
		private void SelfAuthToggled(object sender, EventArgs e)
		{
			var s_Tog = (Switch)sender;
			var g_ToggleGrid = (Grid)s_Tog.Parent;
			var s_NA = (Switch)g_ToggleGrid.Children.FirstOrDefault(f => f.GetType().ToString().EndsWith("Switch") && f.ClassId == "NA" + s_Tog.ClassId);

			if (s_NA != null && s_Tog.IsToggled) // Turns off the N/A if this is turned on
				s_NA.IsToggled = false;

			string s_Comments = null;

			var aa_Toggled = DataManager.l_UserAssigns.Single(s => s.AuthorisationAssignId.ToString() == s_Tog.ClassId);

			// Comments are read only when AllowComments is 2 or 3. They come from the
			// EditorAutoHeight inside the StackLayout that shares the switch's ClassId; otherwise
			// null is sent.
			if (aa_Toggled.AllowComments.HasValue &&
				new int[] {2, 3}.Contains(aa_Toggled.AllowComments.Value)) {
				s_Comments = ((EditorAutoHeight)((StackLayout)g_ToggleGrid.Children.FirstOrDefault(f => f.GetType().ToString().EndsWith("StackLayout") && f.ClassId == s_Tog.ClassId)).Children.FirstOrDefault(f => f.GetType().ToString().EndsWith("EditorAutoHeight") && f.ClassId == s_Tog.ClassId)).Text;
			}

			// The toggle's new state picks the procedure, and both procedures send the same three
			// parameters.
			if (s_Tog.IsToggled) { // Block to handle Toggle and UnToggle
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "SelfAuthorisation", new List<Param> {
					new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
					new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
					new Param("Comments", s_Comments)
				}, SelfAuthorisationCompleted);
			} else {
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "CancelSelfAuthorisation", new List<Param> {
					new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
					new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId),
					new Param("Comments", s_Comments)
				}, SelfAuthorisationCompleted);
			}

			// Single already proved there is one match, so this is that same entry. It is updated
			// as soon as the call starts, without waiting for its completion.
			var aa_Assign = DataManager.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);

			if (aa_Assign != null) {
				if (s_Tog.IsToggled)
					aa_Assign.SelfAuthDate = DateTime.Now;
				else
					aa_Assign.SelfAuthDate = null;

				// Comments are stored on both toggle on and toggle off, so turning off with null
				// comments clears them locally.
				aa_Assign.EmployeeComments = s_Comments;

				if (s_Tog.IsToggled)
					aa_Assign.NA = null;
			}
		}

		/// <summary>
		/// Substring(2) strips the "NA" prefix, so "NA42" finds switch "42" and assignment 42.
		/// Turning N/A on turns self-authorisation off.
		/// </summary>
		private void NAToggled(object sender, EventArgs e)
		{
			var s_NA = (Switch)sender;
			var s_Tog = (Switch)((Grid)s_NA.Parent).Children.Single(s => s.GetType().ToString().EndsWith("Switch") && s.ClassId == s_NA.ClassId.Substring(2));

			if (s_NA.IsToggled) // Turns off the Toggle if this is turned on
				s_Tog.IsToggled = false;

			var aa_Toggled = DataManager.l_UserAssigns.Single(s => s.AuthorisationAssignId.ToString() == s_NA.ClassId.Substring(2));

			if (s_NA.IsToggled) {
				// Marking and unmarking both complete through UnMarkAuthorisationCompleted.
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkAuthorisationAsNA", new List<Param> {
					new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
					new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId)
				}, UnMarkAuthorisationCompleted);
			} else {
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UnMarkAuthorisationAsNA", new List<Param> {
					new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
					new Param("AuthorisationAssignId", aa_Toggled.AuthorisationAssignId)
				}, UnMarkAuthorisationCompleted);
			}
			var aa_Assign = DataManager.l_UserAssigns.FirstOrDefault(f => f.AuthorisationAssignId == aa_Toggled.AuthorisationAssignId);

			// Marking N/A clears SelfAuthDate and sets NA to 1, and unmarking sets NA to 0.
			// SelfAuthToggled sets NA to null instead when authorising.
			if (aa_Assign != null) {
				if (s_NA.IsToggled)
					aa_Assign.SelfAuthDate = null;

				if (s_NA.IsToggled)
					aa_Assign.NA = 1;
				else
					aa_Assign.NA = 0;
			}
		}

		/// <summary>
		/// The result is read only so that any exception from it reaches GenericFaultHandling; the
		/// StringResult itself is discarded.
		/// </summary>
		private void UpdateAuthorisationAssignEmployeeCommentsCompleted(IAsyncResult result)
		{
			try {
				DataManager.DataAccess.GetObject<StringResult>(result);
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Completion for both SelfAuthorisation and CancelSelfAuthorisation; same pattern of
		/// reading the result and reporting only a fault.
		/// </summary>
		private void SelfAuthorisationCompleted(IAsyncResult result)
		{
			try {
				DataManager.DataAccess.GetObject<StringResult>(result);
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		/// <summary>
		/// Same pattern of reading the result and reporting only a fault.
		/// </summary>
		private void UnMarkAuthorisationCompleted(IAsyncResult result)
		{
			try {
				DataManager.DataAccess.GetObject<StringResult>(result);
			} catch (Exception e) {
				DataManager.GenericFaultHandling(e);
			}
		}

		private DataManager DataManager;

		private Color c_AlternatingRowColour;

		/// <summary>
		/// Header labels, created only for a non-Root group with a MultiUser and null otherwise.
		/// </summary>
		private Label lbl_NoAuthorisationsMsg, lbl_Authorise, lbl_NA, lbl_Name;
		private ActivityIndicator ai_Loading;
		private string s_ParentGroupId = "";
		/// <summary>
		/// The AuthorisationsPage whose l_ResourceNeedUpload and l_AuthEvidence lists this page
		/// fills, and which supplies s_AuthParent for redraws.
		/// </summary>
		private AuthorisationsPage s_ParentPage;
		private StackLayout sl_Authorisations;
		private ColumnDefinition cd_ProfileBtnCol;

		/// <summary>
		/// Each read flips the stored colour between the two options and returns the new one.
		/// Reading it has a side effect, so successive calls alternate.
		/// </summary>
		private Color AlternatingRowColour
		{
			get
			{
				if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackgroundLighter) {
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
				} else {
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackgroundLighter;
				}

				return c_AlternatingRowColour;
			}
		}
	}
}

/*
 * Builds a page for choosing which staff join a chunk, working on the parent Chunks object's
 * booked and pending attendee lists. The constructor lays out the controls and starts three
 * chained procedure calls: positions, then sites, then the staff of the site whose external
 * reference matches the parent. The last call's callback stores the staff and calls DrawList.
 * DrawList rebuilds the visible rows from the staff list, the lookups and the current mode, which
 * tapping the counter switches between adding and removing. Add, Remove and the row Delete action
 * change only the parent's pending additions, keep the counter and the parent's e_Attended text
 * equal, and redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Plugin.Geolocator;
using Xamarin.Forms;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class SelectAttendees : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
		#region Data
		DataManager DataManager;
		#endregion
		#region Lists
		/// <summary>
		/// Rows built by DrawList for the current mode. The search filter always starts from this
		/// list, so clearing the search brings every row back.
		/// </summary>
		List<ChunksAttendee> Attendees = new List<ChunksAttendee>();
		/// <summary>
		/// The subset bound to the list view; CheckDisplayedList reads its count to choose between
		/// the list and the status label.
		/// </summary>
		List<ChunksAttendee> DisplayedAttendees = new List<ChunksAttendee>();
		List<Site_View> l_List = new List<Site_View>();
		List<Site_View> l_FilteredSites = new List<Site_View>();
		List<Position> l_Positions = new List<Position>();
		List<MultiUserExtended> l_Descs = new List<MultiUserExtended>();
		#endregion
		#region Local
		ActivityIndicator ai_Loading;
		ListView lv_Users;
		/// <summary>
		/// True lists staff not yet on the chunk and makes the button add; false lists staff in
		/// either parent list and makes it remove. The page starts in adding mode.
		/// </summary>
		bool b_AddingSection = true;
		/// <summary>
		/// Last row picked in the list; it survives a mode switch and is cleared after each
		/// completed Add or Remove.
		/// </summary>
		ChunksAttendee itemSelected;
		Chunks c_Parent;
		Label lbl_Users;
		/// <summary>
		/// Held lowercase so DrawList can reapply the same filter after rebuilding the rows.
		/// </summary>
		string s_SearchText = "";
		Entry sb_Search;
		StackLayout sl_Users;
		ActivityIndicator activityIndicator;
		Label statusLabel;
		#endregion

		public SelectAttendees(DataManager dataManager, Chunks parent) : base(false)
        {
            DataManager = dataManager;
            Title = "Select Attendees";
            c_Parent = parent;

            Grid MainGrid = new Grid();
            MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // This Auto row is shared by the list, the spinner and the status label, which are
            // overlaid in it and switched by visibility.
            MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Grid SearchGrid;

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

			Button btn_Add = new Button
			{
				Text = "Add",
				BackgroundColor = Color.FromHex("ffffff"),
				BorderColor = Color.FromHex("3874CE"),
				TextColor = Color.FromHex("3874CE"),
				BorderRadius = 1,
				BorderWidth = 1
			};

			StackLayout ChunksLayout = new StackLayout { Orientation = StackOrientation.Horizontal , Padding = new Thickness(10,10,0,0) };

			Image ChunksImage = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Chunks_Attendees_Blue.png"), HeightRequest = 20, WidthRequest = 20 };
			ChunksLayout.Children.Add(ChunksImage);
			// The starting count is booked attendees plus pending additions, e.g. 3 booked and 1
			// pending shows 4.
			lbl_Users = new Label { Text = (c_Parent.l_AllAttendees.Count + c_Parent.l_AttendeesToAdd.Count).ToString(), TextColor = Color.FromHex("3874CE") };
			ChunksLayout.Children.Add(lbl_Users);

			//Create tap recognizer
			var chunksTapRecognizer = new TapGestureRecognizer();
			ChunksLayout.GestureRecognizers.Add(chunksTapRecognizer);
			chunksTapRecognizer.Tapped += (sender, e) =>
			{
				// The mode and the button text flip together, since the click handler tests the
				// text to tell Add from Remove.
				b_AddingSection = !b_AddingSection;
				if (b_AddingSection)
					btn_Add.Text = "Add";
				else
					btn_Add.Text = "Remove";

				DrawList();
			};

			//Search box
			SearchGrid = new Grid { Padding = new Thickness(10,10,10,10) };

			sb_Search = new Entry { Placeholder = "Please search for an Employee" };
			SearchGrid.Children.Add(sb_Search);

			activityIndicator = new ActivityIndicator { IsRunning = true, IsVisible = true, IsEnabled = true, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center};
			
			Grid DataHeader = new Grid { Padding = new Thickness(10, 10, 10, 10) };
			DataHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Auto) });
			DataHeader.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Auto) });
			DataHeader.Children.Add(new Label() { Text = "Name", FontSize = DataManager.Options.PrimaryTextSize }, 0, 0);
			DataHeader.Children.Add(new Label() { Text = "Position", FontSize = DataManager.Options.PrimaryTextSize }, 1, 0);
			
			lv_Users = new ListView() { IsVisible = false };

			lv_Users.ItemTemplate = GetDataTemplate();
			lv_Users.SeparatorVisibility = SeparatorVisibility.None;
			lv_Users.RowHeight = 45;

			lv_Users.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				var _sender = sender as ListView;
				if (_sender == null)
					return;

				itemSelected = _sender.SelectedItem as ChunksAttendee;
			};

			statusLabel = new Label{ Text = "No employees selected.", TextColor = DataManager.Options.DarkText, FontSize = DataManager.Options.PrimaryTextSize, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsVisible = false};

			MainGrid.Children.Add(ChunksLayout, 0, 0);
			MainGrid.Children.Add(SearchGrid, 0, 1);
			MainGrid.Children.Add(DataHeader, 0, 2);
			MainGrid.Children.Add(lv_Users, 0, 3);
			MainGrid.Children.Add(activityIndicator, 0, 3);
			MainGrid.Children.Add(statusLabel, 0, 3);

			Grid AddConfirmLayout = new Grid { Padding = new Thickness(10, 10, 10, 10) };

			AddConfirmLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
			AddConfirmLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });

			btn_Add.Clicked += (object sender, EventArgs e) =>
			{
				if(itemSelected == null)
				{
					DisplayAlert("Notice", "Please select an employee!", "Close");
					return;
				}

				// Rows carry Attended = !b_AddingSection, so this only trips when a row was
				// selected in removal mode and the mode was switched back before pressing Add.
				if(btn_Add.Text == "Add" && itemSelected.Attended)
				{
					DisplayAlert("Notice", "This user has alread been added to this chunk!", "Close");
					return;
				}

				if(btn_Add.Text == "Add")
				{
					// Id 0 marks a booking that is only queued on the parent; the user drops out
					// of the add list on the redraw below.
					c_Parent.l_AttendeesToAdd.Add(new EventBooking()
					{
						EventBookingId = 0,						
						MultiUserId = itemSelected.MultiUserId
					});
					lbl_Users.Text = (c_Parent.l_AllAttendees.Count + c_Parent.l_AttendeesToAdd.Count).ToString();
					c_Parent.e_Attended.Text = lbl_Users.Text;
				}
				else
				{
					// Only pending additions can be removed here; an attendee already booked is
					// listed too, but is not in l_AttendeesToAdd.
					var mi = c_Parent.l_AttendeesToAdd.FirstOrDefault(f => f.MultiUserId == itemSelected.MultiUserId);
					if (mi == null)
					{
						DisplayAlert("Notice", "This user is already booked on this chunk and can't be removed here!", "Close");
						return;
					}
					c_Parent.l_AttendeesToAdd.Remove(mi);
					// Decrements the shown count instead of recounting; the result matches a
					// recount because the label always holds booked plus pending.
					lbl_Users.Text = (Convert.ToInt32(lbl_Users.Text) - 1).ToString();
					c_Parent.e_Attended.Text = lbl_Users.Text;
				}

				DrawList();
				itemSelected = null;
			};
			
			Button btn_Confirm = new Button { Text = "Confirm", BackgroundColor = Color.FromHex("ffffff"), BorderColor = Color.FromHex("3874CE"), TextColor = Color.FromHex("3874CE"), BorderRadius = 1, BorderWidth = 1 };
			btn_Confirm.Clicked += (object sender, EventArgs e) =>
			{
				// Confirm only closes the page; the pending additions already sit on the parent.
				Navigation.PopAsync();
			};

			AddConfirmLayout.Children.Add(btn_Add, 0, 0);
			AddConfirmLayout.Children.Add(btn_Confirm, 1, 0);

			MainGrid.Children.Add(AddConfirmLayout, 0, 4);

			sb_Search.TextChanged += (object sender, TextChangedEventArgs e) =>
			{
				ToggleLoading(true);

				// A null entry text is treated as empty, which matches every row.
				s_SearchText = sb_Search.Text == null ? "" : sb_Search.Text.ToLower();

				// Matches case-insensitively on name, position or site, or on the exact id. For
				// example, "42" matches id 42 but not id 142, while any name or site containing
				// the text matches too.
				DisplayedAttendees =
				Attendees.Where(
					w => w.Name.ToLower().Contains(s_SearchText) || 
					(w.Position != null && w.Position.ToLower().Contains(s_SearchText)) ||
					w.Site.ToLower().Contains(s_SearchText) ||
					w.MultiUserId.ToString() == s_SearchText
				).ToList();

				lv_Users.ItemsSource = DisplayedAttendees;
				ToggleLoading(false);
				CheckDisplayedList();
			};

			MainGrid.BackgroundColor = DataManager.Options.PageBackground;
			Content = MainGrid;
			// The spinner stays up until the staff query redraws the list.
			ToggleLoading(true);

			// Each query starts from the previous callback, because DrawList needs both positions
			// and sites to label the staff.
			dataManager.DataAccess.CallProcedure(dataManager.SessionId, "GetPositionsUsedAtMulti", new List<Param>()
			{
				new Param("MultiId", this.DataManager.MultiUser.MultiId),
				new Param("Active", 1)
			}, (result) =>
			{
				try
				{
					l_Positions = this.DataManager.DataAccess.GetList<Position>(result, true);

					this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetSites", new List<Param>()
					{
						new Param("MultiId", this.DataManager.MultiUser.MultiId),
						new Param("MultiUserId", null)
					}, (result2) =>
					{
						try
						{
							l_List = this.DataManager.DataAccess.GetList<Site_View>(result2, true);
							// If no site has the parent's external reference, site is null and
							// SiteId is passed as null.
							var site = l_List.FirstOrDefault(f => f.ExternalReference == parent.s_ExternalRef);

							this.DataManager.DataAccess.CallProcedure(
								this.DataManager.SessionId,
								"GetMultiUsers",
								new List<Param>()
								{
									new Param("MultiId", this.DataManager.MultiUser.MultiId),
									new Param("Active", 1),
									new Param("SiteId", site?.SiteId)
								},
								GetSiteMultiUsersCompleted
							);
						}
						catch { }

					});
				}
				catch { }
			});
		}

		/// <summary>
		/// Completion callback for the staff query. The list is read here, so a failed query goes to
		/// the fault handling; it is stored and drawn on the main thread because DrawList changes
		/// views. If the result list is null, the previous l_Descs list is kept and nothing is
		/// redrawn.
		/// </summary>
		void GetSiteMultiUsersCompleted(IAsyncResult result)
		{
			try
			{
				var l_Result = this.DataManager.DataAccess.GetList<MultiUserExtended>(result, true);
				Device.BeginInvokeOnMainThread(() =>
				{
					if (ai_Loading != null)
					{
						ai_Loading.IsVisible = false;
						ai_Loading.IsRunning = false;
					}

					if (l_Result == null)
						return;

					this.l_Descs = l_Result;
					DrawList();
				});
			}
			catch (Exception ex)
			{
				this.DataManager.GenericFaultHandling(ex);
			}
		}

		/// <summary>
		/// Rebuilds Attendees from l_Descs, sorted by surname, skipping entries with no first name
		/// or with the first name "virtual" in any case. In adding mode it keeps staff in neither
		/// parent list; in removal mode it keeps staff appearing exactly once in either list. It
		/// then reapplies the current search and updates the view.
		/// </summary>
		void DrawList()
        {
			Attendees.Clear();
			lv_Users.ItemsSource = null;

			foreach (var n in l_Descs.Where(w => w.Firstname != null && w.Firstname.ToLower() != "virtual").OrderBy(o => o.Surname))
			{
				if (n != null)
				{
					string strSite = "Head Office";
					// The site name is used only on a single match; no match or duplicate ids fall
					// back to "Head Office".
					if (l_List.Count(c => c.SiteId == n.SiteId) == 1)
					{

						strSite = l_List.First(f => f.SiteId == n.SiteId).SiteName;
					}
					string ps = "";
					// Likewise, the position stays empty unless exactly one position has this id.
					if (l_Positions.Count(c => c.PositionId == n.PositionId) == 1)
					{
						ps = l_Positions.First(f => f.PositionId == n.PositionId).Description;
					}

					if(b_AddingSection)
					{

						if(c_Parent.l_AllAttendees.Where(c => c.MultiUserId == n.MultiUserId).Count() == 0 && c_Parent.l_AttendeesToAdd.Where(c => c.MultiUserId == n.MultiUserId).Count() == 0)
						{
							Attendees.Add(
								new ChunksAttendee()
								{
									Name = n.Firstname + " " + n.Surname,
									Position = ps,
									Site = strSite,
									MultiUserId = n.MultiUserId,
									Attended = !b_AddingSection
								}
							);
						}
						
					}
					else
					{
						if(c_Parent.l_AllAttendees.Where(c => c.MultiUserId == n.MultiUserId).Count() == 1 || c_Parent.l_AttendeesToAdd.Where(c => c.MultiUserId == n.MultiUserId).Count() == 1)
						{
							Attendees.Add(
								new ChunksAttendee()
								{
									Name = n.Firstname + " " + n.Surname,
									Position = ps,
									Site = strSite,
									MultiUserId = n.MultiUserId,
									Attended = !b_AddingSection
								}
							);
						}
					}
				}
			}

			ToggleLoading(false);

			// Without a search, DisplayedAttendees is the same list object as Attendees, so the
			// next Clear at the top empties it as well.
			DisplayedAttendees = Attendees;
            if (!string.IsNullOrWhiteSpace(s_SearchText))
            {
                DisplayedAttendees = Attendees.Where(
					w => w.Name.ToLower().Contains(s_SearchText) ||
					(w.Position != null && w.Position.ToLower().Contains(s_SearchText)) ||
					w.Site.ToLower().Contains(s_SearchText) ||
					w.MultiUserId.ToString() == s_SearchText).ToList();
            }

            lv_Users.ItemsSource = DisplayedAttendees;

			CheckDisplayedList();
		}

        /// <summary>
        /// Shows the list when there are rows; otherwise it shows the status label with "No
        /// employees found."
        /// </summary>
        void CheckDisplayedList()
        {
            if (this.DisplayedAttendees.Count > 0)
            {
                // ShowStatus(false) makes the spinner visible again, so ToggleLoading(false) has
                // to follow to hide it.
                this.ShowStatus(false);
				this.ToggleLoading(false);
				return;
            }
			
			this.ShowStatus(true, "No employees found.");
		}

		/// <summary>
		/// Switches the shared grid cell between the status label and the list and spinner. A null
		/// message shows empty text.
		/// </summary>
		void ShowStatus(bool visible, string message = "No employees found.")
		{
			activityIndicator.IsVisible = !visible;
			lv_Users.IsVisible = !visible;
			statusLabel.IsVisible = visible;
			statusLabel.Text = message ?? string.Empty;
		}

		/*****************************************************************************/
		/*  Function    :   ToggleLoading
		/*  Purpose     :   To visually reflect the loading state of the listview
		/*****************************************************************************/
		void ToggleLoading(bool loading)
        {
            activityIndicator.IsVisible = loading;
            activityIndicator.IsEnabled = loading;
            activityIndicator.IsRunning = loading;
            // The list is hidden while loading, but the status label is left as it was.
            lv_Users.IsVisible = !loading;
        }

        /*****************************************************************************/
        /*  Function    :   GetDataTemplate
        /*  Purpose     :   To create the cell items for the listview
        /*****************************************************************************/
        DataTemplate GetDataTemplate()
        {
            // Each cell shows name and position with a one-pixel rule across both columns at the
            // top. It carries the user id in the name label's ClassId for the Delete action.
            return new DataTemplate(() =>
            {
                ViewCell cell = new ViewCell();
				Grid Details = new Grid() { Padding = new Thickness(5, 0, 5, 0) };
				Details.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Auto) });
				Details.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.5, GridUnitType.Auto) });

				Details.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45, GridUnitType.Absolute) });

				Label lbl_Name = new Label() { FontSize = DataManager.Options.SmallTextSize, VerticalOptions = LayoutOptions.Center };
				Label lbl_Position = new Label() { FontSize = DataManager.Options.SmallTextSize, VerticalOptions = LayoutOptions.Center };

				lbl_Name.SetBinding(Label.TextProperty, "Name");
				lbl_Position.SetBinding(Label.TextProperty, "Position");

				// The id reaches ClassId as text, which is why the Delete action compares it with
				// MultiUserId.ToString().
				lbl_Name.SetBinding(Element.ClassIdProperty, "MultiUserId");

				Details.Children.Add(lbl_Name, 0, 0);
				Details.Children.Add(lbl_Position, 1, 0);

				var Line = new BoxView { BackgroundColor = Color.FromHex("231F20"), VerticalOptions = LayoutOptions.Start, HeightRequest = 1, Opacity = 50 };
				Details.Children.Add(Line,0,0);
				Grid.SetColumnSpan(Line, 2);

				lbl_Name.BindingContextChanged += (object sender, EventArgs e) =>
				{
					// A Delete item is built each time the cell gets a new row and takes the id at
					// that moment. It is attached only in removal mode.
					MenuItem mi = new MenuItem() { ClassId = lbl_Name.ClassId, Text = "Delete", IsDestructive = true };
					mi.Clicked += async (sender2, e2) =>
					{
						var menuItem = (MenuItem)sender2;
						bool answer = await DisplayAlert("Remove?", "Would you like to remove this user from the Attendee list", "Yes", "No");
						if(answer)
						{
							// Only pending additions can be deleted; booked attendees get the
							// notice instead.
							var booking = c_Parent.l_AttendeesToAdd.FirstOrDefault(f => f.MultiUserId.ToString() == menuItem.ClassId);
							if (booking == null)
							{
								await DisplayAlert("Notice", "This user is already booked on this chunk and can't be removed here!", "Close");
								return;
							}
							c_Parent.l_AttendeesToAdd.Remove(booking);
							lbl_Users.Text = (Convert.ToInt32(lbl_Users.Text) - 1).ToString();
							c_Parent.e_Attended.Text = lbl_Users.Text;

							// Clearing the search fires TextChanged, which filters the old rows,
							// so DrawList follows to rebuild them without the removed user.
							sb_Search.Text = "";
							DrawList();
						}
					};
					if(!b_AddingSection)
						cell.ContextActions.Add(mi);
				};
				
				cell.View = Details;

				return cell;
			});
        }
    }
}

/*
 * A page that lets the signed-in user gift "Miles" to another site user for a chosen reason. The
 * constructor builds the layout. It fills the user picker from the hub's site users and the reason
 * picker from configuration entries with key 250. It then chains two procedure calls that load the
 * description (key 251) and value (key 252) entries whose parents are those reasons, and only
 * after both return does it enable the reason picker and show the info row. Picking a reason fills
 * the labels and gc_Value, and picking both a user and a reason enables sending, which confirms
 * and then creates a point plus two earner records in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class PointsGift : MenuContainerPage
	{
		/// <summary>
		/// Pairs each picker display name ("Firstname Surname") with that user's MultiUserId and
		/// optional SiteId; entries are appended in the same order as p_name items.
		/// </summary>
		List<KeyValuePair<KeyValuePair<int, int?>, string>> UserLink = new List<KeyValuePair<KeyValuePair<int, int?>, string>>();
		/// <summary>
		/// Set by the name picker handler and read by AssignPoints as the earner's Parent_Id; the
		/// site id below may be null.
		/// </summary>
		int i_SelectedUserID;
		int? i_SelectedSiteID;

		private DataManager dataManager;

		private Options Options;

		private PointsHub ph_Home;
		private List<Generic_Configuration> l_OnTheSpotDescriptions = new List<Generic_Configuration>();
		private List<Generic_Configuration> l_OnTheSpotValues = new List<Generic_Configuration>();
		/// <summary>
		/// Value entry for the current reason; its Id becomes the new point's Parent_Id. It stays
		/// null until a reason with a matching value entry is chosen, and is overwritten on every
		/// reason change.
		/// </summary>
		private Generic_Configuration gc_Value;

		ActivityIndicator ai_Loader = new ActivityIndicator
		{
			IsRunning = true,
			IsVisible = true,
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center
		};

		Picker
		p_reason,
		p_name;

		Label
		lbl_review,
		lbl_points,
		lbl_ReviewPts;

		/// <summary>
		/// Neither flag is ever reset, so once both pickers have fired the send button stays
		/// enabled.
		/// </summary>
		bool
		b_NameSelected,
		b_ReasonSelected;

		Button btn_send;

		public PointsGift(DataManager dm, Options options, PointsHub ph_H) : base(false)
		{
			Title = "Gift";

			this.dataManager = dm;

			this.Options = options;

			this.ph_Home = ph_H;

			Grid
			g_main = new Grid(),
			g_info = new Grid();

			g_main.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			g_main.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			// Third row is a fixed 55 units for the send button; the two star rows split the
			// remaining height equally between the image and the loader/info row.
			g_main.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(55, GridUnitType.Absolute)
			});

			// Reason entries whose Ids are sent as Parent_Id_List to both lookups below, so the
			// loaded descriptions and values can be matched back by Parent_Id.
			var l_OnTheSpot = dataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 250).ToList();

			Grid g_img = new Grid();

			g_img.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(0.2, GridUnitType.Star)
			});
			g_img.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(0.6, GridUnitType.Star)
			});
			g_img.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(0.2, GridUnitType.Star)
			});

			Image img = new Image
			{
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.giftbacking.png"),
				Aspect = Aspect.AspectFill
			};

			lbl_points = new Label
			{
				Text = "--",
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				FontSize = 35,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			Label lbl_pointsType = new Label
			{
				Text = "Miles",
				TextColor = Color.White,
				FontSize = 24,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			StackLayout sl_PointsEarned = new StackLayout
			{
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Children =
				{
					lbl_points,
					lbl_pointsType
				}
			};

			g_img.Children.Add(img, 0, 0);
			// The points total sits in the middle column (0.6 of the width), and the image is
			// spanned over three columns and rows so the total is drawn on top of it.
			g_img.Children.Add(sl_PointsEarned, 1, 1);

			Grid.SetColumnSpan(img, 3);
			Grid.SetRowSpan(img, 3);

			g_info.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});
			g_info.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});


			p_name = new Picker
			{
				Title = "Pick User",
				BackgroundColor = Color.FromHex("EDEDED"),
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 45,
				WidthRequest = 200
			};

			// Picker items and UserLink are appended in the same loop, sorted by first name.
			foreach (var Site in ph_Home.l_SiteUsers.OrderBy(o => o.Firstname))
			{
				p_name.Items.Add(Site.Firstname + " " + Site.Surname);
				UserLink.Add(new KeyValuePair<KeyValuePair<int, int?>, string>(new KeyValuePair<int, int?>(Site.MultiUserId, Site.SiteId), Site.Firstname + " " + Site.Surname));
			}

			p_name.SelectedIndexChanged += (sender, e) =>
			{
				b_NameSelected = true;
				if (b_ReasonSelected && b_NameSelected)
				{
					btn_send.IsEnabled = true;
				}

				string SelectedUser = "";
				SelectedUser = p_name.Items[p_name.SelectedIndex];

				// Resolves the user by the displayed text rather than by index, so users with
				// identical full names map to the first of them in sort order.
				i_SelectedUserID = UserLink.FirstOrDefault(w => w.Value == SelectedUser).Key.Key;
				i_SelectedSiteID = UserLink.FirstOrDefault(w => w.Value == SelectedUser).Key.Value;
			};

			// Starts disabled because its handler reads l_OnTheSpotDescriptions and
			// l_OnTheSpotValues, which are filled only once both lookups finish.
			p_reason = new Picker
			{
				Title = "Pick Reason",
				BackgroundColor = Color.FromHex("EDEDED"),
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center,
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 45,
				WidthRequest = 200
			};

			p_reason.SelectedIndexChanged += P_Reason_SelectedIndexChanged;

			// Uses the same key-250 filter as l_OnTheSpot, so every reason shown has its Id in the
			// Parent_Id_List sent below.
			foreach (var o in dataManager.MultiUser.GenericConfigMultiLevel.Where(w => w.Generic_Configuration_Key_Id == 250))
			{
				p_reason.Items.Add(o.Value);
			}

			lbl_review =
				new Label
				{
					TextColor = Color.Black,
					FontSize = 25,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};

			lbl_ReviewPts =
				new Label
				{
					TextColor = Color.Black,
					FontSize = 25,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				};

			StackLayout sl_Info = new StackLayout
			{
				Spacing = 15,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(15, 5, 15, 5),
				Children =
				{
					p_name,
					p_reason,
					lbl_review,
					lbl_ReviewPts
				}
			};

			g_info.Children.Add(sl_Info);

			btn_send = new Button
			{
				FontFamily = options.PointsPageFontFamily,
				BackgroundColor = Color.Yellow,
				TextColor = Color.Black,
				Margin = 0,
				BorderWidth = 0,
				BorderRadius = 0,
				Text = "SEND GIFT",
				IsEnabled = false
			};

			btn_send.Clicked += Btn_Send_Clicked;

			g_main.Children.Add(g_img, 0, 0);
			g_main.Children.Add(btn_send, 0, 2);
			// The loader takes row 1 until loading ends; g_info is then added to the same row and
			// the loader hidden.
			g_main.Children.Add(ai_Loader, 0, 1);

			this.Content = g_main;

			// The second lookup starts only inside the first call's callback, and the controls are
			// touched only through Device.BeginInvokeOnMainThread after both lists are stored.
			dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>
			{
				new Param("Id", null),
				new Param("Generic_Configuration_Table_Id", 17),
				new Param("Generic_Configuration_Key_Id", 251),
				new Param("Parent_Id_List", "idlist", l_OnTheSpot.Select(s=> (object)s.Id).ToArray()),
			},
			 (ar) =>
			 {
				 l_OnTheSpotDescriptions = dataManager.DataAccess.GetList<Generic_Configuration>(ar);

				 dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>
				{
					new Param("Id", null),
					new Param("Generic_Configuration_Table_Id", 17),
					new Param("Generic_Configuration_Key_Id", 252),
					new Param("Parent_Id_List", "idlist", l_OnTheSpot.Select(s=> (object)s.Id).ToArray()),
				},
					(ar2) =>
					{
						l_OnTheSpotValues = dataManager.DataAccess.GetList<Generic_Configuration>(ar2);

						Device.BeginInvokeOnMainThread(() =>
						{
							ai_Loader.IsVisible = false;
							ai_Loader.IsRunning = false;
							p_reason.IsEnabled = true;
							g_main.Children.Add(g_info, 0, 1);
						});
					});

			 });
		}

		async void Btn_Send_Clicked(object sender, EventArgs e)
		{
			// The message text comes from the labels the reason handler filled; if no value entry
			// matched, the total still reads "--".
			bool accept = await DisplayAlert("Confirmation", "You are about to award " + p_name.SelectedItem + " with " + lbl_points.Text + " Miles for " + lbl_review.Text, "OK", "CANCEL");

			if (accept == true)
            {
				AssignPoints();
            }
        }

		/// <summary>
		/// Runs three procedure calls, each started from the previous one's callback: create the
		/// point, record the user as earner (table 2), then record the site as earner (table 50).
		/// The success alert and PopAsync run only after the third call's callback.
		/// </summary>
		void AssignPoints()
		{
			try
			{
				// Value is sent as the label's text, and Parent_Id dereferences gc_Value, so a
				// reason with a matching value entry must have been picked.
				dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point", new List<Param>
				{
					new Param("MultiId", dataManager.MultiUser.MultiId),
					new Param("Value", lbl_points.Text),
					new Param("Create_Id", dataManager.MultiUser.MultiUserId),
					new Param("Parent_Id", gc_Value.Id),
					new Param("Generic_Configuration_Table_Id", 17),
					new Param("Id", 0),
					new Param("Notes", lbl_review.Text)
				},
				(aRes) =>
				{
					var idList = dataManager.DataAccess.GetList<IdObj>(aRes);
					// The chain continues only when exactly one id comes back; with zero or
					// several ids it stops without any alert.
					if (idList.Count == 1)
					{
						int i_PointId = idList[0].Id;
						try
						{
							dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner", new List<Param>
							{
								new Param("Point_Id", i_PointId),
								new Param("Create_Id", dataManager.MultiUser.MultiUserId),
								new Param("Parent_Id", i_SelectedUserID),
								new Param("Generic_Configuration_Table_Id", 2),
								new Param("Id", 0)
							},
							(aRes1) =>
							{
								var idList1 = dataManager.DataAccess.GetList<IdObj>(aRes1);
								try
								{
									dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner", new List<Param>
									{
										new Param("Point_Id", i_PointId),
										new Param("Create_Id", dataManager.MultiUser.MultiUserId),
										new Param("Parent_Id", (i_SelectedSiteID.HasValue? i_SelectedSiteID : 0)),
										new Param("Generic_Configuration_Table_Id", 50),
										new Param("Id", 0)
									},
									(arRes1) =>
									{
										var idList2 = dataManager.DataAccess.GetList<IdObj>(aRes1);
										Device.BeginInvokeOnMainThread(async () =>
										{
											await DisplayAlert("Success", "You gift is on route", "OK");

											await Navigation.PopAsync();
										});
									});
								}
								catch
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										DisplayAlert("Oops!", "No gifts todays", "OK");
									});
								}
							});
						}
						catch
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
							});
						}
					}

				});
			}
			catch
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
				});
			}
		}

		/// <summary>
		/// Maps the chosen reason text back to its key-250 parent, then finds the description and
		/// value entries whose Parent_Id equals that parent's Id. For example, a reason whose Id is
		/// 7 shows the description with Parent_Id 7 in lbl_review and the value with Parent_Id 7 in
		/// lbl_points. When either child is missing, that label keeps its previous text.
		/// </summary>
		private void P_Reason_SelectedIndexChanged(object sender, EventArgs e)
		{
			b_ReasonSelected = true;
			if (b_ReasonSelected && b_NameSelected)
			{
				btn_send.IsEnabled = true;
			}

			string s_reason = p_reason.Items[p_reason.SelectedIndex];

			// Matches by Value text, so two key-250 entries with the same text resolve to the
			// first.
			Generic_Configuration gc_Parent = dataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 250 && f.Value == s_reason);

			if (gc_Parent == null)
			{
				return;
			}

			Generic_Configuration gc_OnTheSpotDescriptions = l_OnTheSpotDescriptions.FirstOrDefault(f => f.Parent_Id == gc_Parent.Id);

			if (gc_OnTheSpotDescriptions != null)
			{
				lbl_review.Text = gc_OnTheSpotDescriptions.Value;
			}

			// Assigned even when no match is found, which sets gc_Value back to null.
			gc_Value = l_OnTheSpotValues.FirstOrDefault(f => f.Parent_Id == gc_Parent.Id);

			if (gc_Value != null)
			{
				lbl_points.Text = gc_Value.Value;
			}
		}
	}
}

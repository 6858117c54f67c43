/*
 * Shows a drill-down list of users in a reporting hierarchy, starting from the signed-in
 * multi-user. From any row the user can open that person's individual stats, training record,
 * descendant stats or certificates pages. The constructor builds a three-row grid: optional nav
 * buttons, a back bar, and a scrolling user list with a loading spinner laid over it.
 * GetDescendants records the level being left in l_Trail and requests the next level
 * asynchronously. GetDirectDescendantsCompleted then rebuilds the rows through AddUserToStack on
 * the main thread, and GoBack pops l_Trail to return. While the spinner is visible, drill-down and
 * back taps are ignored, so only one request runs at a time.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{

	public class StatsHierarchy : MenuContainerPage
	{

		private DataManager DataManager;

		private Stats s_ParentPage;
		private Grid g_Back;
		private Label lbl_BackName;
		private StackLayout sl_Users;
    /// <summary>
    /// Stack of (MultiUserId, back-label text) pairs for the levels above the one shown. A key of 0
    /// stands for the root view drawn by DrawRoot. GetDescendants pushes the level being left
    /// unless it is going back, and GoBack pops one entry.
    /// </summary>
    private List<KeyValuePair<int, string>> l_Trail = new List<KeyValuePair<int, string>>();
		/// <summary>
		/// Id of the level whose descendants are listed; 0 means the root view with the single
		/// signed-in user.
		/// </summary>
		private int i_CurrentMultiUserId = 0;
		private ActivityIndicator ai_Loading;

		public StatsHierarchy(DataManager dataManager, Stats ParentPage) : base(false) {

			this.DataManager = dataManager;

			this.s_ParentPage = ParentPage;

			this.BackgroundColor = this.DataManager.Options.PageBackground;
			this.Padding = 0.0;
			if (this.DataManager.Options.ShowNavBarMenu)
			{
				NavigationPage.SetHasBackButton(this, false);
			}

			// Local Hierarchy Stacked

			Grid g_RootSL = new Grid
			{
				RowSpacing = 0.0,
				ColumnSpacing = 0.0,
				Padding = 0.0,
				BackgroundColor = this.DataManager.Options.PageBackground
			};

			// The image spans column 0 and rows 0 to 2, so it sits behind all three rows. It is
			// added before the other children, so they draw on top of it.
			if (this.DataManager.Options.MenuBackgroundImage != null)
			{
				Image img_Background = new Image
				{
					Source = this.DataManager.Options.MenuBackgroundImage,
					Aspect = Aspect.AspectFill
				};
				g_RootSL.Children.Add(img_Background, 0, 1, 0, 3);
			}

			// Row 0 (auto) holds the nav buttons, row 1 (auto) the back bar, and row 2 (star) the
			// scrolled list, which fills the remaining height.
			g_RootSL.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});
			g_RootSL.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});
			g_RootSL.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});

			if (this.DataManager.MultiUser != null)
			{
				// Added with no position, so it lands in row 0, column 0.
				g_RootSL.Children.Add(new StatsNavButtons(this.DataManager, this.s_ParentPage, StatsPage.Hierarchy));
			}

			g_Back = new Grid
			{
				IsVisible = false,
				BackgroundColor = this.DataManager.Options.StatsHierachyTabBackground,
				ColumnSpacing = 3.0,
				Padding = new Thickness(5.0, 0.0),
				RowSpacing = 0.0
			};
			g_Back.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Auto)
			});
			g_Back.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});

			g_Back.Children.Add(new Image
			{
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.BackArrow.png"),
				Aspect = Aspect.AspectFit,
				HeightRequest = 40.0,
				VerticalOptions = LayoutOptions.Center
			});
			lbl_BackName = new Label
			{
				TextColor = this.DataManager.Options.LightText,
				FontSize = 15.0,
				VerticalOptions = LayoutOptions.Center
			};
			g_Back.Children.Add(lbl_BackName, 1, 0);
			// Tapping dims the bar to half opacity and fades it back over 250 ms as feedback, logs
			// the action, then steps up one level.
			g_Back.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					g_Back.Opacity = 0.5;
					g_Back.FadeTo(1.0, 250u, null);

					this.DataManager.RecordActivity((int)ActivityTypes.SideMenu, "Stats - Hierarchy - Back Up A Level");

					GoBack();
				})
			});
			g_RootSL.Children.Add(g_Back, 0, 1);

			sl_Users = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 1.0,
				Padding = new Thickness(0.0, 1.0)
			};
			ScrollView sv_Users = new ScrollView
			{
				BackgroundColor = this.DataManager.Options.PageBackground,
				Content = sl_Users,
				Padding = 0.0
			};
			g_RootSL.Children.Add(sv_Users, 0, 2);

			ai_Loading = new ActivityIndicator
			{
				IsVisible = true,
				IsRunning = true,
				WidthRequest = 30.0,
				HeightRequest = 30.0,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			// Shares row 2 with the scroll view, so the spinner is centred over the list while a
			// request is pending.
			g_RootSL.Children.Add(ai_Loading, 0, 2);

			Content = g_RootSL;

			// With no multi-user the list stays empty. A user with descendants starts on their
			// direct reports, pushing a (0, ...) trail entry so Back returns to the root view.
			// Otherwise only the user's own row is shown.
			if (this.DataManager.MultiUser == null)
			{
				ai_Loading.IsVisible = false;
				ai_Loading.IsRunning = false;
			}
			else if (this.DataManager.MultiUser.HasDescendants)
			{
				GetDescendants(this.DataManager.MultiUser.MultiUserId, this.DataManager.MultiUser.Firstname + " " + this.DataManager.MultiUser.Surname);
			}
			else
			{
				DrawRoot();
			}

		}

		internal void ScrollNavButtonIntoView(double deviceWidth)
		{

			// Acts only when the first child of the root grid is the nav button strip. With no
			// multi-user, or when the background image was added first, the call does nothing.
			if (((Grid)Content).Children[0] is StatsNavButtons)
			{
				((StatsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
			}

		}

		/// <summary>
		/// Resets to the root view: clears the trail position to 0, hides the back bar and spinner,
		/// and fades in one row for the signed-in user. It reads DataManager.MultiUser, so that
		/// must be non-null.
		/// </summary>
		private void DrawRoot()
		{
			i_CurrentMultiUserId = 0;
			sl_Users.Children.Clear();
			g_Back.IsVisible = false;
			ai_Loading.IsVisible = false;
			ai_Loading.IsRunning = false;
			// The list starts transparent and FadeTo brings it to full opacity over 250 ms, the
			// same fade-in used after each fetch.
			sl_Users.Opacity = 0.0;

			AddUserToStack(this.DataManager.MultiUser.MultiUserId, this.DataManager.MultiUser.Firstname + " " + this.DataManager.MultiUser.Surname, this.DataManager.MultiUser.Position, this.DataManager.MultiUser.HasDescendants, this.DataManager.MultiUser.HasDescendants);

			sl_Users.FadeTo(1.0, 250u, null);

		}

		/// <summary>
		/// Example: from the root, tapping user 12 pushes (0, label) and lists 12's reports.
		/// Tapping user 30 then pushes (12, "name of 12"). Back pops (12, ...) and calls here with
		/// GoingBack true, so nothing is pushed again. A second Back pops (0, ...) and draws the
		/// root.
		/// </summary>
		private void GetDescendants(int MultiUserId, string Name, bool GoingBack = false)
		{
      if (!GoingBack)
      {
        l_Trail.Add(new KeyValuePair<int, string>(i_CurrentMultiUserId, lbl_BackName.Text));
      }

      i_CurrentMultiUserId = MultiUserId;
			sl_Users.Children.Clear();
			g_Back.ClassId = MultiUserId.ToString();
			// The back bar shows the name of the user whose reports are listed, not the level it
			// returns to.
			lbl_BackName.Text = Name.Trim();

			g_Back.IsVisible = true;
			// The visible spinner doubles as the busy flag checked by GoBack and the row tap
			// handler until the callback hides it.
			ai_Loading.IsVisible = true;
			ai_Loading.IsRunning = true;

			// Sends the signed-in user's MultiId together with the level's id; the result is read
			// in GetDirectDescendantsCompleted.
			DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetDirectDescendants", new List<Param>
			{
				new Param("MultiId", this.DataManager.MultiUser.MultiId),
				new Param("MultiUserId", this.i_CurrentMultiUserId)
			}
			, new AsyncCallback(GetDirectDescendantsCompleted));

		}

		/// <summary>
		/// Does nothing while a request is pending. Otherwise it pops the newest trail entry: key 0
		/// redraws the root, and any other id reloads that level.
		/// </summary>
		private void GoBack()
		{
			if (!ai_Loading.IsVisible)
			{

        int i_UserId = l_Trail.Last().Key;
        string s_Name = l_Trail.Last().Value;
        l_Trail.RemoveAt(l_Trail.Count - 1);

				if (i_UserId == 0)
				{
					DrawRoot();
				}
				else
				{
					GetDescendants(i_UserId, s_Name, true);
				}
			}
		}

		/// <summary>
		/// Invoked when the procedure call completes, so all list and spinner changes are posted to
		/// the main thread.
		/// </summary>
		private void GetDirectDescendantsCompleted(IAsyncResult result)
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{

					// Hides the spinner first, so navigation is unlocked even when the result is
					// null and the method returns early.
					if (ai_Loading != null)
					{
						ai_Loading.IsVisible = false;
						ai_Loading.IsRunning = false;
					}

					List<Base_MultiUsersHierarchyInfoLiteExtended> l_DirectDescendants = DataManager.DataAccess.GetList<Base_MultiUsersHierarchyInfoLiteExtended>(result, true, null);

					if (l_DirectDescendants == null || sl_Users == null)
					{
						return;
					}

					bool b_ShowDescStatsColumn = l_DirectDescendants.Count(c => c.HasChildren == 1) > 0;

					sl_Users.Opacity = 0.0;
					// Rows are added in surname order and null entries are skipped. The list is
					// hidden, filled, then faded in over 250 ms.
					foreach (Base_MultiUsersHierarchyInfoLiteExtended loop in l_DirectDescendants.OrderBy(o => o.Surname))
					{

						if (loop != null)
						{
							AddUserToStack(loop.MultiUserId, loop.Firstname + " " + loop.Surname, loop.Position, loop.HasChildren == 1, b_ShowDescStatsColumn);
						}
					}

					sl_Users.FadeTo(1.0, 250u, null);

				});
			}
			catch (Exception ex)
			{
				this.DataManager.GenericFaultHandling(ex);
			}

		}

		/// <summary>
		/// Builds one user row: name and position in a star column, then four 30-unit icon columns
		/// spanning both text rows. The background alternates on the list's current child count:
		/// count 0 gives the first colour and count 1 the second. When a divider line is added
		/// after each row, the count runs 0, 2, 4, so every row gets the first colour.
		/// </summary>
		private void AddUserToStack(int MultiUserId, string Name, string Position, bool HasDescendants, bool IncludeDescStatsColumn)
		{

			Grid g_Row = new Grid
			{
				Padding = 7.0,
				RowSpacing = 0.0,
				ColumnSpacing = 10.0,
				BackgroundColor = (sl_Users.Children.Count % 2 == 0 ? this.DataManager.Options.AlternatingRowBackground1 : this.DataManager.Options.AlternatingRowBackground2)
			};
			g_Row.RowDefinitions.Add(new RowDefinition());
			g_Row.RowDefinitions.Add(new RowDefinition());

			double SquareSize = 30.0;

			g_Row.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			g_Row.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(SquareSize, GridUnitType.Absolute)
			});
			g_Row.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(SquareSize, GridUnitType.Absolute)
			});

			g_Row.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(SquareSize, GridUnitType.Absolute)
			});

			g_Row.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(SquareSize, GridUnitType.Absolute)
			});

			// Hidden box spanning every row and column, placed first so it sits behind the row's
			// content.
			BoxView Highlight = new BoxView
			{
				IsVisible = false,
				BackgroundColor = this.DataManager.Options.HighlightBackground
			};
			Grid.SetRowSpan(Highlight, 2);
			Grid.SetColumnSpan(Highlight, g_Row.ColumnDefinitions.Count);
			g_Row.Children.Add(Highlight);

			Label lbl_Name = new Label
			{
				Text = Name.Trim(),
				TextColor = this.DataManager.Options.DarkText,
				FontSize = 14.0,
				VerticalOptions = LayoutOptions.Center
			};

			// Position goes in row 1, column 0. A blank position is shown as a single space so the
			// row keeps its height.
			g_Row.Children.Add(new Label
			{
				Text = ((!string.IsNullOrWhiteSpace(Position)) ? Position : " "),
				TextColor = this.DataManager.Options.DarkText,
				FontSize = 11.0,
				FontAttributes = FontAttributes.Italic,
				VerticalOptions = LayoutOptions.Center
			}, 0, 1, 1, 2);
			// With no position, a blank label fills cell (0,0) and the name spans both rows, so it
			// is centred vertically.
			if (string.IsNullOrWhiteSpace(Position))
			{
				g_Row.Children.Add(new Label
				{
					Text = " ",
					FontSize = 14.0,
					VerticalOptions = LayoutOptions.Center
				});
				Grid.SetRowSpan(lbl_Name, 2);
			}
			g_Row.Children.Add(lbl_Name);

			if (HasDescendants)
			{
				// A transparent box over column 0, both rows, added after the labels so it
				// receives the tap. Only rows with descendants get one, so only they can be
				// drilled into.
				BoxView bv_HitArea = new BoxView
				{
					ClassId = MultiUserId.ToString() + "-" + Name,
					BackgroundColor = DataManager.Options.Transparent
				};
				bv_HitArea.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command((x) =>     
					{
						if (!ai_Loading.IsVisible)
						{

							// ClassId holds "id-name". The id is the text before the first hyphen
							// and the name is everything after it. Example: "12-Ann Lee-Smith"
							// gives id 12 and name "Ann Lee-Smith".
							int i_Id = Int32.Parse(bv_HitArea.ClassId.Substring(0, bv_HitArea.ClassId.IndexOf("-")));
							string s_Name = bv_HitArea.ClassId.Substring(bv_HitArea.ClassId.IndexOf("-") + 1);

							this.DataManager.RecordActivity((int)ActivityTypes.SideMenu, "Stats - Hierarchy - Selected MultiUserId:" + i_Id);

							GetDescendants(i_Id, s_Name);

						}

					})
				});
				g_Row.Children.Add(bv_HitArea, 0, 1, 0, 2);
			}

			// Each icon keeps the row's id in its ClassId and parses it back on tap. It loads the
			// target page on the parent Stats page, logs the action, then switches to that page.
			Image img_IndStats = new Image
			{
				ClassId = MultiUserId.ToString(),
				WidthRequest = SquareSize,
				HeightRequest = SquareSize,
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.StatsIconIndividual.png"),
				Aspect = Aspect.AspectFit
			};
			img_IndStats.GestureRecognizers.Add(new TapGestureRecognizer()
			{

				Command = new Command((x) =>
				{
					img_IndStats.Opacity = 0.5;
					img_IndStats.FadeTo(1.0, 250u, null);

					int i_MultiUserId = int.Parse(img_IndStats.ClassId);

					this.s_ParentPage.p_IndStats.LoadStats(0, i_MultiUserId, Name, Position);

					this.DataManager.RecordActivity((int)ActivityTypes.SideMenu, "Stats - Hierarchy - Individual Stats Button for MultiUserId:" + i_MultiUserId);

					this.s_ParentPage.SwitchPage(StatsPage.IndividualStats);

				})
			});
			g_Row.Children.Add(img_IndStats, 1, 2, 0, 2);

			Image img_TrainRec = new Image
			{
				ClassId = MultiUserId.ToString(),
				WidthRequest = SquareSize,
				HeightRequest = SquareSize,
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.StatsIconTrainRec.png"),
				Aspect = Aspect.AspectFit
			};
			img_TrainRec.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command((x) =>
				{
					img_TrainRec.Opacity = 0.5;
					img_TrainRec.FadeTo(1.0, 250u, null);

					int i_MultiUserId = int.Parse(img_TrainRec.ClassId);

					this.s_ParentPage.p_TrainRec.LoadTrainingRecord(i_MultiUserId, Name, Position);

					this.DataManager.RecordActivity((int)ActivityTypes.SideMenu, "Stats - Hierarchy - Training Record Button for MultiUserId:" + i_MultiUserId);

					this.s_ParentPage.SwitchPage(StatsPage.TrainingRecord);

				})
			});
			g_Row.Children.Add(img_TrainRec, 2, 3, 0, 2);

			Image img_DescStats = new Image
			{
				ClassId = MultiUserId.ToString(),
				WidthRequest = SquareSize,
				HeightRequest = SquareSize,
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.StatsIconDescStats.png"),
				Aspect = Aspect.AspectFit
			};
			// The descendant-stats icon responds only for users with descendants. For anyone else
			// it is drawn at 0.2 opacity and has no tap handler.
			if (HasDescendants)
			{
				img_DescStats.GestureRecognizers.Add(new TapGestureRecognizer()
				{
					Command = new Command((x) =>
					{
						img_DescStats.Opacity = 0.5;
						img_DescStats.FadeTo(1.0, 250u, null);

						int i_MultiUserId = int.Parse(img_DescStats.ClassId);

						this.s_ParentPage.p_DescStats.LoadDescStats(i_MultiUserId, Name, Position, true);

						this.DataManager.RecordActivity((int)ActivityTypes.SideMenu, "Stats - Hierarchy - Descendant Stats Button for MultiUserId:" + i_MultiUserId);

						this.s_ParentPage.SwitchPage(StatsPage.DescStats);

					})
				});
			}
			else
			{
				img_DescStats.Opacity = 0.2;
			}
			g_Row.Children.Add(img_DescStats, 3, 4, 0, 2);

			Image img_Certs = new Image
			{
				ClassId = MultiUserId.ToString(),
				WidthRequest = SquareSize,
				HeightRequest = SquareSize,
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.StatsIconCerts.png"),
				Aspect = Aspect.AspectFit
			};
			img_Certs.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command((x) =>
				{
					img_Certs.Opacity = 0.5;
					img_Certs.FadeTo(1.0, 250u, null);

					int i_MultiUserId = int.Parse(img_Certs.ClassId);
					this.s_ParentPage.p_Certs.LoadCerts(0, i_MultiUserId, Name, Position);

					this.DataManager.RecordActivity((int)ActivityTypes.SideMenu, "Stats - Hierarchy - Certificates Button for MultiUserId:" + i_MultiUserId);

					this.s_ParentPage.SwitchPage(StatsPage.Certificates);

				})
			});
			g_Row.Children.Add(img_Certs, 4, 5, 0, 2);

			sl_Users.Children.Add(g_Row);

      // A one-unit dark divider is added after each row only for one specific branding name.
      if (DataManager.Options.BrandingName == "Brightwater")
      {
        BoxView bv_Line = new BoxView
        {
          BackgroundColor = DataManager.Options.DarkGrey,
          HeightRequest = 1.0,
          VerticalOptions = LayoutOptions.End
        };

        sl_Users.Children.Add(bv_Line);
      }

		}

	}

}

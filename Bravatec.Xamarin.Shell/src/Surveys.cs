/*
 * Shows a page listing the current multi-user's surveys, with a search box, three status filter
 * tabs and a tappable list. The constructor builds the layout and starts two chained
 * stored-procedure calls: survey descriptions first, then survey statuses. The second call's
 * callback, GetSurveysCompleted, keeps only surveys that have a matching description and are not
 * in a fixed exclusion set. DrawSurveys rebuilds the rows from l_CurrentSurveys using the search
 * text and activeFilter, and runs after every search edit, filter tap and load completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public class Surveys :MenuContainerPage
	{
		/// <summary>
		/// A list row: a SurveyList copy with read-only display text plus colours that DrawSurveys
		/// sets per row; DescriptionText is always empty and Spacing always zero.
		/// </summary>
		public class SurveyListItem : Bravatec.Xamarin.Forms.SurveyList
		{
			public string TitleText
			{
				get { return this.Title; }
			}
			public string DescriptionText
			{
				get { return ""; }
			}
			public string SurveyStatus
			{
				get { return this.Status; }
			}
			public Color TextColour { get; set; }
			public Color BackgroundColour { get; set; }
			public GridLength Spacing
			{
				get { return new GridLength(0); }
			}
			public Color DividerColour { get; set; }
		}
		Entry e_Search;
		ListView lv_List;
		private DataManager DataManager;
		private ActivityIndicator ai_Loading;
		private Label lbl_NoSurveys;
		private Grid g_FilterGrid;
		private BoxView notStartedButton;
		private BoxView partCompleteButton;
		private BoxView completeButton;
		/// <summary>
		/// Holds the filter tab's ClassId ("not started", "part complete", "complete"), or null or
		/// "reset" when no status filter applies.
		/// </summary>
		private string activeFilter;
		/// <summary>
		/// Surveys left after the exclusion and description filters in GetSurveysCompleted;
		/// DrawSurveys reads it but never changes it.
		/// </summary>
		internal List<SurveyList> l_CurrentSurveys;
		internal List<SurveyList> l_SurveysToDraw;
		internal List<SurveyDescriptions> l_SurveyDescriptons;
		private List<string> nonActiveFilters;
		private List<SurveyList> l_SurvyesFilterd;

		/// <summary>
		/// Holds the colour of the row drawn last, so the property below can flip between the two
		/// configured backgrounds.
		/// </summary>
		private Color c_AlternatingRowColour;
		/// <summary>
		/// Each read toggles and returns the new colour. DrawSurveys first sets the field to
		/// background 2, so rows come out 1, 2, 1, 2…
		/// </summary>
		private Color AlternatingRowColour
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
		public Surveys(DataManager dataManager) : base(false)
		{
			l_CurrentSurveys = new List<SurveyList>();
			l_SurveyDescriptons = new List<SurveyDescriptions>();
			nonActiveFilters = new List<string>();
			this.DataManager = dataManager;

			// Uses a configured title under the "Surveys" key when one exists, otherwise the
			// literal "Surveys".
			this.Title = (DataManager.Options.PageTitles!=null && DataManager.Options.PageTitles.Keys.Contains("Surveys")) ? DataManager.Options.PageTitles["Surveys"] : "Surveys";
			BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            if (this.DataManager.Options.BackgroundImage != null)
			{
				this.BackgroundImage = this.DataManager.Options.BackgroundImage;
			}

			Grid g_Root = new Grid
			{
				RowSpacing = 0,
				Padding = new Thickness(0)
			};
			// Rows are the search frame (auto height), the 45-unit filter tab strip, and the list
			// area taking the remaining space.
			g_Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			g_Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            g_Root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            e_Search = new Entry
			{
				IsEnabled = false,
				Placeholder = "Search",
				VerticalOptions = LayoutOptions.Center,
				Keyboard = Keyboard.Create(KeyboardFlags.None),
				BackgroundColor = DataManager.Options.SearchBar,
				TextColor = DataManager.Options.DarkText,
				PlaceholderColor = DataManager.Options.PlaceholderTextColour
			};
            // Each keystroke logs an activity with the full current text and redraws the list.
            e_Search.TextChanged += delegate (object sender, TextChangedEventArgs e)
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Events - Search Text Changed - " + e_Search.Text);
                DrawSurveys();
            };

            Frame f_SearchFrame = new Frame
			{
				BackgroundColor = DataManager.Options.SearchBackground,
				Padding = 10,
				Content = e_Search,
				HasShadow = false
			};
			g_Root.Children.Add(f_SearchFrame, 0, 0);

			g_FilterGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			g_FilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_FilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			g_FilterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			g_FilterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


			// Each ClassId equals the string its tap passes to OnFilterButtonClick.
			// OnFilterButtonClick matches ClassId against activeFilter to colour the tabs, so the
			// two must stay in step.
			notStartedButton = new BoxView
			{
				Margin = new Thickness(5, 0, 5, 10),
				BackgroundColor = DataManager.Options.SelectedTabBackground,
				ClassId = "not started",
			};

			Label notStartedLabel = new Label
			{
				Text = "Not Started",
				ClassId = "not started",
				Margin = new Thickness(5, 0, 5, 10),
				TextColor = DataManager.Options.SelectedTabText,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = DataManager.Options.SmallTextSize
			};

			TapGestureRecognizer notStartedTapped = new TapGestureRecognizer
			{
				Command = new Command(() => OnFilterButtonClick("not started")) 
			};
			// The same recognizer goes on the box and its label, so a tap on either one toggles
			// the filter.
			notStartedButton.GestureRecognizers.Add(notStartedTapped);
			notStartedLabel.GestureRecognizers.Add(notStartedTapped);

			partCompleteButton = new BoxView
			{
				Margin = new Thickness(5, 0, 5, 10),
				BackgroundColor = DataManager.Options.SelectedTabBackground,
				ClassId = "part complete",
			};

			Label partCompleteLabel = new Label
			{
				Text = "Part Complete",
				ClassId = "part complete",
				Margin = new Thickness(5, 0, 5, 10),
				TextColor = DataManager.Options.SelectedTabText,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = DataManager.Options.SmallTextSize
			};


			TapGestureRecognizer partCompTapped = new TapGestureRecognizer
			{
				Command = new Command(() => OnFilterButtonClick("part complete"))
			};
			partCompleteButton.GestureRecognizers.Add(partCompTapped);
			partCompleteLabel.GestureRecognizers.Add(partCompTapped);

			completeButton = new BoxView
			{
				Margin = new Thickness(5, 0, 5, 10),
				BackgroundColor = DataManager.Options.SelectedTabBackground,
				ClassId = "complete"
			};


			Label completeLabel = new Label
			{
				Text = "Complete",
				ClassId = "complete",
				Margin = new Thickness(5, 0, 5, 10),
				TextColor = DataManager.Options.SelectedTabText,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				FontSize = DataManager.Options.SmallTextSize
			};


			TapGestureRecognizer completeTapped = new TapGestureRecognizer
			{
                Command = new Command(() => OnFilterButtonClick("complete"))
			};
			completeButton.GestureRecognizers.Add(completeTapped);
			completeLabel.GestureRecognizers.Add(completeTapped);

			// Each box and its label share one cell; the transparent label is drawn on top of the
			// box.
			g_FilterGrid.Children.Add(notStartedButton, 0, 0);
			g_FilterGrid.Children.Add(notStartedLabel, 0, 0);

			g_FilterGrid.Children.Add(partCompleteButton, 1, 0);
			g_FilterGrid.Children.Add(partCompleteLabel, 1, 0);

			g_FilterGrid.Children.Add(completeButton, 2, 0);
			g_FilterGrid.Children.Add(completeLabel, 2, 0);


			g_Root.Children.Add(g_FilterGrid, 0, 1);

			lv_List = new ListView
			{
				BackgroundColor = Color.White,
				SeparatorVisibility = SeparatorVisibility.None,
				ItemTemplate = new DataTemplate(typeof(SurveysListViewDataTemplate)),
				HasUnevenRows = true
			};
			// For this branding name the list background is made transparent, so the page
			// background or image shows through.
			if (DataManager.Options.BrandingName == "Loungers")
			{
				lv_List.BackgroundColor = Color.Transparent;
			}
			lv_List.ItemTapped += Lv_List_ItemTapped;

			ai_Loading = new ActivityIndicator
			{
				IsVisible = false,
				IsRunning = false,
				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			lbl_NoSurveys = new Label
			{
				Text = "No Surveys",
				IsVisible = false,
				FontSize = 16,
				TextColor = DataManager.Options.DarkText,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			
			// List, empty-state label and loading spinner share the last row and overlay each
			// other; visibility decides which one is seen.
			g_Root.Children.Add(lv_List, 0, 2);
			g_Root.Children.Add(lbl_NoSurveys, 0, 2);
			g_Root.Children.Add(ai_Loading, 0, 2);


			// The status request is made only inside the descriptions callback. That way
			// l_SurveyDescriptons is filled before GetSurveysCompleted filters against it.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Surveys", new List<Param>()
			{
				new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
			}, delegate (IAsyncResult ar)
            {
                this.l_SurveyDescriptons = dataManager.DataAccess.GetList<SurveyDescriptions>(ar, true);
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyStatus", new List<Param>()
                {
                    new Param("SurveyId ", null),
                    new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId),
                }, GetSurveysCompleted);
            });
			// The spinner is shown before the "reset" draw below. DrawSurveys' default branch
			// therefore keeps "No Surveys" hidden while data is loading.
			ai_Loading.IsRunning = true;
			ai_Loading.IsVisible = true;
			Content = g_Root;
			// activeFilter starts null, so "reset" becomes active. No tab has that ClassId, so all
			// three are drawn with the unselected colours.
			OnFilterButtonClick("reset");
		}

		void GetSurveysCompleted(IAsyncResult result)
		{
			try
			{
				// The result callback is not assumed to run on the UI thread, so the list work and
				// control updates are marshalled to the main thread. The list is read before, so
				// the catch below gets a failed call.
				List<SurveyList> l_Surveys = DataManager.DataAccess.GetList<SurveyList>(result, true);
				Device.BeginInvokeOnMainThread(() =>
				{
                    l_CurrentSurveys = l_Surveys;
                    // Surveys with these ids are dropped from the list before any other filtering.
                    List<int> l_Eradicate = new List<int>
                    {
                        951,
                        3263,
                        3416,
                        3417
                    };
                    l_CurrentSurveys = l_CurrentSurveys.Where(w => !l_Eradicate.Contains(w.SurveyId)).ToList();
                    #region Filter Out Surveys that don't belong to pub/stockist
                    // Keeps only surveys whose SurveyId appears among the ids returned by the
                    // descriptions call.
                    List<int> l_SurveyIds = l_SurveyDescriptons.Select(s => s.Id).ToList();
					l_CurrentSurveys = l_CurrentSurveys.Where(w => l_SurveyIds.Contains(w.SurveyId)).ToList();
                    #endregion
					// Drawing happens while the spinner is still visible, so the default branch
					// never shows "No Surveys" here. The check after the spinner is hidden covers
					// an empty result instead.
					DrawSurveys();
					ai_Loading.IsRunning = false;
					ai_Loading.IsVisible = false;
					if (l_CurrentSurveys.Count == 0)
					{
						lbl_NoSurveys.IsVisible = true;
					}
				});
			}
			catch (Exception ex)
			{
				DataManager.GenericFaultHandling(ex);
			}
		}

		void OnFilterButtonClick(string filter)
		{
			// Tapping the active tab again clears the filter, e.g. "complete" then "complete"
			// leaves activeFilter null and shows every status.
			if (filter == activeFilter)
			{
				activeFilter = null;
			}
			else
			{
				activeFilter = filter;
			}

			DrawSurveys();

			// Boxes and labels are coloured alike; labels also get a text colour. The colours come
			// only from ClassId matching activeFilter.
			foreach (var v in g_FilterGrid.Children)
			{
				if (v != null)
				{
					if (v.ClassId == activeFilter)
					{
						if (v is Label)
						{
							(v as Label).TextColor = DataManager.Options.SelectedTabText;
						}
						v.BackgroundColor = DataManager.Options.SelectedTabBackground;
					}
					else
					{
						if (v is Label)
						{
							(v as Label).TextColor = DataManager.Options.TabText;
						}
						v.BackgroundColor = DataManager.Options.TabBackground;
					}
				}
			}
		}

		void DrawSurveys()
		{
			// Enables the search box on the first draw, which the constructor's "reset" call
			// triggers.
			e_Search.IsEnabled = true;
			lbl_NoSurveys.IsVisible = false;
			// A null Entry text is treated as empty, which matches every title.
			string s_Search = "";
			if (e_Search.Text != null)
			{
				s_Search = e_Search.Text;
			}
			// Resets the alternating colour, so each redraw starts with background 1 on the first
			// row.
			c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
			l_SurveysToDraw = new List<SurveyList>();

			// Case-insensitive title substring match, ordered by title; the branches below narrow
			// this list further.
			var surveys = l_CurrentSurveys.Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).OrderBy(o => o.Title).ToList();

			// A null filter and "reset" both fall to the default branch.
			switch (activeFilter ?? "")
			{
				case "not started":
					surveys = surveys.Where(w => w.Status == "Not Started").OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();

					if (surveys.Count() == 0)
					{
						this.lbl_NoSurveys.IsVisible = true;
					}
					break;
				case "part complete":
					surveys = surveys.Where(w => w.Status == "Part Complete").OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();
					if (surveys.Count() == 0)
					{
						this.lbl_NoSurveys.IsVisible = true;
					}
					break;
				case "complete":
					// The "complete" tab also includes surveys whose status is "Submitted".
					surveys = surveys.Where(w => w.Status == "Complete" || w.Status == "Submitted").OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();
					if (surveys.Count() == 0)
					{
						this.lbl_NoSurveys.IsVisible = true;
					}
					break;
				default:
					surveys = l_CurrentSurveys.OrderBy(o => o.Title).ToList().Where(w => w.Title.ToLower().Contains(s_Search.ToLower())).ToList();

					// The empty label is suppressed while the spinner shows, so an unloaded list
					// does not read as "No Surveys".
					if (surveys.Count() == 0 && !ai_Loading.IsVisible)
					{
						this.lbl_NoSurveys.IsVisible = true;
					}
					break;

			}

			foreach (SurveyList l in surveys)
			{


				// Copies each survey into a row item; reading AlternatingRowColour here advances
				// the alternation by one row.
				SurveyListItem result = new SurveyListItem
				{
					TextColour = DataManager.Options.DarkText,
					BackgroundColour = AlternatingRowColour,
					SurveyId = l.SurveyId,
					Title = l.Title,
					LiveStartDate = l.LiveStartDate,
					LiveEndDate = l.LiveEndDate,
					CreateDate = l.CreateDate,
					SurveyAssignId = l.SurveyAssignId,
					Status = l.Status,
					Active = l.Active,
					Percentage_Complete = l.Percentage_Complete
				};
				// Only this branding sets a divider colour; other brandings leave DividerColour at
				// its default.
				if (DataManager.Options.BrandingName == "Loungers")
				{
					result.DividerColour = DataManager.Options.DarkGrey;
				}

				l_SurveysToDraw.Add(result);
			}

			// Assigns a new list each time, so the ListView replaces all its rows rather than
			// updating them in place.
			lv_List.ItemsSource = l_SurveysToDraw;
		}
		void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			var item = e.Item as SurveyList;

			// Clears the selection highlight after a tap.
			lv_List.SelectedItem = null;

			// Finished surveys ("Complete" or "Submitted") open the summary page only when a
			// multi-level configuration entry with key id 674 has value "1". Otherwise an alert
			// naming the status is shown.
			if (item.Status == "Complete" || item.Status == "Submitted")
			{
				if (this.DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 674 && c.Value == "1") == 0)
				{
					DisplayAlert("Notice", "This survey has already been " + item.Status, "Close");
					return;
				}
				else
				{
					Navigation.PushAsync(new SurveySummary(this.DataManager, item));
				}
			}
			else
			{
				// Any other status opens the info page, which is handed this page as well as the
				// survey.
				Navigation.PushAsync(new SurveyInfo(this.DataManager, this, item));
			}
		}

		/// <summary>
		/// Each member has an explicit integer value, so adding or reordering members does not
		/// change the existing numbers.
		/// </summary>
		internal enum Question_Type
		{
			YesNo = 0,
			TrueFalse = 1,
			MCQ_Single = 2,
			MCQ_Multi = 3,
			FreeType = 4,
			DropList = 5,
			Rating = 6,
			Scale = 7
		}
	}
}

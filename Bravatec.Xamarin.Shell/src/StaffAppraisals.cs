/*
 * Shows one employee's appraisal assignments as a scrolling list of tappable rows, each opening
 * that appraisal on its own page. The constructor builds the layout and filters the parent page's
 * assignments down to this employee. It then asks the data layer for a configuration record, and
 * that record's presence grants admin access. Once that answer arrives, the callback draws the
 * list. DrawAppraisals rebuilds every row on the main thread, and OnAppearing repeats the draw
 * only while the data manager's refresh flag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class StaffAppraisals : MenuContainerPage
	{
		DataManager DataManager;

		internal List<AppraisalAssignView> l_Assigns;
		/// <summary>
		/// This employee's assignments, taken as a filtered copy of the parent page's list when the
		/// page is built. Both the initial draw and every later redraw read it.
		/// </summary>
		internal List<AppraisalAssignView> l_StaffAssigns;
		internal List<AppraisalAssignView> l_StaffNames;
		AppraisalsPage s_ParentPage;
		StackLayout sl_Appraisals;
		AppraisalAssignView clickedMuid;
		/// <summary>
		/// Backing value for AlternatingRowColour. Its current value decides which colour the next
		/// row gets.
		/// </summary>
		Color c_AlternatingRowColour;
		ActivityIndicator ai_Loading;
		int i_muId;
		/// <summary>
		/// Each read flips the stored colour between the two option backgrounds and returns the new
		/// value. Reading it therefore moves on to the next row's colour. If both options hold the
		/// same colour, every row gets that colour.
		/// </summary>
		Color AlternatingRowColour
		{
			get
			{
				if (this.c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
				{
					this.c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
				}
				else
				{
					this.c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
				}

				return c_AlternatingRowColour;
			}

		}

		/// <summary>
		/// Skips both the base call and the redraw unless the refresh flag is set. Returning from a
		/// child page only rebuilds the rows when some other code has raised that flag.
		/// </summary>
		protected override void OnAppearing()
		{
			if (DataManager.b_RefreshAppraisalAssignList)
			{
				base.OnAppearing();
				DrawAppraisals(l_StaffAssigns);
			}
			
		}

		/// <summary>
		/// The caller's aav_Assign supplies the page title and the employee id used to filter the
		/// parent's list.
		/// </summary>
		public StaffAppraisals(DataManager dataManager, AppraisalAssignView aav_Assign, AppraisalsPage ParentPage): base(false)
		{
			s_ParentPage = ParentPage;
			DataManager = dataManager;
			i_muId = dataManager.MultiUser.MultiUserId;

			c_AlternatingRowColour = dataManager.Options.AlternatingRowBackground2;

			BackgroundColor = dataManager.Options.PageBackground;
			Padding = 0;

			Title = aav_Assign.Employee;
			
			#region Background Image

			if (dataManager.Options.BackgroundImage != null)
			{
				BackgroundImage = dataManager.Options.BackgroundImage;
			}

			#endregion

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

			Grid g_Base = new Grid()
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				Padding = 0,
				BackgroundColor = dataManager.Options.PageBackground
			};

			// The star row holds the list and takes the remaining height. The auto row below it
			// sizes to the loading indicator.
			g_Base.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			g_Base.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			Grid g_Page = new Grid()
			{
				RowSpacing = 0
			};

			g_Page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), });
			g_Page.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			sl_Appraisals = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 3
			};

			ScrollView sv_Appraisals = new ScrollView() { Content = sl_Appraisals, Padding = new Thickness(0, 1) };

			g_Page.Children.Add(sv_Appraisals, 0, 2);

			ai_Loading = new ActivityIndicator()
			{
				IsVisible = true,
				IsRunning = true,

				WidthRequest = 30,
				HeightRequest = 30,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			g_Base.Children.Add(ai_Loading, 0, 1);
			g_Base.Children.Add(g_Page, 0, 0);

			Content = g_Base;

			// Keeps only assignments whose employee id matches the chosen assignment's employee
			// id. With no matches, the list is empty and only the indicator gets hidden.
			l_StaffAssigns = ParentPage.l_Assigns.Where(w => w.EmployeeMultiUserId == aav_Assign.EmployeeMultiUserId).ToList();

            // This request is asynchronous, so the constructor returns before any rows exist. The
            // first draw happens inside this callback.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Param>()
            {
                new Param("Parent_Id", DataManager.MultiUser.MultiUserId),
                new Param("Table_Id", 2),
                new Param("Key_Id", 213)
            }, ar =>
            { 
                // If reading the result throws, the list is still drawn without admin rights, and
                // the loading indicator is hidden.
                try
                {
                    var t_genConfig = DataManager.DataAccess.GetList<Generic_Configuration>(ar, true, null);

                    // Admin access is granted only when exactly one record comes back. Zero or
                    // several records leave the flag false.
                    if (t_genConfig.Count == 1)
                    {
                        b_GenericConfigAdminUser = true;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        DrawAppraisals(l_StaffAssigns);
                    });
                }
                catch
                {
                    DrawAppraisals(l_StaffAssigns);
                }
            });
        }

		/// <summary>
		/// Set by the configuration callback and read on each tap. It decides whether someone other
		/// than the employee may open the Form360 page.
		/// </summary>
		bool b_GenericConfigAdminUser = false;
        
		/// <summary>
		/// The whole body is posted to the main thread, so it is safe to call from the data
		/// callback. Callers need not marshal the call themselves.
		/// </summary>
		void DrawAppraisals(List<AppraisalAssignView> AppraisalsList)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Clearing first makes each call a full rebuild, so repeated draws never duplicate
				// rows.
				sl_Appraisals.Children.Clear();

				if (AppraisalsList?.Count > 0)
				{
					// Resetting to the second colour makes the first row read the first colour.
					// Rows then go first, second, first, and so on, on every redraw.
					c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
					// The list is hidden while rows are added, then faded in at the end.
					sl_Appraisals.Opacity = 0;

					// Newest assignments come first. Rows with a null AssignDate are ordered as
					// lower than any date, so they come last.
					foreach (AppraisalAssignView aav in AppraisalsList.OrderByDescending(o => o.AssignDate))
					{
						Grid g_App = new Grid()
						{
							BackgroundColor = AlternatingRowColour,
							HeightRequest = 50,
							Padding = 0,
							ColumnSpacing = 3
						};

						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Auto) });
						g_App.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

						// A coloured marker strip is shown when the status mentions Manager or is
						// Awaiting Both.
						if (aav.AppraisalStatus.Contains("Manager")
							|| aav.AppraisalStatus == "Awaiting Both")
						{
                            g_App.Children.Add(new BoxView()
                            {
                                WidthRequest = 18,
                                HeightRequest = 50,
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Center,
                                BackgroundColor = DataManager.Options.Primary
                            });
						}

						Label view360 = new Label()
						{
							TextColor = DataManager.Options.DarkText,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 11
						};

						// Completed appraisals also show their completion date, for example "Title
						// - Status (05/03/2021)".
						if (aav.CompleteDate.HasValue)
						{
							view360.Text = aav.Title + " - " + aav.AppraisalStatus + " (" + aav.CompleteDate.Value.ToString("dd/MM/yyyy")+")";
						}
						else
						{
							view360.Text = aav.Title + " - " + aav.AppraisalStatus;
						}
						g_App.Children.Add(view360, 1, 3, 0, 1);

						Label assigned = new Label()
						{
							Text = "Assigned: " + (aav.AssignDate != null ? aav.AssignDate.Value.ToString("dd/MM/yyyy") : ""),
							TextColor = DataManager.Options.DarkText,
							VerticalOptions = LayoutOptions.Center,
							FontSize = 13.5
						};
						g_App.Children.Add(assigned, 3, 0);

						// The bottom divider line appears only for one specific branding name. It
						// spans all four columns.
						if (DataManager.Options.BrandingName == "Loungers")
						{
                            var bv_Seperation = new BoxView
                            {
                                BackgroundColor = DataManager.Options.DarkGrey,
                                HeightRequest = 1,
                                VerticalOptions = LayoutOptions.End,
                                HorizontalOptions = LayoutOptions.FillAndExpand
                            };

                            Grid.SetColumnSpan(bv_Seperation, 4);
							g_App.Children.Add(bv_Seperation);
						}
						

						sl_Appraisals.Children.Add(g_App);

						// Each command captures its own aav and g_App, so a tap acts on the row
						// that was tapped.
						var tapGest2 = new TapGestureRecognizer()
						{
							Command = new Command((x) =>
							{
								// The row dims to half opacity, then fades back over 250 ms as tap
								// feedback.
								g_App.Opacity = 0.5;
                                g_App.FadeTo(1, 250, null);

                                // Tapping this appraisal id shows an alert and opens no page.
                                if (aav.AppraisalId == 389)
                                {
                                    DisplayAlert("Oops!", "You cannot access the Care Certificate on a mobile device", "OK");
                                    return;
                                }

                                // A Form360 page opens only when no manager is set and the viewer
                                // is either the employee or an admin. Every other case falls
                                // through to the manager view below.
                                if (aav.ManagerMultiUserId == 0)
                                {
                                    if (aav.EmployeeMultiUserId == DataManager.MultiUser.MultiUserId || b_GenericConfigAdminUser)
                                    {
                                        Navigation.PushAsync(new Form360(DataManager, aav));
                                        return;
                                    }
                                }

                                // Opens the content page for the signed-in user's id, in the
                                // Manager role.
                                Navigation.PushAsync(new AppraisalsContent(DataManager, i_muId, "Manager", aav));
                            })
						};

						g_App.GestureRecognizers.Add(tapGest2);
					}

                    sl_Appraisals.FadeTo(1, 250, null);
				}

				// Runs even when the list is empty, so the indicator never keeps spinning after a
				// draw.
				ai_Loading.IsVisible = false;
				ai_Loading.IsRunning = false;
			});
		}

		/// <summary>
		/// On Windows, the back button replaces the whole main page with a navigation page around
		/// the shared menu. Returning true consumes the press. On other platforms, false keeps the
		/// default back navigation.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
            if (Device.OS == TargetPlatform.Windows)
            {
                Application.Current.MainPage = new NavigationPage(Forms.Menu.Menu.Instance);
                return true;
            }

            return false;
		}
	}


}

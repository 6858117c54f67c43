/*
 * Shows a "Survey complete!" screen with a single button that returns to the menu. Each time the
 * page appears, it fetches a configuration entry for the survey. If any returned value is "1", it
 * also inserts a survey assignment for the current user. The shared b_ReAssign flag is set only
 * after these asynchronous calls succeed, and it decides whether the hardware back button does
 * anything.
 */
using System;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.Linq;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Shell
{
	public class SurveyComplete : MenuContainerPage
	{
		DataManager DataManager;
		int i_SurveyId;
		/// <summary>
		/// Reset to false on every appearance and set to true only by the callbacks in OnAppearing.
		/// </summary>
		bool b_ReAssign;

		public SurveyComplete(DataManager dataManager, int SurveyId) 
			: base(false)
		{
			DataManager = dataManager;

			i_SurveyId = SurveyId;

			//show or hide the top 'tool' bar as configured
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			//Disable back button for this page
			NavigationPage.SetHasBackButton(this, false);

			if (DataManager.Options.BackgroundImage != null)
				this.BackgroundImage = DataManager.Options.BackgroundImage;

			Grid Container = new Grid()
			{
				Padding = 10,
				BackgroundColor = Color.White
			};

			// The star row gives the label all spare height, so the auto-sized button sits at the
			// bottom.
			Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
			Container.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

			Label CompleteLabel = new Label()
			{
				Text = "Survey complete!",
				TextColor = DataManager.Options.DarkText,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
			};

			Button btnBack = new Button()
			{
				Text = "Back to Menu",
				HeightRequest = Device.OS == TargetPlatform.iOS ? 40 : 46,
				FontFamily = DataManager.Options.TextFamily,
				FontSize = DataManager.Options.SecondaryTextSize,
				BackgroundColor = DataManager.Options.MainButtonBackground,
				TextColor = Color.White,
				BorderRadius = 0,
				BorderWidth = 2,
				BorderColor = Color.Transparent,
			};
			btnBack.Clicked += (object sender, EventArgs e) =>
			{
				GoBack();
			};

			Container.Children.Add(CompleteLabel, 0, 0);
			Container.Children.Add(btnBack, 0, 1);

			Content = Container;
		}

		/// <summary>
		/// Returning true always suppresses the default back navigation. The page leaves only
		/// through GoBack, and only once b_ReAssign is true.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (b_ReAssign)
				GoBack();
			return true;
		}

		public async void GoBack()
		{
			// On Windows the main page is replaced with a new NavigationPage rooted at the menu
			// instance, rather than popping the navigation stack.
			if (Device.OS == TargetPlatform.Windows) 
			{
				Application.Current.MainPage = new NavigationPage(Forms.Menu.Menu.Instance);
			}
			else
			{
				//Remove this page from the history
				await Navigation.PopToRootAsync();
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			b_ReAssign = false;

			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Configuration", new List<Param> {
				new Param ("Id", null),
				new Param ("Generic_Configuration_Table_Id", 75),
				new Param ("Generic_Configuration_Key_Id", 675),
				new Param ("Parent_Id", i_SurveyId)
			}, (IAsyncResult ar) =>
			{
				var list = DataManager.DataAccess.GetList<Generic_Configuration>(ar);

				// An empty list, or one with no "1" value, skips the insert and enables the back
				// button straight away.
				if (list.Where(c => c.Value == "1").Count() > 0)
				{
					DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Insert_Generic_SurveyAssign", new List<Param> {
							new Param ("SurveyId", i_SurveyId),
							new Param ("MultiUserId", DataManager.MultiUser.MultiUserId),
							new Param ("Active", true),
							new Param ("CreateId", DataManager.MultiUser.MultiUserId)
						}, (IAsyncResult res) =>
					{
						// If the insert returns no rows, b_ReAssign stays false and the hardware
						// back button stays ignored, but the on-screen button still calls GoBack.
						if (DataManager.DataAccess.GetList<IdObj>(res).Count > 0)
						{
							b_ReAssign = true;
						}
					});
				}
				else
				{
					b_ReAssign = true;
				}
			});
		}
	}
}

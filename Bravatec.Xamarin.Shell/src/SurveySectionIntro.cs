/*
 * Shows one survey section's title and description over a background image, with a button that
 * opens a question page. The constructor builds a three-row panel (header, scrolling description,
 * button) over a full-page image, shows a spinner and hides the button. It then queues
 * DrawSurveyInfo on the main thread, which fills in the description and swaps the spinner for the
 * button. Pressing the button pushes a SurveyQuestion page that gets the same survey context and
 * answer list, then removes this page from the navigation stack.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public class SurveySectionIntro : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
	{
        DataManager DataManager;
        ActivityIndicator ai_Loading;
        
        Surveys s_parent;
        SurveyList surveylist;

        public int i_questionnumber = 0;
        Button btn_Start;
        List<SurveyDescriptions> l_SurveyDescriptions;
        internal List<SurveyAnswers> l_SurveyAnswers;

        Button surveyAction;
        StackLayout sl_Sections = new StackLayout();

        SurveyInfoData surveyInfoData;
        SurveySectionList ssl = new SurveySectionList();
        SurveyQuestionList sq;
        SurveyInfo surveyInfoPage;
        internal List<SurveyQuestionList> l_AnswerableQuestions = new List<SurveyQuestionList>();

        /// <summary>
        /// parent may be null, in which case no descriptions are copied, but sl, ssll and si are
        /// dereferenced for titles and the answer count, so they must not be null.
        /// </summary>
        public SurveySectionIntro(DataManager dataManager, Surveys parent, SurveyList sl, SurveySectionList ssll, SurveyQuestionList sQues, SurveyInfo si, bool ShowBackButton = false) : base(false)
		{
            s_parent = parent;
            surveylist = sl;
            sq = sQues;
            this.DataManager = dataManager;
            this.BackgroundColor = this.DataManager.Options.PageBackground;

            this.ssl = ssll;
            this.surveyInfoPage = si;

            // The page title comes from the survey list, while the header label below uses the
            // section title.
            this.Title = sl.Title.ConvertUnicode();
            
            NavigationPage.SetHasBackButton(this, ShowBackButton);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = this.DataManager.Options.BackgroundImage;
            }

            surveyInfoData = this.DataManager.Options.SurveyInfoData;

            // ToList copies the parent's descriptions into a new list, so adding or removing items
            // in the parent's collection later does not change this one.
            if (parent != null)
                l_SurveyDescriptions = parent.l_SurveyDescriptons.ToList();

            var mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            if (Device.OS == TargetPlatform.Windows)
            {
                mainGrid.BackgroundColor = Color.FromHex("333333");
            }
            

            // The image fills the single star cell and spans every row and column, so it stays
            // behind frontGrid, which is added later to the same cell.
            var bgImage = new FFImageLoading.Forms.CachedImage
            {
                DownsampleToViewSize = true,
                Source = this.DataManager.Options.SurveyInfoData.BackgroundImageSource,
                Aspect = Aspect.AspectFill
            };
            mainGrid.Children.Add(bgImage, 0, 0);
            Grid.SetRowSpan(bgImage, mainGrid.RowDefinitions.Count);
            Grid.SetColumnSpan(bgImage, mainGrid.ColumnDefinitions.Count);

            var frontGrid = new Grid();
            frontGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            frontGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });
            // A fixed 85-unit row is reserved for the action button, while the first two rows size
            // to their content.
            frontGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(85, GridUnitType.Absolute)
            });
            frontGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            
                frontGrid.Padding = new Thickness(20,0);
            frontGrid.Margin = new Thickness(0, 50);
            var textPanel = new BoxView
            {
                BackgroundColor = surveyInfoData.TextPanelColor,
                Opacity = surveyInfoData.TextPanelOpacity,
            };
            // The panel spans all three rows and is added first, so it sits behind the header,
            // description and button as a shared backdrop.
            Grid.SetRowSpan(textPanel, 3);
            frontGrid.Children.Add(textPanel);
            var headerText = new Label
            {
                Text = ssl.Title.ConvertUnicode(),
                TextColor = surveyInfoData.HeaderTextColor,
                Margin = new Thickness(20, 20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                FontFamily = this.DataManager.Options.TextFamily
            };
            frontGrid.Children.Add(headerText,0,0);
            var sectionScrollView = new ScrollView
            {
                Padding = new Thickness(20, 0),
                BackgroundColor = Color.Transparent,
                Content = sl_Sections
            };
            frontGrid.Children.Add(sectionScrollView,0,1);

            surveyAction = new Button
            {
                BorderRadius = 0,
                BorderColor = surveyInfoData.ButtonBorderColor,
                BorderWidth = surveyInfoData.ButtonBorderThickness,
                Text = surveyInfoPage.l_SurveyAnswers.Count > 0 ? "Resume Survey" : surveyInfoData.NotStartedButtonText, 
                Margin = new Thickness(20,20,20,30), 
                IsVisible = false, TextColor = surveyInfoData.ButtonTextColor,
                BackgroundColor = surveyInfoData.ButtonBackgroundColor,
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = surveyInfoData.ButtonFontSize
            };
            // On Windows the button gets a uniform margin of 20 instead of the 20,20,20,30 margin
            // set above.
            if (Device.OS == TargetPlatform.Windows)
                surveyAction.Margin = new Thickness(20);
            surveyAction.Clicked += Btn_Start_Clicked;
            ai_Loading = new ActivityIndicator()
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            frontGrid.Children.Add(surveyAction, 0, 2);
            // The spinner covers all three rows from the header's cell and stays visible until
            // DrawSurveyInfo hides it.
            frontGrid.Children.Add(ai_Loading, 0, 0);
            Grid.SetRowSpan(ai_Loading, 3);
            mainGrid.Children.Add(frontGrid, 0, 0);

            // DrawSurveyInfo is queued rather than called directly, so the description and button
            // appear on a later main-thread pass.
            Device.BeginInvokeOnMainThread(() => {
                DrawSurveyInfo();
            });
            Content = mainGrid;
		}

        void Btn_Start_Clicked(object sender, EventArgs e)
        {
            NextUnansweredQuestion(sq);
        }

        async void NextUnansweredQuestion(SurveyQuestionList sq)
        {

            // The answer list passed along is the survey info page's own list, the same one that
            // decides this page's Resume text.
            await Navigation.PushAsync(new SurveyQuestion(DataManager, surveyInfoPage, sq, s_parent, surveylist, ssl, surveyInfoPage.l_SurveyAnswers));

            // After the awaited push, this intro page is removed from its own navigation stack, so
            // Back from the question page skips it.
            var prev = Navigation.NavigationStack.Contains(this) ? this : null;

            // If this page is already off the stack, nothing more is done.
            if (prev == null)
                return;

            Navigation.RemovePage(prev);
            prev = null;
            // Forces a full garbage collection after the reference to the removed page is dropped.
            System.GC.Collect();
        }
        
        void DrawSurveyInfo()
        {
            var children = sl_Sections.Children;
            // A null section description leaves the label's text null instead of throwing. Each
            // call appends another label, so this is meant to run once per page.
            children.Add(new Label { 
                            Text = ssl.Description!= null?ssl.Description.ConvertUnicode():null, 
                            TextColor = DataManager.Options.DarkText,
                            FontFamily = DataManager.Options.TextFamily,
                            FontSize = DataManager.Options.SecondaryTextSize
                        });
            // The spinner is hidden and the button shown only after the description label has been
            // added.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            surveyAction.IsVisible = true;
        }

		/// <summary>
		/// Section item that exposes the inherited Title as TitleText, a constant empty
		/// DescriptionText and a zero Spacing, plus three settable colours.
		/// </summary>
		public class SectionListItem : SurveySectionList
        {
            public string TitleText { get { return this.Title; } }
            public string DescriptionText { get { return ""; } }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing { get { return new GridLength(0); } }
            public Color DividerColour { get; set; }
        }
    }
}

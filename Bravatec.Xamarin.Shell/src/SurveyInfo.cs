/*
 * Shows the intro page for one survey: it loads the survey's sections, questions and existing
 * answers, then offers a single button to start, resume or close the survey. Loading is a chain of
 * stored-procedure calls where each completion callback starts the next one: sections, then
 * questions, then answers, and finally drawing on the main thread. Questions get a running
 * DisplayOrder across all sections, and the button handler uses it to find the next question to
 * open. When no parent Surveys page is supplied, a separate call fetches survey descriptions so
 * the header can still be filled in.
 */
using System;
using System.Collections.Generic;
using PCLStorage;
using System.Linq;
using Bravatec.Xamarin.Forms;
using System.Net.Http;

using ModernHttpClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using HtmlAgilityPack;
using Bravatec.Xamarin.Forms.Menu;

using Bravatec.Xamarin.Forms.Visuals;
using static Bravatec.Xamarin.Forms.Visuals.VisualFactory;

namespace Bravatec.Xamarin.Shell
{
    public class SurveyInfo : MenuContainerPage
    {
        ListView lv_List;
        internal DataManager DataManager;
        ActivityIndicator ai_Loading;
		Surveys s_parent;
        SurveyList surveylist;
        /// <summary>
        /// Holds the DisplayOrder of the question the start button navigates to, set just before
        /// SurveySectionIntro is pushed.
        /// </summary>
        public int i_questionnumber;
        Button btn_Start;
        /// <summary>
        /// Rebuilt in DrawSurveyInfo from questions without a dependency value plus dependent
        /// questions whose condition is met by an existing answer.
        /// </summary>
        internal List<SurveyQuestionList> l_AnswerableQuestions = new List<SurveyQuestionList>();
        /// <summary>
        /// SectionListItem wrappers built in DrawSurveyInfo; NextUnansweredQuestion searches this
        /// list, so it stays null until drawing has run.
        /// </summary>
        internal List<SurveySectionList> l_SurveySectionsToDraw;
        /// <summary>
        /// DisplayOrder on these items is assigned in GetSurveyQuestionCompleted, not taken from
        /// the server data.
        /// </summary>
        internal List<SurveyQuestionList> l_SurveyQuestionToDraw;
        Label header;
        internal List<SurveySectionList> l_SurveySections = new List<SurveySectionList>();
        /// <summary>
        /// Null until the answer call completes, which is why the button handler checks for null
        /// before counting.
        /// </summary>
        internal List<SurveyAnswers> l_SurveyAnswers;
        Button surveyAction;
        ISettingsManager settingsManager;
        StackLayout sl_Sections = new StackLayout();
        Color c_AlternatingRowColour;
        /// <summary>
        /// Each read flips the stored colour, so reading it once per row alternates rows. Starting
        /// from the default colour, the first read returns Background1 (unless Background1 equals
        /// the default), the second Background2, the third Background1 again.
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

        SurveyInfoData surveyInfoData;

        /// <summary>
        /// Builds the layout and then starts the loading chain; the button stays hidden and the
        /// activity indicator spins until DrawSurveyInfo runs.
        /// </summary>
        public SurveyInfo(DataManager dataManager, Surveys parent, SurveyList sl):base(false)
        {
            s_parent = parent;
            surveylist = sl;
            DataManager = dataManager;

            this.BackgroundColor = DataManager.Options.PageBackground;

            Title = surveylist.Title.ToString();

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            // Without a parent there is no description list to read, so it is fetched here and the
            // header is set later in SetUpSurveyTitle.
            if (s_parent == null)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Surveys", new List<Param>() {
                                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId)}, GetPathwaySurveyCompleted);
            }

            surveyInfoData = DataManager.Options.SurveyInfoData;

            Grid g_MainGrid = new Grid();
            g_MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // On Windows the main grid gets a fixed hex background colour behind the image.
            if (Device.OS == TargetPlatform.Windows)
            {
                g_MainGrid.BackgroundColor = Color.FromHex("333333");
            }

            CachedImage img = new CachedImage() { DownsampleToViewSize = true, Source = DataManager.Options.SurveyInfoData.BackgroundImageSource, Aspect = Aspect.AspectFill };
            g_MainGrid.Children.Add(img, 0, 0);

            ScrollView sv = new ScrollView()
            {
                Padding = new Thickness(20, 0),
                BackgroundColor = Color.Transparent

            };
            g_MainGrid.Children.Add(sv);
            // The spans use the main grid's definition counts, one row and one column here, so the
            // image and the scroll view share the single cell with the image underneath, since it
            // was added first.
            Grid.SetRowSpan(img, g_MainGrid.RowDefinitions.Count);
            Grid.SetColumnSpan(img, g_MainGrid.ColumnDefinitions.Count);

            // Rows are header (auto), section descriptions (auto) and the action button (fixed 85
            // units).
            Grid g = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto)},
                    new RowDefinition () { Height = new GridLength (1, GridUnitType.Auto)},
                    new RowDefinition () { Height = new GridLength (85, GridUnitType.Absolute)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition () { Width = new GridLength (1, GridUnitType.Star)}
                },
                Padding = new Thickness(20, 0),
                Margin = new Thickness(0, 50)
            };

            BoxView bv = new BoxView()
            {
                BackgroundColor = surveyInfoData.TextPanelColor,
                Opacity = surveyInfoData.TextPanelOpacity
            };
            // The panel box spans all three rows so header, descriptions and button sit on one
            // translucent background.
            Grid.SetRowSpan(bv, 3);
            g.Children.Add(bv);

            sv.Content = g;


            header = new Label()
            {
                TextColor = surveyInfoData.HeaderTextColor,
                Margin = new Thickness(15, 20),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                FontFamily = DataManager.Options.TextFamily
            };

			// With a parent, the header comes from the parent's descriptions matched by SurveyId,
			// falling back to "Feedback Survey" when none matches.
			if (s_parent != null)
			{
                var sd = parent?.l_SurveyDescriptons?.FirstOrDefault(f => f.Id == surveylist.SurveyId);
				header.Text = sd != null ? sd.Description.ConvertUnicode() : "Feedback Survey";
			}

			g.Children.Add(header, 0, 0);


            // Starts empty; description labels are added to it from DrawSurveyInfo.
            g.Children.Add(sl_Sections, 0, 1);
            surveyAction = new Button()
            {
                IsVisible = false,
                BorderRadius = 0,
                BorderColor = surveyInfoData.ButtonBorderColor,
                BorderWidth = surveyInfoData.ButtonBorderThickness,
                TextColor = surveyInfoData.ButtonTextColor,
                BackgroundColor = surveyInfoData.ButtonBackgroundColor,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = surveyInfoData.ButtonFontSize,
                Margin = new Thickness(20, 20, 20, 30)
            };

            if (Device.OS == TargetPlatform.Windows)
            {
                surveyAction.Margin = new Thickness(20);
            }

            // Hidden until loading finishes, so the click handler only runs once sections,
            // questions and answers have been loaded.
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

            g.Children.Add(surveyAction, 0, 2);
            g.Children.Add(ai_Loading, 0, 0);
            // The indicator spans all three rows so it sits centred over the whole panel while
            // loading.
            Grid.SetRowSpan(ai_Loading, 3);

            Content = g_MainGrid;

            settingsManager = DependencyService.Get<ISettingsManager>();
            // The status is compared against the literal "no connection". If the service is
            // missing or reports no connection, only the alert is shown and no data is requested,
            // so the indicator keeps spinning and the button never appears.
            if (settingsManager != null && settingsManager.InternetConnectionStatus() != "no connection")
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveySection", new List<Param>() {
                                    new Param("Id",null),
                                    new Param("SurveyId", surveylist.SurveyId)}, GetSurveySectionCompleted);
            }
            else
            {
                DisplayAlert("Warning!", "No internet connection was detected. You cannot proceed", "OK");
            }
        }


        /// <summary>
        /// Creates a Surveys instance only to hold the fetched descriptions, which SetUpSurveyTitle
        /// then reads.
        /// </summary>
        void GetPathwaySurveyCompleted(IAsyncResult result)
        {
            s_parent = new Surveys(DataManager);
            s_parent.l_SurveyDescriptons = DataManager.DataAccess.GetList<SurveyDescriptions>(result, true);
            SetUpSurveyTitle();

        }

        void SetUpSurveyTitle()
        {
            // Header text is changed on the main thread because this is reached from a data-access
            // callback.
            Device.BeginInvokeOnMainThread(() => {
                var sd = s_parent?.l_SurveyDescriptons?.FirstOrDefault(f => f.Id == surveylist.SurveyId);
                header.Text = sd != null ? sd.Description : "Feedback Survey";
            });
        }

        /// <summary>
        /// Checks run in order: an expired end date blocks everything, then the "Survey Complete"
        /// text closes the page, then existing answers mean resume, otherwise start from the first
        /// question.
        /// </summary>
        void Btn_Start_Clicked(object sender, EventArgs e)
        {
            if (surveylist.LiveEndDate < DateTime.Now)
            {
                DisplayAlert("Oops!", "The End Date has passed to be able to complete this survey", "OK");
            }
            else if(surveyAction?.Text == "Survey Complete")
            {
                Navigation.PopAsync();
            }
            else if (l_SurveyAnswers != null && l_SurveyAnswers.Count > 0)
            {
                // Sorting by Id makes Last() the answer with the highest Id, which is taken as the
                // point to resume after.
                l_SurveyAnswers = l_SurveyAnswers.OrderBy(o => o.Id).ToList();
                var sa_Last = l_SurveyAnswers.Last();
                SurveyQuestionList qLast = l_SurveyQuestionToDraw.FirstOrDefault(f => f.Id == sa_Last.SurveyQuestionId);
                // Assumes the last answer's question is among the loaded questions and has a
                // DisplayOrder; the search below starts after that number.
                i_questionnumber = qLast.DisplayOrder.Value;
                // Walks questions in display order and opens the first eligible one past the last
                // answered. For example, if the last answer belongs to question 3, the first
                // eligible question numbered 4 or higher opens; if none qualifies, the click does
                // nothing.
                foreach (var sq in l_SurveyQuestionToDraw.Where(w => w.DisplayOrder.HasValue).OrderBy(o => o.DisplayOrder.Value))
                {
                    // Here a dependency counts as met when any answer has the required value,
                    // regardless of which question that answer belongs to.
                    if(sq.Dependancy_Id == null || l_SurveyAnswers.Count(c=>c.Answer == sq.Dependancy_Value) > 0)
                    {
                        if (sq.DisplayOrder.Value > i_questionnumber)
                        {
                            i_questionnumber = sq.DisplayOrder.Value;
                            NextUnansweredQuestion(sq);
                            return;
                        }

                    }


                }
            }
            else
            {
                // With no answers, the lowest DisplayOrder is taken, which is 1 because numbering
                // starts at 1; First() throws if no question has a DisplayOrder.
                var first = l_SurveyQuestionToDraw.Where(w => w.DisplayOrder.HasValue).OrderBy(o => o.DisplayOrder.Value).First();
                i_questionnumber = 1;
                NextUnansweredQuestion(first);
            }

        }

        /// <summary>
        /// Finds the question's section among the drawn SectionListItems, which carry the same Id
        /// as their source sections, and opens that section's intro page, passing this page along.
        /// </summary>
        void NextUnansweredQuestion(SurveyQuestionList sq)
        {

            SurveySectionList ss = l_SurveySectionsToDraw.FirstOrDefault(s => s.Id == sq.SectionId);

            if(ss == null)
            {
                DisplayAlert("Notice", "There appears to be an issue with this survey, please try again later.", "Close");
            }
            else
            {
                if (ss != null)
                {
                    Navigation.PushAsync(new SurveySectionIntro(DataManager, s_parent, surveylist, ss, sq, this, true));
                }
            }
        }

        /// <summary>
        /// On success the questions call is chained from here; any exception goes to
        /// GenericFaultHandling and the chain stops.
        /// </summary>
        void GetSurveySectionCompleted(IAsyncResult result)
        {
            try
            {
                l_SurveySections = DataManager.DataAccess.GetList<SurveySectionList>(result, true);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyQuestion", new List<Param>() {
                    new Param("Id ", null),
                    new Param("SurveyId", surveylist.SurveyId),
                    new Param("SectionId", null)}, GetSurveyQuestionCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }

        }

        /// <summary>
        /// Numbers questions section by section, sections by Order and questions by QuestionOrder,
        /// with one running counter. Two questions in the first section and three in the second
        /// become 1, 2 and 3, 4, 5. Questions whose SectionId matches no section keep a null
        /// DisplayOrder and are skipped by the HasValue filters in the button handler.
        /// </summary>
        void GetSurveyQuestionCompleted(IAsyncResult result)
        {
            try
            {
                l_SurveyQuestionToDraw = DataManager.DataAccess.GetList<SurveyQuestionList>(result, true);
                int i = 1;
                foreach (var ss in l_SurveySections.OrderBy(o => o.Order))
                {
                    foreach (var q in l_SurveyQuestionToDraw.Where(w => w.SectionId == ss.Id).OrderBy(o => o.QuestionOrder))
                    {
                        q.DisplayOrder = i;
                        i++;
                    }
                }

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_SurveyAnswer", new List<Param>() {
                    new Param("Id ", null),
                    new Param("SurveyAssignId ", surveylist.SurveyAssignId)}, GetSurveyAnswersCompleted);

            }
            catch (Exception ex)
            {
                var thing = ex.ToString();
            }
        }

        /// <summary>
        /// Sets the provisional Start or Resume text on the main thread; DrawSurveyInfo may then
        /// replace it when answers exist.
        /// </summary>
        void GetSurveyAnswersCompleted(IAsyncResult result)
        {
            l_SurveyAnswers = DataManager.DataAccess.GetList<SurveyAnswers>(result, true);

            Device.BeginInvokeOnMainThread(() => {
                surveyAction.Text = l_SurveyAnswers.Count == 0 ? "Start Survey" : "Resume Survey";
                DrawSurveyInfo();

            });
        }

        /// <summary>
        /// Runs on the main thread, called from the answers callback. Builds one SectionListItem
        /// per section in Order and posts a description label for each section that has a
        /// description.
        /// </summary>
        void DrawSurveyInfo()
        {
            l_SurveySectionsToDraw = new List<SurveySectionList>();

            foreach (SurveySectionList ssl in l_SurveySections.OrderBy(o => o.Order))
            {
                SectionListItem sli = new SectionListItem()
                {
                    TextColour = DataManager.Options.DarkText,
                    BackgroundColour = AlternatingRowColour,
                    Id = ssl.Id,
                    SurveyId = ssl.SurveyId,
                    Title = ssl.Title.ConvertUnicode(),
                    Description = ssl.Description.ConvertUnicode(),
                    Order = ssl.Order
                };
                if (!string.IsNullOrWhiteSpace(ssl.Description))
                {
                    // Each label is posted separately, so the labels appear after this method
                    // returns, in section order.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        sl_Sections.Children.Add(new Label()
                        {
                            Text = ssl.Description.ConvertUnicode(),
                            ClassId = ssl.Description.ConvertUnicode(),
                            TextColor = surveyInfoData.DescriptionTextColor,
                            BackgroundColor = Color.Transparent,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = DataManager.Options.SecondaryTextSize,
                            FontFamily = DataManager.Options.TextFamily,
                            Margin = new Thickness(5)
                        });
                    });
                }

                // Only one specific branding name gets the dark grey divider colour.
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    sli.DividerColour = DataManager.Options.DarkGrey;
                }
                l_SurveySectionsToDraw.Add(sli);
            }

            // Loading is over, so the indicator is hidden and the action button shown.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            surveyAction.IsVisible = true;
            if (l_SurveyAnswers != null && l_SurveyAnswers.Count > 0)
            {
                // A submitted survey shows "Survey Complete", which the button handler treats as a
                // request to close the page; otherwise the configured started text replaces
                // "Resume Survey".
                if (surveylist.Status == "Submitted")
                {
                    surveyAction.Text = "Survey Complete";
                }
                else
                {
                    surveyAction.Text = DataManager.Options.SurveyInfoData.StartedButtonText.ConvertUnicode();
                }
            }
            // Questions without a dependency value are always answerable; dependent ones are added
            // below.
            l_AnswerableQuestions = l_SurveyQuestionToDraw.Where(w => w.Dependancy_Value == null).ToList();

            foreach (SurveyQuestionList sq_dep in l_SurveyQuestionToDraw.Where(w => w.Dependancy_Value != null))
            {
                // A dependent question counts as answerable only when the answer to the question
                // its Dependancy_Id names holds the required value.
                if (l_SurveyAnswers.Count(c => c.SurveyQuestionId == sq_dep.Dependancy_Id.Value && c.Answer == sq_dep.Dependancy_Value) > 0)
                {
                    l_AnswerableQuestions.Add(sq_dep);
                }
            }

        }

        void Lv_List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void DrawQuestionList(int i_sectionId)
        {
            foreach (SurveyQuestionList sql in l_SurveyQuestionToDraw.Where(o => o.SectionId == i_sectionId))
            {

            }
        }

        /// <summary>
        /// Wraps a section with display-only properties; TitleText mirrors Title, while
        /// DescriptionText is always empty and Spacing always zero.
        /// </summary>
        public class SectionListItem : SurveySectionList
        {
            public string TitleText
            {
                get
                {
                    return this.Title;
                }
            }

            public string DescriptionText
            {
                get
                {
                    return "";
                }
            }

            public Color TextColour
            {
                get;
                set;
            }

            public Color BackgroundColour
            {
                get;
                set;
            }

            public GridLength Spacing
            {
                get
                {
                    return new GridLength(0);
                }
            }

            public Color DividerColour { get; set; }


        }

        internal enum Question_Type
        {
            YesNo,
            TrueFalse,
            MCQ_Single,
            MCQ_Multi,
            FreeType,
            DropList,
            Rating,
            Scale
        }
    }
}

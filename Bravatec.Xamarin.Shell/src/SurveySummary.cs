/*
 * Builds a read-only page listing each question of an assigned survey with its latest answer. The
 * constructor lays out a title bar, a scrolling stack and a spinner, then starts three remote
 * procedure calls in a chain: sections, then questions, then answers. Each call is started from
 * the previous call's callback, so the section and question fields are already filled when the
 * answers arrive. The last callback numbers the questions across sections, adds the labels on the
 * main thread and hides the spinner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SurveySummary : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        #region Variables/Properties

        /// <summary>
        /// Replaced wholesale by the question callback and read when the answers are rendered.
        /// </summary>
        List<Bravatec.Xamarin.Forms.SurveyQuestionList> l_Questions = new List<Bravatec.Xamarin.Forms.SurveyQuestionList>();
        /// <summary>
        /// Filled by the section callback before the question call starts, and used only to order
        /// and number questions.
        /// </summary>
        List<Bravatec.Xamarin.Forms.SurveySectionList> l_Sections = new List<Bravatec.Xamarin.Forms.SurveySectionList>();

        DataManager DataManager = null;
        Bravatec.Xamarin.Forms.SurveyList SurveyAssign = null;
        StackLayout sl_Summary;
        /// <summary>
        /// Starts visible and spinning, and shares the scroll view's grid cell so it overlays the
        /// summary until answers are rendered.
        /// </summary>
        ActivityIndicator ai_Loader = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsRunning = true, IsVisible = true };
        #endregion

        #region Constructor
        public SurveySummary(DataManager dataManager, Bravatec.Xamarin.Forms.SurveyList sa_SurveyAssign) : base(false)
        {
            this.DataManager = dataManager;
            this.SurveyAssign = sa_SurveyAssign;
            Title = "Summary";
            NavigationPage.SetHasBackButton(this, true);
            // The dataManager argument is used without a null check, and sa_SurveyAssign's Title,
            // SurveyId and SurveyAssignId are read later, so neither may be null.
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);
            if (this.DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = this.DataManager.Options.BackgroundImage;
            }

            Grid MyGrid = new Grid
            {
                Padding = 10,
                BackgroundColor = Color.White,
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    }
            };
            Grid lbl_Grid = new Grid
            {
                Padding = 0,
                Margin = 0,
                BackgroundColor = dataManager.Options.SearchBackground,
                Children =
                    {
                        (new Label { Text = sa_SurveyAssign.Title, TextColor = this.DataManager.Options.DarkText, FontSize = 16, Margin = 0, FontFamily = this.DataManager.Options.TextFamily, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center})
                    }
            };
            // Added without a row, so it lands in row 0, the fixed 45-unit title row.
            MyGrid.Children.Add(lbl_Grid);
            sl_Summary = new StackLayout();
            ScrollView scroll = new ScrollView()
            {
                Content = sl_Summary                
            };
            MyGrid.Children.Add(scroll, 0, 1);
            // Same cell as the scroll view, so the spinner draws on top of the summary.
            MyGrid.Children.Add(ai_Loader, 0, 1);
            
            Content = MyGrid;

            // Sections are requested by SurveyId; the nested question call runs only after the
            // sections are stored, which the numbering step relies on.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Generic_SurveySection", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Id", null), new Bravatec.Xamarin.Forms.Param("SurveyId", SurveyAssign.SurveyId) }
                , ar =>
                {
                    this.l_Sections = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.SurveySectionList>(ar, true);
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Generic_SurveyQuestion", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Id ", null), new Bravatec.Xamarin.Forms.Param("SurveyId", SurveyAssign.SurveyId), new Bravatec.Xamarin.Forms.Param("SectionId", null) }, GetSurveyQuestionCompleted);
                });
        }
        #endregion

        void GetSurveyQuestionCompleted(IAsyncResult result)
        {
            this.l_Questions = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.SurveyQuestionList>(result, true);

            // Answers are filtered by the assignment's SurveyAssignId, not the SurveyId, so only
            // this assignment's responses are shown.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Generic_SurveyAnswer", new List<Bravatec.Xamarin.Forms.Param>() { new Bravatec.Xamarin.Forms.Param("Id", null), new Bravatec.Xamarin.Forms.Param("SurveyAssignId", SurveyAssign.SurveyAssignId) }, GetSurveyAnswersCompleted);
        }

        void GetSurveyAnswersCompleted(IAsyncResult result)
        {
            var l_Answers = this.DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.SurveyAnswers>(result, true);

            // Numbers questions continuously across sections, e.g. sections ordered 1 and 2 with
            // two and three questions give Q1–Q2 then Q3–Q5. A question whose SectionId matches no
            // section keeps its existing DisplayOrder.
            int x = 1;
            foreach (var ss in this.l_Sections.OrderBy(o => o.Order))
            {                
                foreach (var r in this.l_Questions.Where(w => w.SectionId == ss.Id).OrderBy(o => o.QuestionOrder))
                {
                    r.DisplayOrder = x;
                    x++;
                }
            }

            // Label creation and spinner changes are marshalled onto the UI thread with
            // Device.BeginInvokeOnMainThread.
            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var ss in this.l_Questions.OrderBy(o => o.DisplayOrder))
                {
                    this.sl_Summary.Children.Add(new Label() { Text = "Q" + ss.DisplayOrder + ": " + ss.QuestionDescription,TextColor = this.DataManager.Options.DarkText, FontSize = 14, Margin = 5, FontFamily = this.DataManager.Options.TextFamily });

                    // Takes the last matching answer in list order. With no answer the result is
                    // null, so the label reads just "Ans: ".
                    var lastAnswer = l_Answers.LastOrDefault(l => l.SurveyQuestionId == ss.Id);
                    this.sl_Summary.Children.Add(new Label() { Text = "Ans: " + lastAnswer?.Answer, Margin = new Thickness(5,5,5,15), TextColor = this.DataManager.Options.DarkText, FontSize = 14, FontFamily = this.DataManager.Options.TextFamily });
                    this.sl_Summary.Children.Add(new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = this.DataManager.Options.LightGrey });

                }

                // Hiding the spinner reveals the completed summary underneath it.
                this.ai_Loader.IsVisible = false;
                this.ai_Loader.IsRunning = false;
            });
        }
    }
}

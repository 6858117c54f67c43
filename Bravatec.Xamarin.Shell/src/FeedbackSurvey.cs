/*
 * Loads a fixed survey's sections and questions through two chained stored-procedure calls, builds
 * one input control per question on the main thread, and sends the answers back one at a time. The
 * constructor starts the section request; its callback starts the question request; that callback
 * numbers the questions and draws the page, adding the Submit button last. Each input control
 * carries its question Id in ClassId, and that is how submission matches controls to questions. On
 * submit, answers are inserted in sequence and then the assignment is submitted, after which the
 * page shows a thank-you alert and pops to the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class FeedbackSurvey : ContentPage
    {

        /// <summary>
        /// Shared data access, session and styling options; every procedure call and every colour
        /// lookup goes through it.
        /// </summary>
        private DataManager dm;
        private Button btn_Answer1;
        private Button btn_Answer2;
        private Button btn_Submit;
        private Color  c_AlternatingRowColour;
        private Grid g_Parent;
        /// <summary>
        /// Sent as AmendId and CreateId on each answer and as Submit_Id when the assignment is
        /// submitted.
        /// </summary>
        private int i_GuestUser = 1145975;

        private StackLayout sl_Container = new StackLayout();
        /// <summary>
        /// Set by the yes/no handlers and shared by all two-button questions, so it only holds the
        /// most recent choice.
        /// </summary>
        private bool b_TrueYes;
        private ActivityIndicator ai_Loader = new ActivityIndicator
        {
            IsVisible = true,
            IsRunning = true,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };

        private List<SurveyQuestionList> l_SurveyQuestionToDraw = new List<SurveyQuestionList>();
        private List<SurveySectionList> l_SurveySections = new List<SurveySectionList>();
        private ISettingsManager settingsManager;
        private SurveyList surveyList;
        private Color AlternatingRowColour
        {
            // Each read flips the stored colour: if it equals AlternatingRowBackground1 it becomes
            // AlternatingRowBackground2, otherwise it becomes AlternatingRowBackground1, so the
            // first read returns Background1 unless the default colour already equals it.
            get
            {
                if (c_AlternatingRowColour == dm.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = dm.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = dm.Options.AlternatingRowBackground1;
                }

                return c_AlternatingRowColour;
            }
        }

        /// <summary>
        /// Builds the page shell with a spinning loader, then starts the data load only when a
        /// settings manager exists and reports a connection other than "no connection"; otherwise
        /// only the warning is shown and the loader stays.
        /// </summary>
        public FeedbackSurvey(DataManager dataManager,SurveyList sl)
        {
            Title = "Feedback Survey";
            surveyList = sl;
            BackgroundColor = Color.White;
            dm = dataManager;

            ScrollView scroller = new ScrollView();
            sl_Container = new StackLayout { Padding = 5, Spacing = 5 };
            scroller.Content = sl_Container;

            // Row 0 takes the remaining height for the scrolling questions; row 1 is a fixed 50
            // units and later holds the Submit button.
            g_Parent = new Grid();
            g_Parent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Parent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            // The loader is the first child so DrawFeedbackPage can remove it before adding the
            // questions.
            sl_Container.Children.Add(ai_Loader);

            settingsManager = DependencyService.Get<ISettingsManager>();

            if (settingsManager != null && settingsManager.InternetConnectionStatus() != "no connection")
            {
                // The first step of the chain; GetSurveySectionCompleted receives the sections and
                // then requests the questions, so sections are always stored before questions are
                // numbered.
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveySection", new List<Param>
                {
                    new Param("Id", null),
                    new Param("SurveyId",3633)

                }, GetSurveySectionCompleted);


                

                
            }

            else
            {
                DisplayAlert("Warning!", "No internet connection was detected. You cannot proceed", "OK");
            }




            // Added without a row index, so the scroller lands in row 0.
            g_Parent.Children.Add(scroller);

            Content = g_Parent;
        }




        /// <summary>
        /// Stores the questions and gives them a running DisplayOrder, walking sections by Order
        /// and, inside each, questions by QuestionOrder. Example: section Order 1 with questions of
        /// QuestionOrder 2 and 1, then section Order 2 with one question, gives 1, 2, 3. A question
        /// whose SectionId matches no section keeps whatever DisplayOrder it came with.
        /// </summary>
        private void GetSurveyQuestionCompleted(IAsyncResult result)
        {
            l_SurveyQuestionToDraw = dm.DataAccess.GetList<SurveyQuestionList>(result);

            int i = 1;
            foreach (var ss in l_SurveySections.OrderBy(o => o.Order))
            {
                foreach (var p in l_SurveyQuestionToDraw.Where(w => w.SectionId == ss.Id).OrderBy(o => o.QuestionOrder))
                {
                    p.DisplayOrder = i;
                    i++;
                }


            }


            // Drawing touches UI elements, so it is moved onto the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {

                DrawFeedbackPage();
            });








        }


        /// <summary>
        /// Replaces the loader with a description label, an input control and a divider line for
        /// each question in DisplayOrder, then puts the Submit button in the fixed bottom row.
        /// Btn_Submit_Clicked later finds the answers by walking these children.
        /// </summary>
        private void DrawFeedbackPage()
        {


            sl_Container.Children.Remove(ai_Loader);



            foreach (var i in l_SurveyQuestionToDraw.OrderBy(o => o.DisplayOrder))
            {

                sl_Container.Children.Add(new Label
                {
                    TextColor = dm.Options.DarkText,
                    Text = i.QuestionDescription,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 10, 0, 5)

                });


                // Type 1 gives free text, 5 two choice buttons, 7 a date picker, 8 a slider, 18 a
                // time picker; any other type falls back to a plain Entry.
                switch (i.QuestionTypeId)
                {
                    case 1:
                        // Only the exact parameter string "Max:500;" gets a 150-high multi-line
                        // Editor; any other type 1 question gets a single-line Entry.
                        if (i.QuestionParameters == "Max:500;")
                        {
                            sl_Container.Children.Add(new Editor
                            {
                                ClassId = i.Id.ToString(),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 150,
                                TextColor = dm.Options.DarkText,
                                FontFamily = dm.Options.TextFamily,
                                FontSize = 16,
                                Margin = new Thickness(5),
                                BackgroundColor = dm.Options.iOSEditorBackground,
                                Keyboard = Keyboard.Default
                            });




                        }
                        else
                        {


                            sl_Container.Children.Add(new Entry
                            {
                                ClassId = i.Id.ToString(),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                HeightRequest = 40,
                                TextColor = dm.Options.DarkText,
                                FontFamily = dm.Options.TextFamily,
                                FontSize = 16,
                                BackgroundColor = dm.Options.iOSEditorBackground,
                                Margin = new Thickness(5)
                            });





                        }


                        break;

                    case 5:


                        // The two buttons differ in height off iOS (50 and 46); both start white
                        // with coloured text, which the click handlers and the submit check read
                        // as "not selected".
                        btn_Answer1 = new Button
                        {
                            HeightRequest =  Device.OS == TargetPlatform.iOS ? 40 : 50,
                            FontFamily = dm.Options.TextFamily,
                            FontSize = dm.Options.LargeTextSize,
                            BackgroundColor = Color.White,
                            TextColor = dm.Options.SurveyButtonBackground,
                            BorderRadius = 0,
                            BorderWidth = 2,
                            BorderColor = dm.Options.SurveyButtonBackground,
                            ClassId = i.Id.ToString()
                        };
                        btn_Answer2 = new Button
                        {
                            HeightRequest = Device.RuntimePlatform == "iOS" ? 40 : 46,
                            FontFamily = dm.Options.TextFamily,
                            FontSize = dm.Options.LargeTextSize,
                            BackgroundColor = Color.White,
                            TextColor = dm.Options.SurveyButtonBackground,
                            BorderRadius = 0,
                            BorderWidth = 2,
                            BorderColor = dm.Options.SurveyButtonBackground,
                            ClassId = i.Id.ToString()
                        };
                        // The handlers take the pressed button from sender, so the btn_Answer
                        // fields only keep the last pair built.
                        btn_Answer1.Clicked += TrueYes_Clicked;
                        btn_Answer2.Clicked += FalseNo_Clicked;
                        Grid buttonGrid = new Grid
                        {
                            VerticalOptions = LayoutOptions.End,
                            Padding = new Thickness(0,0,0,10)
                        };


                        buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                        // Column order matters: the handlers find the partner button as
                        // Children[0] or Children[1] of this grid.
                        buttonGrid.Children.Add(btn_Answer1, 0, 0);
                        buttonGrid.Children.Add(btn_Answer2, 1 , 0);





                        // The first two ';' entries give the button captions: text after the last
                        // ':' and cut at the first '~'. Example: "p:Yes~a;q:No~b" gives "Yes" and
                        // "No". Fewer than two entries throws here.
                        List<string> l_Data = i.QuestionParameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        btn_Answer1.Text = l_Data[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();

                        if(btn_Answer1.Text.Contains("~"))
                        {
                            btn_Answer1.Text = btn_Answer1.Text.Substring(0, btn_Answer1.Text.IndexOf("~"));
                        }

                        btn_Answer2.Text = l_Data[1].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last();
                        if (btn_Answer2.Text.Contains("~"))
                        {
                            btn_Answer2.Text = btn_Answer2.Text.Substring(0, btn_Answer2.Text.IndexOf("~"));
                        }

                        


                        // The grid itself has no ClassId; submission reaches the buttons by
                        // looking inside grids.
                        sl_Container.Children.Add(buttonGrid);
                        break;

                    case 7:

                        // Shown as "dd MMMM yyyy" but submitted as "dd-MM-yy".
                        sl_Container.Children.Add(new DatePickerExtended
                        {
                            ClassId = i.Id.ToString(),
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Format = "dd MMMM yyyy",
                            HeightRequest = 40



                        });
                        break;


                    case 8:

                        // The slider always starts at 0; only the maximum comes from the
                        // parameters.
                        int max = 5;
                        double d_SliderValue = 0;
                       
                        var lbl_scale = new Label { Text = "Slide to select value", VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = dm.Options.SecondaryTextSize,TextColor = dm.Options.DarkText, Margin = new Thickness(0,20   ) };
                       
                        var s_scale = new Slider { ClassId = i.Id.ToString(), Value = 0, Margin = new Thickness(10, 5) };
                        // Rounds the slider value for the label only; the submitted answer is the
                        // slider's Value as it stands.
                        s_scale.ValueChanged += (sender, e) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {

                                d_SliderValue = Math.Round(s_scale.Value);
                                lbl_scale.Text = d_SliderValue.ToString();

                            });


                        };



                        List<string> l_SliderLimits = i.QuestionParameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        int.Parse(l_SliderLimits[0].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());
                        // The maximum is the text after the last ':' in the second ';' entry, e.g.
                        // "Min:0;Max:10;" gives 10; a non-numeric value makes int.Parse throw.
                        max = int.Parse(l_SliderLimits[1].Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Last());


                        s_scale.Minimum = 0;
                        s_scale.Maximum = max;


                        sl_Container.Children.Add(s_scale);
                        sl_Container.Children.Add(lbl_scale);
                        break;

                    case 18:
                            // 24-hour display; the answer is later taken from Time.
                            sl_Container.Children.Add(new TimePicker
                            {
                                ClassId = i.Id.ToString(),
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Format = "HH : mm",
                                HeightRequest = 40
                            });
                        

                        break;

                    default:

                        // Unlike the type 1 Entry, this one has no background colour or margin.
                        sl_Container.Children.Add(new Entry
                        {
                            ClassId = i.Id.ToString(),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 40,
                            TextColor = dm.Options.DarkText,
                            FontFamily = dm.Options.TextFamily,
                            FontSize = 16
                        });
                        break;


                }

                //Rectangle
                sl_Container.Children.Add(new BoxView
                {
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = dm.Options.LightGrey,
                    Margin = new Thickness(0,10)
                });


            }


            // Created only after the questions are drawn, so the survey cannot be submitted before
            // it has loaded.
            btn_Submit = new Button
            {
                BorderRadius = 0,
                BorderWidth = 2,
                BackgroundColor = dm.Options.MainButtonBackground,
                FontFamily = dm.Options.TextFamily,
                FontSize = dm.Options.SecondaryTextSize,
                TextColor = dm.Options.MainButtonText,

                Text = "Submit",
                HeightRequest = 45,
                BorderColor = Color.Transparent

            };


            // Column 0, row 1: the fixed 50-high bottom row under the scroller.
            g_Parent.Children.Add(btn_Submit, 0, 1);
            btn_Submit.Clicked += Btn_Submit_Clicked;








        }



        /// <summary>
        /// Collects one answer per control with a ClassId, checks text fields, locks the form and
        /// hands the list to AddSurveyAnswers.
        /// </summary>
        private void Btn_Submit_Clicked(object sender, EventArgs e)
        {
            // Disabled at once to stop a second submit; it is re-enabled only when a text check
            // fails.
            btn_Submit.IsEnabled = false;

            //for each control on the survey I want to return the answer here, but the status of the control is the key by using class ids I know where to hook the data in question with the answer that is returned

            List<SurveyAnswers> Answers = new List<SurveyAnswers>();

            // Flattens one level so the yes/no buttons inside their grid are visited; labels,
            // dividers, the slider label and the grid itself have no ClassId and drop out.
            foreach (View v in sl_Container.Children.SelectMany(c => c is Grid ? ((Grid)c).Children.AsEnumerable() : new[] { c }).Where(w => w.ClassId != null))
            {
                if (v is Entry)
                {
                    // Only a null Text is caught here; the first empty field stops the whole
                    // submit and no answers are sent.
                    if (((Entry)v).Text == null)
                    {
                        DisplayAlert("Notice", "Fill in all the fields", "OK");

                        btn_Submit.IsEnabled = true;

                        return;
                    }

                    // SurveyQuestionId is parsed back from the ClassId set when the control was
                    // drawn; times use local DateTime.Now.
                    var x = new SurveyAnswers
                    {

                        SurveyAssignId = surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(((Entry)v).ClassId),
                        Answer = ((Entry)v).Text,
                        AmendId = i_GuestUser,
                        CreateId = i_GuestUser,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now

                    };


                    Answers.Add(x);

                }

                if (v is Editor)
                {
                    if (((Editor)v).Text == null)
                    {
                        DisplayAlert("Notice", "Fill in all the fields", "OK");

                        btn_Submit.IsEnabled = true;
                        return;
                    }
                    var x = new SurveyAnswers
                    {

                        SurveyAssignId = surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(((Editor)v).ClassId),
                        Answer = ((Editor)v).Text,
                        AmendId = i_GuestUser,
                        CreateId = i_GuestUser,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now

                    };

                    Answers.Add(x);


                }


                if (v is DatePickerExtended)
                {
                    // Date pickers are not checked, so an untouched picker submits its current
                    // date.
                    var x = new SurveyAnswers
                    {

                        SurveyAssignId = surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(((DatePickerExtended)v).ClassId),
                        Answer = ((DatePickerExtended)v).Date.ToString("dd-MM-yy"),
                        AmendId = i_GuestUser,
                        CreateId = i_GuestUser,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now

                    };

                    Answers.Add(x);

                }



                if (v is TimePicker)
                {

                    // Time is a TimeSpan, so 14:30 is sent as "14:30:00".
                    var x = new SurveyAnswers
                    {

                        SurveyAssignId = surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(((TimePicker)v).ClassId),
                        Answer = ((TimePicker)v).Time.ToString(),
                        AmendId = i_GuestUser,
                        CreateId = i_GuestUser,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now

                    };


                    Answers.Add(x);
                }

                if (v is Button)
                {

                    // Only the button showing the selected colour gives an answer; if neither
                    // button of a pair was pressed, that question gives no answer and no notice.
                    if (((Button)v).BackgroundColor == dm.Options.SurveyButtonBackground)
                    {




                        var x = new SurveyAnswers
                        {

                            SurveyAssignId = surveyList.SurveyAssignId,
                            SurveyQuestionId = int.Parse(((Button)v).ClassId),
                            Answer = ((Button)v).Text,
                            AmendId = i_GuestUser,
                            CreateId = i_GuestUser,
                            CreateDate = DateTime.Now,
                            AmendDate = DateTime.Now

                        };


                        Answers.Add(x);
                    }


                }

                // The raw Value is sent, so it can carry a fraction unlike the rounded label.
                if (v is Slider)
                {

                    var x = new SurveyAnswers
                    {

                        SurveyAssignId = surveyList.SurveyAssignId,
                        SurveyQuestionId = int.Parse(((Slider)v).ClassId),
                        Answer = ((Slider)v).Value.ToString(),
                        AmendId = i_GuestUser,
                        CreateId = i_GuestUser,
                        CreateDate = DateTime.Now,
                        AmendDate = DateTime.Now

                    };

                    Answers.Add(x);

                }





            }


            // Locks all inputs while the answers are being sent.
            sl_Container.IsEnabled = false;


            AddSurveyAnswers(Answers);



        }



        /// <summary>
        /// Sends the first answer in the list and, in its callback, removes it and calls itself
        /// again, so inserts run one at a time in list order. Example: three answers give three
        /// inserts, then one Submit_Generic_SurveyAssign call. The caller's list is emptied as it
        /// goes. An empty list sends nothing and nothing follows.
        /// </summary>
        private void AddSurveyAnswers(List<SurveyAnswers> Answers)
        {

            if (Answers.Count > 0)
            {








                dm.DataAccess.CallProcedure(dm.SessionId, "Insert_Generic_SurveyAnswer", new List<Param>

                            {


                                        new Param("SurveyAssignId",Answers[0].SurveyAssignId),
                                        new Param("SurveyQuestionId",Answers[0].SurveyQuestionId),
                                        new Param("Answer",Answers[0].Answer),
                                        new Param("Active",1),
                                        new Param("AmendId",Answers[0].AmendId)

                            }, ar =>
                            {


                    // A non-empty result counts as success; an empty result stops the chain and
                    // nothing further is sent.
                    var x = dm.DataAccess.GetList<IdObj>(ar);

                                if (x.Count > 0)
                                {




                        // Removing the head only after success keeps the next call pointing at the
                        // next unsent answer.
                        Answers.RemoveAt(0);

                                    if (Answers.Count == 0)
                                    {


                                        // Runs once, after the last answer has been inserted.
                                        dm.DataAccess.CallProcedure(dm.SessionId, "Submit_Generic_SurveyAssign", new List<Param>
                                {
                                    new Param("SurveyAssignId",surveyList.SurveyAssignId),
                                    new Param("Submit_Id",i_GuestUser)

                                }, SubmitAssignComplete);

                                    }
                                    else
                                    {
                                        AddSurveyAnswers(Answers);
                                    }






                                }


                            });
            }









        }




        /// <summary>
        /// Reads the submit result and, on the main thread, thanks the user and returns to the root
        /// page; if reading the result throws, neither happens.
        /// </summary>
        private void SubmitAssignComplete(IAsyncResult result)
        {
            try
            {
                var response = dm.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Thank you", "Your comments will be fed back to the company", "OK");
                    await Navigation.PopToRootAsync();
                });

            }
            catch
            {

            }
        }

        /// <summary>
        /// Selects the first button of a pair and clears the second; pressing an already selected
        /// button does nothing.
        /// </summary>
        private void TrueYes_Clicked(object sender, EventArgs e)
        {
            var btn_Answer1 = (Button)sender;
            // Relies on the second button being Children[1] of the pair's grid, as added in
            // DrawFeedbackPage.
            var btn_Answer2 = (Button)((Grid)btn_Answer1.Parent).Children[1];


            // Any colour other than white means already selected, so the handler stops.
            if (btn_Answer1.BackgroundColor != Color.White)
                return;


            b_TrueYes = true;
            btn_Answer1.BackgroundColor = dm.Options.SurveyButtonBackground;
            btn_Answer1.TextColor = Color.White;

            if (btn_Answer2.BackgroundColor == dm.Options.SurveyButtonBackground)
            {
                btn_Answer2.BackgroundColor = Color.White;
                btn_Answer2.TextColor = dm.Options.SurveyButtonBackground;
            }


        }

        /// <summary>
        /// Mirror of TrueYes_Clicked for the second button, which finds its partner as Children[0].
        /// </summary>
        private void FalseNo_Clicked(object sender, EventArgs e)
        {
            var btn_Answer2 = (Button)sender;
            var btn_Answer1 = (Button)((Grid)btn_Answer2.Parent).Children[0];
            if (btn_Answer2.BackgroundColor != Color.White)
                return;


            b_TrueYes = false;

            btn_Answer2.BackgroundColor = dm.Options.SurveyButtonBackground;
            btn_Answer2.TextColor = Color.White;

            if (btn_Answer1.BackgroundColor == dm.Options.SurveyButtonBackground)
            {
                btn_Answer1.BackgroundColor = Color.White;
                btn_Answer1.TextColor = dm.Options.SurveyButtonBackground;
            }

        }


        /// <summary>
        /// Second step of the chain: stores the sections, then requests the questions for the same
        /// fixed SurveyId, whose callback relies on these sections to number the questions.
        /// </summary>
        private void GetSurveySectionCompleted(IAsyncResult ar)
        {
           l_SurveySections = dm.DataAccess.GetList<SurveySectionList>(ar);

          



            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyQuestion", new List<Param>
                {

                        new Param("Id ",null),
                        new Param("SurveyId",3633),
                        new Param("SectionId",null)


                }, GetSurveyQuestionCompleted);



        }
    }
}

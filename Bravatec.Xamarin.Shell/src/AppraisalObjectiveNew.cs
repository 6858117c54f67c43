/*
 * Shows a form for adding one objective under an appraisal question and saves it through a stored
 * procedure. The constructor builds a heading, a text editor and a save button. The button's click
 * sends the editor text along with the assigned employee, the appraisal assignment and the
 * question parameters, and SaveAppraisalObjectiveCompleted handles the reply. When the reply holds
 * a single id, the callback builds a matching local objective, adds it to the parent content's
 * list and asks the parent to redraw the question's section, so the new objective appears without
 * a reload.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Classes;


using Bravatec.Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
    public class AppraisalObjectiveNew : MenuContainerPage
    {
        /// <summary>
        /// Supplies the display options, the session id and current user for the remote call, and
        /// the fault handler used by the callback.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// These are kept because the completion callback runs after the constructor returns and
        /// needs the same assignment, question and parent to build and show the local objective.
        /// </summary>
        AppraisalAssignView aav;
        AppraisalQuestions aq_Question;
        AppraisalsContent ac_Parent;

        /// <summary>
        /// This is a field rather than a local because the callback reads its text again to title
        /// the locally built objective.
        /// </summary>
        Editor ed_NewObjective;
        
        public AppraisalObjectiveNew(DataManager dataManager, AppraisalAssignView aa_View, AppraisalQuestions app_q, AppraisalsContent ac) : base(false)
        {
            ac_Parent = ac;
            this.DataManager = dataManager;
            aav = aa_View;
            aq_Question = app_q;
 
         
            Title = "Add New Objective";

            BackgroundColor = this.DataManager.Options.PageBackground;
            // The page's background image is replaced only when the options supply one.
            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = this.DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);


            var pageGrid = new Grid
            {
                BackgroundColor = this.DataManager.Options.PageBackground
            };

            // There are three rows: the heading and the button size to their content, while the
            // editor's star row takes all remaining height.
            var listGrid = new Grid { Padding = new Thickness(5,10,5,10)};
            listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var lbl_Heading = new Label {   Text = aq_Question.Title,
                                            TextColor = this.DataManager.Options.DarkText, 
                                            FontSize = 15,
                                            HorizontalOptions = LayoutOptions.Center,
                                            VerticalTextAlignment = TextAlignment.Center,
											FontAttributes= FontAttributes.Bold
                                        };

            // The prompt is real text, not a placeholder, so the Focused handler below has to
            // remove it, and the italics mark it as a prompt.
            ed_NewObjective = new Editor { Text = "Add Title here...",
                                                    FontAttributes = FontAttributes.Italic,
                                                    TextColor = this.DataManager.Options.DarkText,
                                                    HorizontalOptions= LayoutOptions.FillAndExpand
                                                };

            var btn_SaveObjective = new Button
            {
                Text = "Save Objective",
                FontSize = this.DataManager.Options.PrimaryTextSize,
                HeightRequest = 40,
                FontFamily = this.DataManager.Options.TextFamily,
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                TextColor = this.DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };


            // The text is cleared only while it still equals the exact prompt wording, so focusing
            // again after typing keeps what the user wrote; the italic style is dropped in either
            // case.
            ed_NewObjective.Focused += (sender, e) =>
            {
                if (ed_NewObjective.Text == "Add Title here...")
                    ed_NewObjective.Text = "";
                
                ed_NewObjective.FontAttributes = FontAttributes.None;
            };
            
            // The button is disabled before the call so a second tap cannot send a second insert
            // while the first is pending; nothing on this page turns it back on.
            btn_SaveObjective.Clicked += (sender, e) =>
            {
                btn_SaveObjective.IsEnabled = false;

                // An AppraisalObjectiveId of 0 is sent, and the callback treats the single
                // returned id as the new objective's id. Only the title and the type carry values;
                // the other text fields go as empty strings and the ratings, dates, status,
                // comments and completion type go as null, matching the defaults the callback
                // copies into the local object.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "InsertUpdateAppraisalObjective",
                                                                new List<Param> { new Param("AmendId", this.DataManager.MultiUser.MultiUserId),
                                                                        new Param("AppraisalObjectiveId", 0),
                                                                        new Param("MultiUserId", aa_View.EmployeeMultiUserId),
                                                                        new Param("CreatedOnAppraisalAssignId", aa_View.AppraisalAssignId),
                                                                        new Param("ObjectiveTitle",ed_NewObjective.Text),
                                                                        new Param("ObjectiveDescription",""),
                                                                        new Param("ObjectiveType",app_q.QuestionParameters),
                                                                        new Param("ActionsPast",""),
                                                                        new Param("ActionsFuture",""),
                                                                        new Param("Measure",""),
                                                                        new Param("SupportRequired",""),
                                                                        new Param("EmployeeRating",null),
                                                                        new Param("ManagerRating",null),
                                                                        new Param("Status",null),
                                                                        new Param("CompleteDate",null),
                                                                        new Param("EmployeeComments",null),
                                                                        new Param("ManagerComments",null),
                                                                        new Param("CompletionType",null),
                                                                        new Param("TargetCompletionDate",null),
                                                                        new Param("ActualCompletionDate",null),
                                                                        new Param("Active",1)
                                                                        }, SaveAppraisalObjectiveCompleted);

                
            };
            
            // No row or column is given for the heading, so it lands in row 0, column 0.
            listGrid.Children.Add(lbl_Heading);            
            listGrid.Children.Add(ed_NewObjective, 0, 1);
            listGrid.Children.Add(btn_SaveObjective, 0, 2);
            pageGrid.Children.Add(listGrid);
            Content = pageGrid;
        }

        /// <summary>
        /// Receives the async result of the procedure call and reads the reply rows from it. Any
        /// row count other than one leaves the parent unchanged and shows no message.
        /// </summary>
        void SaveAppraisalObjectiveCompleted(IAsyncResult result)
        {
            try
            {
                var returnList=this.DataManager.DataAccess.GetList<IdObj>(result, true, (Page)null);
                if (returnList.Count == 1)
                {
                    var i_Ans = returnList[0].Id;
                    // UI objects are touched only inside this block because the async callback is
                    // not assumed to run on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var ao_New = new AppraisalObjectives() { AppraisalObjectiveId = i_Ans, CreatedOnAppraisalAssignId = aav.AppraisalAssignId, Active = 1,ActionsFuture="",ActionsPast="" 
                                            , ActualCompletionDate=null, ObjectiveTitle=ed_NewObjective.Text,
                                                ObjectiveDescription="",
                                                ObjectiveType=aq_Question.QuestionParameters,
                                                Measure = "",
                                                Status = null,
                                                SupportRequired = "",
                                                EmployeeRating=null,
                                                ManagerRating=null,
                                                EmployeeComments=null,
                                                ManagerComments=null,
                                                CompletionType=null,
                                                TargetCompletionDate=null,
												MultiUserId=this.DataManager.MultiUser.MultiUserId
                        };

                        // The list already holds the new objective before the redraw of the
                        // question's section is requested on the next line.
                        ac_Parent.l_AppraisalObjectives.Add(ao_New);
                        ac_Parent.DrawAppraisalQuestions(aq_Question.AppraisalSectionId);

                        DisplayAlert("Success", "Objective Created", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions from reading the reply are passed to the shared fault handler instead
                // of propagating out of the callback.
                this.DataManager.GenericFaultHandling(ex);
            }
        }

       
    }
}

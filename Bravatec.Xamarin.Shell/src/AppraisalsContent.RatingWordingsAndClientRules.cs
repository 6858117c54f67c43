/*
 * Lays out the objective editor for director and business-plan objectives by adding, removing and
 * relabelling shared page-level grids in stl_ObjectivePanel and stl_ObjectiveCommentsPanel, and
 * can append a button that deactivates an objective on the server and drops it from the local
 * objective lists. Turns rating answers into wording: number-rating buttons are recoloured and
 * their description labels filled from "Content=" option strings, while switch tables map star and
 * heart values to text by scale, by assignment title or by question title. Three flag properties
 * decide restricted access and talent-rating visibility for specific MultiId and AppraisalId
 * values. They read the user-role fields that aqi sets when a configuration lookup completes, so
 * their results depend on that callback having run. The draw methods change grids shared across
 * objectives, so each one starts from whatever panel state the previous drawing left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        #region Director objectives section
        /// <summary>
        /// Draws ao_ObjectiveData as a one-field objective under an "Objective:" caption, then
        /// widens it by type prefix: Strength types add a relabelled measures grid, Areas types add
        /// both the measures and support grids, and both of them hide employee comments. Any other
        /// type keeps employee comments only on assignments whose title starts with the FY15
        /// director review title. A remove button is offered only while another objective of the
        /// same type exists, so the last objective of a type cannot be removed here.
        /// </summary>
        private void EATFakeObjective()
        {
            //Set the labels and add/remove grids fr the different types
            stl_ObjectivePanel.Children.Remove(g_Measures);
            // Removing every optional grid first resets the panel, whatever layout an earlier
            // objective left, so the branches below only have to add back the grids they use.
            stl_ObjectivePanel.Children.Remove(g_Support);
            stl_ObjectivePanel.Children.Remove(g_CompletionDate);
            stl_ObjectivePanel.Children.Remove(g_ActionsFuture);
            stl_ObjectivePanel.Children.Add(g_ActionsPast);

            // Manager comments are shown for every objective this method draws; only the employee
            // comments grid varies.
            stl_ObjectiveCommentsPanel.Children.Add(g_ManObjComments);

            // Default caption and enabled state; the Strength branch below overrides the caption.
            lbl_ActionsPast.Text = "Objective:";
            g_ActionsPast.IsEnabled = true;

            // StartsWith is a prefix match, so a type such as "DirectorNotCarriedStrength2" still
            // takes this branch.
            if (ao_ObjectiveData.ObjectiveType.StartsWith("DirectorNotCarriedStrength"))
            {
                lbl_ActionsPast.Text = "Strength:";

                stl_ObjectivePanel.Children.Add(g_Measures);
                // The measures grid is reused under a different caption, so its label must be
                // reset each time it is drawn.
                lbl_Measures.Text = "Optimising Impact:";

                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
            }
            else if (ao_ObjectiveData.ObjectiveType.StartsWith("DirectorNotCarriedAreas"))
            {
                //If areas to work on then render development action and impact
                stl_ObjectivePanel.Children.Add(g_Measures);
                // Same measures grid as in the Strength branch, with another caption; the support
                // grid below holds the matching action text.
                lbl_Measures.Text = "Area to Work On:";

                stl_ObjectivePanel.Children.Add(g_Support);
                lbl_Support.Text = "Development Action / Minimising Impact:";

                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
            }
            else if (!aav_Assign.Title.StartsWith("EAT. Director's Annual Review FY15"))
            {
                // Reached only for types matching neither prefix. The employee comments grid
                // survives only when the assignment title starts with the FY15 review title.
                stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);
            }
            
            //Check to see if more than one of this type there then you can remove it
            if (l_AppraisalObjectives.Count(c => c.ObjectiveType == ao_ObjectiveData.ObjectiveType) > 1)
            {
                // The count covers all loaded objectives with ao_ObjectiveData's type. For
                // example, two objectives of one type give 2, so each gets a remove button, while
                // a lone objective gives 1 and gets none.
                RemoveObjectivesButton(ao_ObjectiveData);
            }
        }

        /// <summary>
        /// Draws a business-plan objective as four fields captioned Objective, Measure, Who and By
        /// When. It swaps g_ActionsPast and g_CompletionDate for g_ActionsFuture and
        /// g_ActualCompletionDate, and keeps only manager comments. The remove button targets ao,
        /// but the count it depends on uses ao_ObjectiveData's type.
        /// </summary>
        internal void EATBusinessPlanDrawMethod(AppraisalQuestions aq, AppraisalObjectives ao)
        {
            stl_ObjectivePanel.Children.Add(g_ActionsFuture);
            stl_ObjectivePanel.Children.Add(g_Support);
            stl_ObjectivePanel.Children.Add(g_Measures);
            stl_ObjectivePanel.Children.Remove(g_CompletionDate);
            // The actual completion date grid takes the place of the planned one removed just
            // above, and is captioned "By When:" below.
            stl_ObjectivePanel.Children.Add(g_ActualCompletionDate);

            lbl_ActionsFuture.Text = "Objective:";
            lbl_Measures.Text = "Measure:";
            lbl_Support.Text = "Who:";
            lbl_ActualCompletionDate.Text = "By When:";

            // g_ActionsPast is dropped because g_ActionsFuture carries the objective text in this
            // layout.
            stl_ObjectivePanel.Children.Remove(g_ActionsPast);
            stl_ObjectiveCommentsPanel.Children.Add(g_ManObjComments);
            // Business-plan objectives take manager comments only, so the employee comments grid
            // is removed.
            stl_ObjectiveCommentsPanel.Children.Remove(g_EmpObjComments);

            //Check to see if more than one of this type there then you can remove it
            if (l_AppraisalObjectives.Count(c => c.ObjectiveType == ao_ObjectiveData.ObjectiveType
                                                 && aq.QuestionParameters.Contains("ReadOnly") == false) > 1)
            {
                // The ReadOnly test does not use c, so whenever aq's parameters contain "ReadOnly"
                // the count is 0 and no button appears. Otherwise it counts all objectives of
                // ao_ObjectiveData's type, and the button removes ao.
                RemoveObjectivesButton(ao);
            }
        }

        /// <summary>
        /// Appends a right-aligned, bold, transparent "Remove Objective" button to the bottom of
        /// stl_ObjectivePanel. On click it calls the DeactivateAppraisalObjective procedure with
        /// the current multi-user as amender. It also removes ao_ToDelete from both local lists in
        /// the handler itself, whatever the server later reports to
        /// DeactivateAppraisalObjectiveCompleted. The button itself stays in the panel after the
        /// click.
        /// </summary>
        private void RemoveObjectivesButton(AppraisalObjectives ao_ToDelete)
        {
            Button btn_RemoveObjective = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = DataManager.Options.Transparent,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                Text = "Remove Objective",
            };

            btn_RemoveObjective.Clicked += (sender, e) =>
                {
                    // AmendId records the current multi-user as the amender, and
                    // AppraisalObjectiveId selects the row to deactivate. The result arrives
                    // through DeactivateAppraisalObjectiveCompleted.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "DeactivateAppraisalObjective",
                                                        new List<Param>
                                                        {
                                                            new Param("AmendId", DataManager.MultiUser.MultiUserId),
                                                            new Param("AppraisalObjectiveId", ao_ToDelete.AppraisalObjectiveId),
                                                        }, DeactivateAppraisalObjectiveCompleted);

                    // Removing the objective from l_UpdatedAppraisalObjectives as well keeps any
                    // later pass over that list from including the deleted objective.
                    l_AppraisalObjectives.Remove(ao_ToDelete);
                    l_UpdatedAppraisalObjectives.Remove(ao_ToDelete);
                };

            // Added after the draw method has placed its grids, so the button sits below the
            // objective's fields.
            stl_ObjectivePanel.Children.Add(btn_RemoveObjective);
        }

        /// <summary>
        /// Completion callback for the deactivation call. Reading the result is what surfaces a
        /// server error: an exception goes to GenericFaultHandling and no "Deleted" alert is shown.
        /// The objective has already left the local lists either way.
        /// </summary>
        private void DeactivateAppraisalObjectiveCompleted(IAsyncResult result)
        {
            try
            {
                StringResult strResult = DataManager.DataAccess.GetObject<StringResult>(result);

                // DisplayAlert is UI work, so it is marshalled onto the main thread, because this
                // callback may arrive on another thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Deleted", "Objective deleted", "OK");
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Shows the employee's and manager's number ratings. Each answer is cut at the first "~"
        /// and then at the first "¬", and an empty remainder becomes the "-1" sentinel. Each button
        /// in the two stacks is coloured from its AutomationId hex if its Text equals the answer,
        /// and grey otherwise. The description labels take the Desc part of the matching "Content="
        /// option. The loop indexes sl_MNR with sp_ENR's count, so both stacks must hold the same
        /// number of Button children.
        /// </summary>
        private void SetNumberRatingSources(AppraisalQuestions aq, StackLayout sp_ENR, StackLayout sl_MNR, string EmployeeAnswer, string ManagerAnswer, List<string> l_Options)
        {
            // "-1" means no answer; it stays only when the trimmed answer is empty.
            string str_EmpAraysRating = "-1";
            string str_ManagerAraysRating = "-1";

            // The trimming order matters. For example, "2¬x~y" is first cut at "~" to "2¬x" and
            // then at "¬" to "2", leaving just the rating value.
            if (EmployeeAnswer.Contains("~"))
            {
                EmployeeAnswer = EmployeeAnswer.Substring(0, EmployeeAnswer.IndexOf("~"));
            }
            if (EmployeeAnswer.Contains("¬"))
            {
                EmployeeAnswer = EmployeeAnswer.Substring(0, EmployeeAnswer.IndexOf("¬"));
            }

            if (ManagerAnswer.Contains("~"))
            {
                ManagerAnswer = ManagerAnswer.Substring(0, ManagerAnswer.IndexOf("~"));
            }
            if (ManagerAnswer.Contains("¬"))
            {
                ManagerAnswer = ManagerAnswer.Substring(0, ManagerAnswer.IndexOf("¬"));
            }

            //When we get the answering of the numbers, we change all the button colours and then change the colours back for the required question
            if (EmployeeAnswer.Length > 0)
            {
                str_EmpAraysRating = EmployeeAnswer;
            }
            if (ManagerAnswer.Length > 0)
            {
                str_ManagerAraysRating = ManagerAnswer;
            }

            // The same index i walks both stacks, pairing the employee's and the manager's button
            // for each value.
            for (int i = 0; i < sp_ENR.Children.Count; i++)
            {
                // The selected button shows its own colour, kept as a hex string in AutomationId,
                // and every other button is set to the grey #C0C0C0.
                if (str_EmpAraysRating != "-1" && str_EmpAraysRating == (sp_ENR.Children[i] as Button).Text)
                {
                    (sp_ENR.Children[i] as Button).BackgroundColor = Color.FromHex((sp_ENR.Children[i] as Button).AutomationId);
                }
                else
                {
                    (sp_ENR.Children[i] as Button).BackgroundColor = Color.FromHex("#C0C0C0");
                }

                // Same colouring for the manager stack, looked up at the employee stack's index.
                if (str_ManagerAraysRating != "-1" && str_ManagerAraysRating == (sl_MNR.Children[i] as Button).Text)
                {
                    (sl_MNR.Children[i] as Button).BackgroundColor = Color.FromHex((sl_MNR.Children[i] as Button).AutomationId);
                }
                else
                {
                    (sl_MNR.Children[i] as Button).BackgroundColor = Color.FromHex("#C0C0C0");
                }

                //Now we get the numbers and set the employee response label text
                if (str_EmpAraysRating != "-1")
                {
                    // Options are expected as "Content=<value>,...Desc=<text>". For example, with
                    // rating "3" the option "Content=3,Desc=Good" gives a content value of "3",
                    // and the text after "Desc=" is "Good". If several options carry the same
                    // value, the last one wins.
                    foreach (string str_Options in l_Options)
                    {
                        // Options without "=" are skipped, and only options named "Content" are
                        // looked at.
                        if (str_Options.Contains("="))
                        {
                            string str_AttribName = str_Options.Substring(0, str_Options.IndexOf('='));
                            string str_AttribValue = str_Options.Substring(str_Options.IndexOf('=') + 1);

                            if (str_AttribName == "Content")
                            {
                                // The content value is the text before the first comma, so each
                                // Content option needs a comma after its value.
                                string str_ContentValue = str_AttribValue.Substring(0, str_AttribValue.IndexOf(","));

                                if (str_ContentValue == str_EmpAraysRating.ToString())
                                {
                                    // The offset of 5 skips the five characters of "Desc=" and
                                    // keeps the rest of the option as the label text.
                                    lbl_EmpNumberDesc.Text = str_AttribValue.Substring(str_AttribValue.IndexOf("Desc=") + 5);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Clears the employee label when there is no employee answer, so a previous
                    // question's description is not left showing.
                    lbl_EmpNumberDesc.Text = "";
                }

                //Now we get the numbers and set the manager response label text
                if (str_ManagerAraysRating != "-1")
                {
                    // Same Content and Desc lookup as above, matched against the manager's rating
                    // and written to the manager's label.
                    foreach (string str_Options in l_Options)
                    {
                        if (str_Options.Contains("="))
                        {
                            string str_AttribName = str_Options.Substring(0, str_Options.IndexOf('='));
                            string str_AttribValue = str_Options.Substring(str_Options.IndexOf('=') + 1);

                            if (str_AttribName == "Content")
                            {
                                string str_ContentValue = str_AttribValue.Substring(0, str_AttribValue.IndexOf(","));

                                if (str_ContentValue == str_ManagerAraysRating.ToString())
                                {
                                    lbl_ManNumberDesc.Text = str_AttribValue.Substring(str_AttribValue.IndexOf("Desc=") + 5);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Clears the manager label when the manager has not answered.
                    lbl_ManNumberDesc.Text = "";
                }
            }
        }

        /// <summary>
        /// Maps a five-point star value to expectation wording, from 1 "Does not meet" to 5
        /// "Significantly exceeds". Any value outside 1 to 5 returns an empty string.
        /// </summary>
        private string GetSpiritAppraisalStarDescription(int Value)
        {
            string str_StarDesc = "";

            switch (Value)
            {
                case 1:
                    str_StarDesc = "Does not meet expectations";
                    break;
                case 2:
                    str_StarDesc = "Partially meets expectations";
                    break;
                case 3:
                    str_StarDesc = "Meets all expectations";
                    break;
                case 4:
                    str_StarDesc = "Exceeds all expectations";
                    break;
                case 5:
                    str_StarDesc = "Significantly exceeds expectations";
                    break;
            }

            return str_StarDesc;
        }

        /// <summary>
        /// Maps a ten-point value to behaviour wording in three bands (1 to 4, 5 to 7 and 8 to 10),
        /// and within each band by an exact, case-sensitive match on one of eleven competency
        /// titles. An unknown title, or a value outside 1 to 10, returns an empty string. For
        /// example, value 6 with title "Innovation" falls in the 5 to 7 band and returns its "Sees
        /// innovation..." text.
        /// </summary>
        private string GetEATAppraisalStarDescription(int Value, string Title)
        {
            string str_StarDesc = "";

            switch (Value)
            {
                // Values 1 to 4 share the lowest band of wording.
                case 1:
                case 2:
                case 3:
                case 4:
                    {
                        // Each title is tested with a separate if; the titles are distinct exact
                        // strings, so at most one of them matches.
                        if (Title == "Customer First")
                        {
                            str_StarDesc = "Unwelcoming. Thinks OK is good enough. Avoids contact. Is slow to react. Misses service opportunities. Lacks energy. Takes the customer for granted";
                        }
                        if (Title == "Plain Talking")
                        {
                            str_StarDesc = "Is insensitive. Uses too many work phrases. Confuses people. Doesn’t get to the point. Relies on Email";
                        }
                        if (Title == "Real Me")
                        {
                            str_StarDesc = "Blames others. Just here for the money. Needs close supervision. Compromises on standards. Puts in minimal eﬀort, is lazy";
                        }
                        if (Title == "Working Together")
                        {
                            str_StarDesc = "Moody and uninterested. Thinks of themselves ﬁrst. Moans and complains. Poor timekeeping. Intolerant & impatient. Keeps to themselves";
                        }
                        if (Title == "Open to Change")
                        {
                            str_StarDesc = "Unwilling to try something new. Thinks problems not solutions. Inﬂexible or stubborn. Only sees why ideas won’t work";
                        }
                        if (Title == "Innovation")
                        {
                            str_StarDesc = "Afraid of making mistakes. Is not forgiving. Dampens other’s ideas. Unwilling to experiment. Resists trying new things";
                        }
                        if (Title == "Results Focus")
                        {
                            str_StarDesc = "Makes decisions without facts. Lacks awareness of competitors. Lacks follow up. Only thinks numbers.";
                        }
                        if (Title == "Leading Others")
                        {
                            str_StarDesc = "Micro-manages. Favouritism. Intimidates others. Doesn’t include others. Lacks integrity. Avoids performance issues";
                        }
                        if (Title == "Develops Potential")
                        {
                            str_StarDesc = "Writes people oﬀ quickly. Goes through the motions of training. Is critical and judgemental about people. Holds people back";
                        }
                        if (Title == "Alignment")
                        {
                            str_StarDesc = "Takes decisions in isolation. Out of touch. Disrespects other functions. Doesn’t build bridges. Only interested in own area";
                        }
                        if (Title == "Thinks Big")
                        {
                            str_StarDesc = "Lacks focus. Creates confusion. Over loads people. Over reacts. Fault ﬁnding. Acts impulsively. Not open to new ideas";
                        }
                    }
                    break;
                // Values 5 to 7 share the middle band; they use the same eleven titles as the
                // other bands.
                case 5:
                case 6:
                case 7:
                    {
                        if (Title == "Customer First")
                        {
                            str_StarDesc = "Attends to the detail. Is friendly. Has a sense of urgency. Puts customers needs ﬁrst.\r\nIs polite";
                        }
                        if (Title == "Plain Talking")
                        {
                            str_StarDesc = "Says what they mean, respectfully. Listens to understand. Is genuine. Expresses themselves clearly";
                        }
                        if (Title == "Real Me")
                        {
                            str_StarDesc = "Enthusiastic. Takes ownership. Wants to do their best. Organised when it matters. Is presentable Wants to learn. Takes the initiative";
                        }
                        if (Title == "Working Together")
                        {
                            str_StarDesc = "Helps others. Respects others. Is reliable. Light hearted. Supportive of all. Asks for help when needed";
                        }
                        if (Title == "Open to Change")
                        {
                            str_StarDesc = "Wants to make a diﬀerence. Asks for feedback & embraces change. Supports other’s ideas. Listens to experts. Open-minded and adaptable. Keen to learn";
                        }
                        if (Title == "Innovation")
                        {
                            str_StarDesc = "Sees innovation as a continual process. Spots trends Is curious. Keeps up to date. Thinks whole business solutions. Happy to experiment";
                        }
                        if (Title == "Results Focus")
                        {
                            str_StarDesc = "Measures success by impact not just eﬀort. Gets things done. Keeps an eye on progress. Delivers on a promise";
                        }
                        if (Title == "Leading Others")
                        {
                            str_StarDesc = "Publicly recognises success. Is consistent. Builds a team. Delegates suitably. Makes time for people. Sets realistic expectations. Learns from mistakes";
                        }
                        if (Title == "Develops Potential")
                        {
                            str_StarDesc = "Encourages people to give their best. Shows patience and support to all. Catches people doing things right. Oﬀers eﬀective feedback, always. Coaches others";
                        }
                        if (Title == "Alignment")
                        {
                            str_StarDesc = "Aligns systems to vision. Links initiatives to strategy. Maintains direction. Inﬂuences widely. Seeks input from other functions. Builds productive relationships";
                        }
                        if (Title == "Thinks Big")
                        {
                            str_StarDesc = "Drives business forward. Leads through leaders. In tune with key issues. Has a vision. Approachable. 'What if' thinking";
                        }
                    }
                    break;
                // Values 8 to 10 share the top band of wording.
                case 8:
                case 9:
                case 10:
                    {
                        if (Title == "Customer First")
                        {
                            str_StarDesc = "Eﬀortlessly thinks service. Cool under pressure. Delivers great Service consistently. Delivers service in style!. Delivers enthusiastic service, with a smile";
                        }
                        if (Title == "Plain Talking")
                        {
                            str_StarDesc = "Talks with energy & conﬁdence. Debates constructively. Uses clear simple language. Open to giving and receiving feedback";
                        }
                        if (Title == "Real Me")
                        {
                            str_StarDesc = "Proud and committed to being part of Brightfield. Always willing to share their opinion. Adds their own style. Brings energy and conﬁdence to their job";
                        }
                        if (Title == "Working Together")
                        {
                            str_StarDesc = "Brings a sense of fun to their day. Cares about other’s needs. Committed to team success. Actively strives to create a great team";
                        }
                        if (Title == "Open to Change")
                        {
                            str_StarDesc = "Doesn’t give up. Questions constructively. Resourceful. Sees change as an opportunity. Consistently overcomes obstacles. Sees creative solutions";
                        }
                        if (Title == "Innovation")
                        {
                            str_StarDesc = "Creates realistic solutions. Dares to be diﬀerent. Inventive and fresh ideas";
                        }
                        if (Title == "Results Focus")
                        {
                            str_StarDesc = "Has a plan to grow proﬁt.Looks for meaning beneath the numbers. Celebrates success. Understands the relationship between people & proﬁt";
                        }
                        if (Title == "Leading Others")
                        {
                            str_StarDesc = "Always acts as a role model. Holds self and others to account. Able to adapt leadership style. Inspires and empowers others. Challenges fairly. Ambitious and driven";
                        }
                        if (Title == "Develops Potential")
                        {
                            str_StarDesc = "Spots potential in others. Is insightful & encouraging. Committed to development. Helps people ﬁnd & use their strengths. Provides opportunity to all";
                        }
                        if (Title == "Alignment")
                        {
                            str_StarDesc = "Helps inﬂuence strategy. Resolves conﬂict neatly. Is transparent. Always puts Brightfield’s interests ﬁrst, not department’s needs";
                        }
                        if (Title == "Thinks Big")
                        {
                            str_StarDesc = "Develops fresh strategies. Spots opportunities. Strives for what’s right. Shares the vision";
                        }
                    }
                    break;
            }

            return str_StarDesc;
        }

        /// <summary>
        /// Returns overall wording for a three-level value, where Order picks one of two wording
        /// sets: Order 5 gives performance wording and Order 8 gives readiness wording. For
        /// example, (2, 8) returns "Will be ready for next role this year". Any other order, or a
        /// value outside 1 to 3, returns an empty string.
        /// </summary>
        private string GetEATAppraisalStarOverall(int Value, int Order)
        {
            string str_StarDesc = "";

            switch (Value)
            {
                case 1:
                    switch (Order)
                    {
                        case 5:
                            str_StarDesc = "Not delivering or meeting expectations. Having trouble keeping up with the demands of the role";
                            break;
                        case 8:
                            str_StarDesc = "Should remain in current role this year";
                            break;
                    }
                    break;
                case 2:
                    switch (Order)
                    {
                        case 5:
                            str_StarDesc = "Majority of Objectives have been met. Performance is consistenly positive";
                            break;
                        case 8:
                            str_StarDesc = "Will be ready for next role this year";
                            break;
                    }
                    break;
                case 3:
                    switch (Order)
                    {
                        case 5:
                            str_StarDesc = "100% or more of objectives have been achieved. Performance is consistently excellent";
                            break;
                        case 8:
                            str_StarDesc = "Should be fast tracked into a business leader role";
                            break;
                    }
                    break;
            }

            return str_StarDesc;
        }
        #endregion

        #region Heart rating section
        /// <summary>
        /// Three-heart questions get wording that depends on the question's title when the
        /// assignment title starts with "Colleague PCR", and generic wording otherwise. Five-heart
        /// questions use the five-level set. Any other heart count returns an empty string.
        /// </summary>
        private string GetPriteDexAppraisalStarDescription(int AnswerValue, int NoOfStars, string QuestionTitle)
        {
            if (NoOfStars == 3)
            {
                // The assignment title decides which three-heart table is used, so aav_Assign must
                // be set before this is called.
                if (aav_Assign.Title.StartsWith("Colleague PCR"))
                {
                    // The question's title has to equal one of the exact case labels below, or
                    // the result is empty.
                    return GetPriteDexColleague3HeartDesc(QuestionTitle, AnswerValue);
                }
                else
                {
                    return GetPriteDex3HeartDesc(AnswerValue);
                }
            }

            // Five-heart wording reads aq_Current, so that field must refer to the question being
            // drawn before this call.
            if (NoOfStars == 5) return GetPriteDex5HeartDesc(AnswerValue);

            return "";
        }

        /// <summary>
        /// Generic three-heart wording: 1 "Not Met", 2 "Met", 3 "Exceeded". Any other value gives
        /// an empty string.
        /// </summary>
        private string GetPriteDex3HeartDesc(int Value)
        {
            string str_StarDesc = "";

            switch (Value)
            {
                case 1:
                    str_StarDesc = "Not Met";
                    break;
                case 2:
                    str_StarDesc = "Met";
                    break;
                case 3:
                    str_StarDesc = "Exceeded";
                    break;
            }

            return str_StarDesc;
        }

        /// <summary>
        /// Looks up the wording first by the exact question title, among thirteen titles, and then
        /// by the value from 1 to 3. The match is case-sensitive and includes punctuation, so for
        /// example "Timekeeping" instead of "Time-keeping" returns an empty string.
        /// </summary>
        private string GetPriteDexColleague3HeartDesc(string Title, int Value)
        {
            string str_Descr = "";

            switch (Title)
            {
                case "Training Compliance at 90%":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Training compliance below 90% with no exceptional circumstances";
                            break;
                        case 2:
                            str_Descr = "Training compliance at 90%";
                            break;
                        case 3:
                            str_Descr = "Training compliance over 90%";
                            break;
                    }
                    break;
                case "Person Centred Care":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Does not understand the importance of person centred care and does not display the necessary skills";
                            break;
                        case 2:
                            str_Descr = "Understands the importance of person centred care and displays the necessary skills to enable residents to lead fulfilling lives and encourages other colleagues to display this behaviour";
                            break;
                        case 3:
                            str_Descr = "Completely understands the importance of person centred care and display the necessary skills to enable residents to lead fulfilling lives";
                            break;
                    }
                    break;
                case "Documentation and Care Planning":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Care Planning and documentation skills not at an appropriate level";
                            break;
                        case 2:
                            str_Descr = "Care Planning and documentation skills at an appropriate level but improvements can still be made";
                            break;
                        case 3:
                            str_Descr = "Care Planning and documentation skills at an excellent level";
                            break;
                    }
                    break;
                case "Communication Skills":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Has limited verbal and/or written communication skills and does not openly interact unless driven by others";
                            break;
                        case 2:
                            str_Descr = "Communicates verbally and written to a satisfactory level but improvements could be made";
                            break;
                        case 3:
                            str_Descr = "Effectively communicates verbally and in writing with confidence on all levels.";
                            break;
                    }
                    break;
                case "Proactive Approach":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Has no sense of initiative and does not take ownership of issues that arise";
                            break;
                        case 2:
                            str_Descr = "Occasionally uses own initiative and takes ownership of issues that arise within their day to day tasks";
                            break;
                        case 3:
                            str_Descr = "Regularly uses own initiative and owns and resolves issues that arise within their day to day tasks";
                            break;
                    }
                    break;
                // This case label includes the whole parenthetical text, so the question title
                // must carry it in full to match.
                case "Shift Standards (Take responsibility by following tailored plans of assistance for mobility, communication, social)":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Consistently fails to maintain expected shift standards";
                            break;
                        case 2:
                            str_Descr = "Achieves expected shift standard but never exceeds";
                            break;
                        case 3:
                            str_Descr = "Exceeds expected shift standards";
                            break;
                    }
                    break;
                case "Customer Awareness":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Has no knowledge of the operation and makes no attempt to understand";
                            break;
                        case 2:
                            str_Descr = "Has knowledge of the operation but does not understand the impact of each dept on each other";
                            break;
                        case 3:
                            str_Descr = "Has a sound knowledge of the operation and works to encourage the smooth running";
                            break;
                    }
                    break;
                case "Time-keeping":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "A counselling session has been triggered due to time-keeping within the last 6 months";
                            break;
                        case 2:
                            str_Descr = "Rarely will be late for work and may arrive early";
                            break;
                        case 3:
                            str_Descr = "Never is late for work and often arrives early";
                            break;
                    }
                    break;
                // The level-1 Attendance wording is the same text as the level-1 Time-keeping
                // wording.
                case "Attendance":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "A counselling session has been triggered due to time-keeping within the last 6 months";
                            break;
                        case 2:
                            str_Descr = "Rarely will be absent from work";
                            break;
                        case 3:
                            str_Descr = "Never is absent from work";
                            break;
                    }
                    break;
                case "Attitude & Behaviour":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "A counselling session has been triggered due to conduct within the last 6 months and/ or they often exhibit an unfavourable attitude towards work";
                            break;
                        case 2:
                            str_Descr = "Rarely they exhibit an unfavourable attitude towards work and their behaviour is usually consistently good";
                            break;
                        case 3:
                            str_Descr = "Never exhibits an unfavourable attitude towards work and their behaviour is always";
                            break;
                    }
                    break;
                case "Individual Working":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Occasionally fails to work productively alone and can lose momentum quickly";
                            break;
                        case 2:
                            str_Descr = "Works well alone with good momentum";
                            break;
                        case 3:
                            str_Descr = "Excels when working alone with better momentum";
                            break;
                    }
                    break;
                case "Team Working":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Occasionally fails to work productively in a team and can lose momentum quickly";
                            break;
                        case 2:
                            str_Descr = " Works well in a team with good momentum";
                            break;
                        case 3:
                            str_Descr = "Excels when working in a team with better  momentum";
                            break;
                    }
                    break;
                case "Flexibility":
                    switch (Value)
                    {
                        case 1:
                            str_Descr = "Cannot adapt from their general role and does not have the ability to learn new skills";
                            break;
                        case 2:
                            str_Descr = "Prefers to stay in their general role but will adapt if necessary. Has no inclination to learn new skills.";
                            break;
                        case 3:
                            str_Descr = "Easily adapts to every situation and has required skill set to do so or is willing to learn new skills";
                            break;
                    }
                    break;
            }



            return str_Descr;
        }

        /// <summary>
        /// For values 1 to 5, returns a performer label when aq_Current's QuestionType contains
        /// "StarRatingAverage", and otherwise just the digit. For example, 4 gives "Strong
        /// Performer" on an average question and "4" elsewhere. Values outside 1 to 5 return an
        /// empty string without reading aq_Current.
        /// </summary>
        private string GetPriteDex5HeartDesc(int Value)
        {
            string str_StarDesc = "";

            switch (Value)
            {
                case 1:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        str_StarDesc = "1";
                    }
                    else
                    {
                        str_StarDesc = "Under performer";
                    }
                    break;
                case 2:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        str_StarDesc = "2";
                    }
                    else
                    {
                        str_StarDesc = "Developing Performer";
                    }
                    break;
                case 3:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        str_StarDesc = "3";
                    }
                    else
                    {
                        str_StarDesc = "Good Performer";
                    }
                    break;
                case 4:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        str_StarDesc = "4";
                    }
                    else
                    {
                        str_StarDesc = "Strong Performer";
                    }
                    break;
                case 5:
                    if (!aq_Current.QuestionType.Contains("StarRatingAverage"))
                    {
                        str_StarDesc = "5";
                    }
                    else
                    {
                        str_StarDesc = "Exceptional Performer";
                    }
                    break;
            }

            return str_StarDesc;
        }
        #endregion
        #region Restricted access section
        /// <summary>
        /// True only for one specific MultiId and AppraisalId pair, and then only when the user is
        /// neither the employee nor a generic-configuration admin. For all other users and
        /// appraisals it is false.
        /// </summary>
        internal bool EmployeeRestrictedAccess
        {
            get
            {
                bool b_Result = false;

                // The null check comes first, so MultiId is read only when a multi-user is set;
                // with no multi-user the result is false.
                if (DataManager.MultiUser != null && DataManager.MultiUser.MultiId == 67479
                    && aav_Assign.AppraisalId == 467)
                {
                    // b_GenericConfigAdminUser is set by aqi, so before that callback has run an
                    // admin who is not the employee is still restricted.
                    if (!b_UserEmployee  && !b_GenericConfigAdminUser)
                    {
                        b_Result = true;
                    }
                }

                return b_Result;
            }
        }

        /// <summary>
        /// Uses the same MultiId and AppraisalId pair as EmployeeRestrictedAccess. Within that
        /// pair, anyone not flagged as manager-only is restricted, including the employee and
        /// admins.
        /// </summary>
        internal bool ManagerRestrictedAccess
        {
            get
            {
                bool b_Result = false;

                if (DataManager.MultiUser != null && DataManager.MultiUser.MultiId == 67479
                    && aav_Assign.AppraisalId == 467)
                {
                    // b_UserManagerOnly is set by aqi when the configuration lookup does not
                    // return exactly one row.
                    if (!b_UserManagerOnly)
                    {
                        b_Result = true;
                    }
                }

                return b_Result;
            }
        }
        #endregion
        #region Talent rating section

        /// <summary>
        /// True only for a different MultiId with one of two AppraisalIds, and only when the
        /// current user is the employee. Everyone else still sees the talent rating.
        /// </summary>
        internal bool EmployeeHideTalentRating
        {
            get
            {
                bool b_Result = false;

                if (DataManager.MultiUser != null && DataManager.MultiUser.MultiId == 101693)
                {
                    if (aav_Assign.AppraisalId == 1130 || aav_Assign.AppraisalId == 1133)
                    {
                        if (b_UserEmployee)
                        {
                            b_Result = true;
                        }
                    }
                }

                return b_Result;
            }
        }


        #endregion

        /// <summary>
        /// Callback for a Generic_Configuration lookup. Exactly one row marks the user as
        /// generic-config admin and line manager. Any other count, including zero, marks the user
        /// manager-only and makes them the manager answerer on aav_Assign. This method only ever
        /// sets flags to true, and any exception is swallowed, leaving the flags as they were.
        /// </summary>
        private void aqi(IAsyncResult ar)
        {
            try
            {
                List<Generic_Configuration> lst_Config = DataManager.DataAccess.GetList<Generic_Configuration>(ar);
                // For example, one configuration row makes the user an admin, which lifts
                // EmployeeRestrictedAccess for a user who is not the employee.
                if (lst_Config.Count == 1)
                {
                    b_GenericConfigAdminUser = true;
                    b_UserLineManager = true;
                }
                else
                {
                    b_UserManagerOnly = true;
                    // Records the current multi-user as the one giving the manager's answers on
                    // this assignment.
                    aav_Assign.ManagerAnswerMuid = DataManager.MultiUser.MultiUserId;
                }
            }
            catch
            {
            }
        }
    }
}

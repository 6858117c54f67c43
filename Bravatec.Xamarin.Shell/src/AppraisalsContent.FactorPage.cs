/*
 * Builds appraisal page content, validates and records taps on a three-by-three talent grid, and
 * appends dated comments to appraisal answers. CreatePage wraps one evaluation section's view in a
 * shadowed frame on Stack, while CreateFactorControls puts a padded title on BH.PE.MainLayout.
 * SelectTalentBox reads the linked overall star rating, preferring answers changed this session
 * over loaded ones, and accepts a box only if its row fits that rating. The comment helpers all
 * route through UpdateComments, which reuses or creates an answer and queues it with
 * AddToUpdateAppraisalAnswersList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using ImageCircle;
using ImageCircle.Forms.Plugin.Abstractions;
using Plugin.Media;

using Bravatec.Xamarin.Forms.Menu;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    #region FACTOR Content
    public partial class AppraisalsContent : MenuContainerPage
	{
		#region Form elements
		#endregion

		#region Page layout creation
		public void CreatePage(int i_Section)
		{
            // i_Section indexes a_EvalSections directly, so it must be a valid index for that
            // collection.
            AppraisalEvaluationBlock a_Selection = BH.PE.a_EvalSections[i_Section];

            // Setup stack container
            ContentView cv_Base = new ContentView();

            cv_Base.Content = new Frame { HasShadow = true, Margin = new Thickness(10,8,10,8), BackgroundColor = BH.PE.c_Background, Content = a_Selection.CreateViewBlockForPage()};

            if (Device.OS == TargetPlatform.Android)
            {
                // Only on Android the container gets a bottom padding of -30, pulling the next
                // child upward.
                cv_Base.Padding = new Thickness(0, 0, 0, -30);
            }

            Stack.Children.Add(cv_Base);
		}
		#endregion

        #region FACTOR Creation
        private void CreateFactorControls(Label l_Title, View p_View)
        {
            #region LAYOUT SETUP
            // STACK LAYOUT
            StackLayout sl_Base = new StackLayout();
            sl_Base.Padding = new Thickness(20, 0);
            #endregion

            #region TITLE LABEL
            sl_Base.Children.Add(l_Title);
            #endregion

            // The title stack goes onto BH.PE.MainLayout, not onto the Stack that CreatePage
            // fills.
            BH.PE.MainLayout.Children.Add(sl_Base);
        }
		#endregion

		#region Talent grid
        private void SelectTalentBox(Label l_Box, Grid g_TalentGrid, AppraisalQuestions aq)
        {
            int i_LinkedRatingQuestionId = 0;
            // QuestionParameters holds the linked rating question's id; if it does not parse,
            // TryParse leaves the id at 0.
            int.TryParse(aq.QuestionParameters, out i_LinkedRatingQuestionId);

            Func<AppraisalAnswers, bool> f_LinkedRating = c => c.AppraisalQuestionId == i_LinkedRatingQuestionId && c.MultiUserId == DataManager.MultiUser.MultiUserId;

            // Checking for exactly one match keeps Single from throwing; if neither list has
            // exactly one match, s_ManagerOverallStarsRating keeps its earlier value.
            if (l_UpdatedAppraisalAnswers.Count(f_LinkedRating) == 1)
            {
                s_ManagerOverallStarsRating = l_UpdatedAppraisalAnswers.Single(f_LinkedRating).AnswerValue;
            }
            else if (l_AppraisalAnswers.Count(f_LinkedRating) == 1)
            {
                s_ManagerOverallStarsRating = l_AppraisalAnswers.Single(f_LinkedRating).AnswerValue;
            }

            // ClassId follows bv_row_col, and only the row decides which ratings permit the box.
            bool b_Row0 = new[] { "bv_0_0", "bv_0_1", "bv_0_2" }.Contains(l_Box.ClassId);
            bool b_Row1 = new[] { "bv_1_0", "bv_1_1", "bv_1_2" }.Contains(l_Box.ClassId);
            bool b_Row2 = new[] { "bv_2_0", "bv_2_1", "bv_2_2" }.Contains(l_Box.ClassId);

            bool b_Allowed;
            if (DataManager.BrainsOrCoffeeUser)
            {
                // For example, a rating of "4" permits only row 1 here, but only row 2 in the
                // other branch.
                b_Allowed = (b_Row0 && new[] { "1", "2" }.Contains(s_ManagerOverallStarsRating))
                    || (b_Row1 && new[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating))
                    || (b_Row2 && new[] { "6" }.Contains(s_ManagerOverallStarsRating));
            }
            else
            {
                b_Allowed = (b_Row0 && new[] { "1", "2" }.Contains(s_ManagerOverallStarsRating))
                    || (b_Row1 && new[] { "3" }.Contains(s_ManagerOverallStarsRating))
                    || (b_Row2 && new[] { "4", "5" }.Contains(s_ManagerOverallStarsRating));
            }

            if (!b_Allowed)
            {
                // A box that does not fit the rating is ignored, so opacities and stored answers
                // stay unchanged.
                return;
            }

            // Grid children are picked by a type name ending in "BoxView", which skips labels
            // placed in the grid.
            foreach (BoxView bv_Box in g_TalentGrid.Children.Where(w => w.GetType().ToString().EndsWith("BoxView")))
            {
                // The tapped box is shown at full opacity and every other box is dimmed to 0.3.
                bv_Box.Opacity = bv_Box.ClassId == l_Box.ClassId ? 1d : 0.3;
            }

            if (DataManager.BrainsOrCoffeeUser)
            {
                s_EmployeeAnswer = l_Box.ClassId;
            }
            else
            {
                s_ManagerAnswer = l_Box.ClassId;
            }
        }
		#endregion

		#region Comments
        private AppraisalAnswers UpdateEmployeeComments(AppraisalAnswers aa_Employee, AppraisalQuestions aq, string s_ExistingComments, string s_Text)
        {
            return UpdateComments(aa_Employee, aq, aav_Assign.EmployeeMultiUserId, s_ExistingComments, s_Text, true);
        }

        private AppraisalAnswers UpdateManagerComments(AppraisalAnswers aa_Manager, AppraisalQuestions aq, string s_ExistingManComments, string s_Text)
        {
            return UpdateComments(aa_Manager, aq, aav_Assign.ManagerAnswerMuid, s_ExistingManComments, s_Text, true);
        }

        private AppraisalAnswers UpdateLineManagerComments(AppraisalAnswers aa_LineManager, AppraisalQuestions aq, string s_ExistingComments, string s_Text)
        {
            if (aa_LineManager == null)
            {
                // Without an existing answer, LineManagerMultiUserId must have a value, and
                // b_LookupUpdated false always creates a fresh answer.
                return UpdateComments(null, aq, aav_Assign.LineManagerMultiUserId.Value, s_ExistingComments, s_Text, false);
            }
            // The 0 user id is only used when no answer exists, so it is ignored on this path.
            return UpdateComments(aa_LineManager, aq, 0, s_ExistingComments, s_Text, false);
        }

        private AppraisalAnswers UpdateComments(AppraisalAnswers aa_Answer, AppraisalQuestions aq, int i_MultiUserId, string s_ExistingComments, string s_Text, bool b_LookupUpdated)
        {
            // Each entry has the form "dd/MM/yyyy - text~", and the trailing tilde separates it
            // from the next appended entry.
            string s_Entry = DateTime.Now.ToString("dd/MM/yyyy") + " - " + s_Text + "~";

            if (aa_Answer == null)
            {
                Func<AppraisalAnswers, bool> f_Match = c => c.AppraisalQuestionId == aq.AppraisalQuestionId && c.MultiUserId == i_MultiUserId;

                // An unsaved answer from this session is reused only when exactly one matches; its
                // Comments keep the existing comments, and the new entry is appended after them.
                if (b_LookupUpdated && l_UpdatedAppraisalAnswers.Count(f_Match) == 1)
                {
                    aa_Answer = l_UpdatedAppraisalAnswers.First(f_Match);
                    aa_Answer.Comments = s_ExistingComments + s_Entry;
                }
                else
                {
                    // An id of 0 and an empty AnswerValue mark an answer that has not been saved
                    // yet.
                    aa_Answer = new AppraisalAnswers
                    {
                        AppraisalAnswerId = 0,
                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                        AppraisalQuestionId = aq.AppraisalQuestionId,
                        MultiUserId = i_MultiUserId,
                        Comments = s_Entry,
                        AnswerValue = "",
                        AnswerOveridden = 0
                    };
                }
            }
            else
            {
                aa_Answer.Comments = s_ExistingComments + s_Entry;
            }

            // Every path, whether reusing, creating or updating, queues the answer before
            // returning it.
            AddToUpdateAppraisalAnswersList(aa_Answer);
            return aa_Answer;
        }
		#endregion

		#region Methods
		#endregion
	}
	#endregion
}

/*
 * Sets the look of a three-by-three grid of rating cells from answers already given in the
 * appraisal. The cells are BoxViews with ClassIds bv_<column>_<row>, inside a question Grid among
 * the children of sl. UpdateSpiritTalentRating picks one rule set from user flags:
 * DataManager.SpiritUser, b_SpiritFullYearAppraisal, one MultiUser id,
 * DataManager.BrainsOrCoffeeUser, or a default. In every branch but the default, the opacity work
 * also depends on the section title. Most rule sets map one answer to a column and another to a
 * row, leave the chosen cells at opacity 1 and dim the rest to 0.2. Several branches write the
 * shared field s_ManagerOverallStarsRating that later comparisons read, so question order matters.
 * Only the default branch writes an answer back, built as "rating-label" from the first fully
 * opaque cell.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Returns nothing; its effect is on the Opacity, IsEnabled and BackgroundColor of the bv_
        /// cells and, in the last branch, on the answer handed to AddToUpdateAppraisalAnswersList.
        /// as_Section is read only for its Title; every other input is a class member not declared
        /// here.
        /// </summary>
        private void UpdateSpiritTalentRating(AppraisalSections as_Section)
        {
            // Filled by matching a question id against the ClassId of the Grids among sl's
            // children. When several spirit questions match, the inner break leaves only the Grid
            // search, the outer loop goes on, and the last match wins.
            Grid frame_SpiritTalentGrid = null;

            // The branches are exclusive and tried in this order, so a SpiritUser never reaches
            // the full-year rules even when b_SpiritFullYearAppraisal is set, and only the final
            // default branch writes an answer back.
            if (DataManager.SpiritUser)
            {
                // Other sections leave the grid untouched; it is only refreshed while the section
                // whose title ends with "Overall Rating" is being updated.
                if (as_Section.Title.ToString().EndsWith("Overall Rating"))
                {
                    // These two values drive the grid: the first picks the column, the timescale
                    // text picks the row. Each stays empty when its question is absent, and an
                    // empty value dims nothing.
                    string s_OverallRatingEmployeeAnswer = "";
                    string s_ChangeRoleTimescaleAnswer = "";

                    // Assignments whose Title does not start with this text use the
                    // column-by-rating and row-by-timescale rules. Those that do start with it
                    // take the else branch, which matches a labelled answer instead.
                    if (aav_Assign.Title.StartsWith("LIVE - Half Year 2015") == false)
                    {
                        // Only values are gathered in this loop; the grid is painted once after
                        // it, so the last matching question of each kind decides the value used.
                        foreach (AppraisalQuestions aqp_FY in l_AppraisalQuestions)
                        {
                            // collect employee answers
                            if (aqp_FY.QuestionType == "StarRating" && aqp_FY.Title == "Overall Rating")
                            {
                                s_OverallRatingEmployeeAnswer = s_ManagerAnswer;
                            }
                            else if (aqp_FY.QuestionType == "MultipleChoiceSingleSelection" && aqp_FY.Title == "Within what timescale?")
                            {
                                s_ChangeRoleTimescaleAnswer = s_ManagerAnswer;
                            }
                            else if (aqp_FY.QuestionType == "SpiritTalentRating" || aqp_FY.QuestionType == "ClickableSpiritTalentRating")
                            {
                                // first get the question type of spiritstalentrating
                                foreach (Grid frame_Prompt in sl.Children.Where((arg) => arg.ClassId.Contains("Question")))
                                {
                                    // The ClassId carries the question id from index 9 onwards;
                                    // the length check keeps Substring(9) from throwing on shorter
                                    // ClassIds.
                                    if (frame_Prompt.ClassId != null && frame_Prompt.ClassId.Length > 8 && aqp_FY.AppraisalQuestionId.ToString() == frame_Prompt.ClassId.Substring(9))
                                    {
                                        // First throws InvalidOperationException if the question
                                        // Grid has no child whose ClassId contains "spiritovo";
                                        // the null test inside the predicate skips children
                                        // without a ClassId.
                                        frame_SpiritTalentGrid = (Grid)frame_Prompt.Children.First((arg) => arg.ClassId != null && arg.ClassId.Contains("spiritovo"));
                                        // Leaves only the Grid search; the outer loop carries on
                                        // over the remaining questions.
                                        break;
                                    }
                                }
                            }
                        }

                        // now update the rating
                        if (frame_SpiritTalentGrid != null)
                        {
                            // and now assign the opacity
                            foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                            {
                                // The filter above keeps children whose ClassId starts with "bv"
                                // and is longer than two characters, each treated as a BoxView.
                                // Column 0 stays bright unless the rating is 3, 4 or 5; column 1
                                // unless it is 1, 2, 4 or 5; column 2 unless it is 1, 2 or 3. Any
                                // other value, including empty, dims no column.
                                if (bv_Header.ClassId == "bv_0_0")
                                {
                                    // A cell gets 0.2 when either the rating or the timescale
                                    // rules it out, and 1 otherwise. Example: rating "3" with "12
                                    // - 24 months" leaves only bv_1_1 at 1; rating "2" with "0 -
                                    // 12 months" leaves only bv_0_0.
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "12 - 24 months", "24+ months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "12 - 24 months", "24+ months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "12 - 24 months", "24+ months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }

                                // Row 1 is ruled out by "0 - 12 months" and "24+ months", so it
                                // stays bright for "12 - 24 months" or for any timescale outside
                                // the three listed texts.
                                if (bv_Header.ClassId == "bv_0_1")
                                {
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "0 - 12 months", "24+ months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_1")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "0 - 12 months", "24+ months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_1")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "0 - 12 months", "24+ months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }


                                // These assignments cover the "bv_x_2" cells.
                                if (bv_Header.ClassId == "bv_0_2")
                                {
                                    // Row 2 is the one left bright by "24+ months"; with an empty
                                    // timescale all three rows stay bright and only the rating
                                    // column applies.
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "0 - 12 months", "12 - 24 months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "0 - 12 months", "12 - 24 months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_OverallRatingEmployeeAnswer) || new string[] { "0 - 12 months", "12 - 24 months" }.Contains(s_ChangeRoleTimescaleAnswer) ? 0.2 : 1;
                                }
                            }
                        }
                    }
                    else
                    {
                      
                        // 2015 new spirit calculations
                        string s_Answer = "";

                        // In the 2015 rules the overall rating goes into the
                        // s_ManagerOverallStarsRating field, not a local. The prefix checks below
                        // compare against whatever the field holds when the clickable question is
                        // reached. If that question comes before the star-rating question in
                        // l_AppraisalQuestions, the value left by an earlier call is used.
                        foreach (AppraisalQuestions aqps in l_AppraisalQuestions)
                        {
                            // collect employee answers
                            if (aqps.QuestionType == "StarRating" && aqps.Title == "Overall Rating")
                            {
                                s_ManagerOverallStarsRating = s_ManagerAnswer;
                            }

                            // Only the clickable variant is handled here; a plain
                            // SpiritTalentRating question leaves frame_SpiritTalentGrid unset in
                            // this branch.
                            if (aqps.QuestionType == "ClickableSpiritTalentRating")
                            {
                                // first get the question type of spiritstalentrating
                                foreach (Grid frame_Prompt in sl.Children.Where((arg) => arg.ClassId.Contains("Question")))
                                {
                                    // Substring(9) is taken without a length check here, so every
                                    // ClassId containing "Question" must be at least nine
                                    // characters long.
                                    if (frame_Prompt.ClassId != null && aqps.AppraisalQuestionId.ToString() == frame_Prompt.ClassId.Substring(9))
                                    {
                                        // Looks for the child whose ClassId contains
                                        // "spiritclickable"; First throws if there is none.
                                        frame_SpiritTalentGrid = (Grid)frame_Prompt.Children.First((arg) => arg.ClassId != null && arg.ClassId.Contains("spiritclickable"));
                                        break;
                                    }
                                }

                                // Employee Answer
                                AppraisalAnswers aa = l_AppraisalAnswers.FirstOrDefault(x => x.AppraisalQuestionId == aqps.AppraisalQuestionId);
                                // Only l_AppraisalAnswers is read here, not the updated list. A
                                // stored answer has the form "<rating>-<label>" and is kept only
                                // if its part before the first hyphen equals the overall rating.
                                // For example, "3-Solid Performer" survives a rating of "3" but is
                                // cleared when the rating is "4".
                                if (aa != null && aa.AnswerValue.Length > 0)
                                {
                                    if (aa.AnswerValue.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0] == s_ManagerOverallStarsRating)
                                    {
                                        s_Answer = aa.AnswerValue;
                                    }
                                    else
                                    {
                                        // Clearing the answer on a mismatch sends painting to the
                                        // rating-only view below, which also resets which cells
                                        // are enabled.
                                        s_Answer = "";
                                    }
                                }
                                else
                                {
                                    // Manager Answer
                                    if (s_ManagerAnswer.Length > 0)
                                    {
                                        // With no stored answer, s_ManagerAnswer is tested with
                                        // the same prefix rule; if it is empty, s_Answer keeps the
                                        // value it already had in this loop.
                                        if (s_ManagerAnswer.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0] == s_ManagerOverallStarsRating)
                                        {
                                            s_Answer = s_ManagerAnswer;
                                        }
                                        else
                                        {
                                            s_Answer = "";
                                        }
                                    }
                                }
                            }
                        }

                        // A non-empty s_Answer lights at most one cell, the one whose rating set
                        // and label both match. The grid is used here without a null test, so it
                        // must have been found above.
                        if (s_Answer.Length > 0)
                        {
                            // and now assign the opacity
                            foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                            {
                                // Columns follow the rating (1 or 2 → column 0, 3 → column 1, 4 or
                                // 5 → column 2), rows follow the label, and a cell needs both to
                                // match. Example: rating "4" with "4-Strong Performer" lights
                                // bv_2_1 only; an answer text in no list leaves every cell at 0.2.
                                if (bv_Header.ClassId == "bv_0_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Strong Potential", "2-Strong Potential" }.Contains(s_Answer) ? 1 : 0.2;
                                }
                                else if (bv_Header.ClassId == "bv_1_0")
                                {
                                    bv_Header.Opacity = new string[] { "3" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Solid Performer with High Potential" }.Contains(s_Answer) ? 1 : 0.2;
                                }
                                else if (bv_Header.ClassId == "bv_2_0")
                                {
                                    bv_Header.Opacity = new string[] { "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "4-Best Performer with Best Potential", "5-Best Performer with Best Potential" }.Contains(s_Answer) ? 1 : 0.2;
                                }

                                // The else-if chains run per row; a ClassId can equal only one id,
                                // so they give the same result as separate ifs.
                                if (bv_Header.ClassId == "bv_0_1") 
                                {
                                    bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Developing Performer", "2-Developing Performer" }.Contains(s_Answer) ? 1 : 0.2;
                                }
                                else if (bv_Header.ClassId == "bv_1_1")
                                {
                                    bv_Header.Opacity = new string[] { "3" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Solid Performer" }.Contains(s_Answer) ? 1 : 0.2;
                                }
                                else if (bv_Header.ClassId == "bv_2_1")
                                {
                                    bv_Header.Opacity = new string[] { "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "4-Strong Performer", "5-Strong Performer" }.Contains(s_Answer) ? 1 : 0.2;
                                }


                                // Row 2 pairs each column with its own label: "Low Performer" for
                                // ratings 1 and 2, "Well Placed" for 3, "Expert Performer" for 4
                                // and 5.
                                if (bv_Header.ClassId == "bv_0_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Low Performer", "2-Low Performer" }.Contains(s_Answer) ? 1 : 0.2;
                                }
                                else if (bv_Header.ClassId == "bv_1_2")
                                {
                                    bv_Header.Opacity = new string[] { "3" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Well Placed" }.Contains(s_Answer) ? 1 : 0.2;
                                }
                                else if (bv_Header.ClassId == "bv_2_2")
                                {
                                    bv_Header.Opacity = new string[] { "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "4-Expert Performer", "5-Expert Performer" }.Contains(s_Answer) ? 1 : 0.2;
                                }
                            }
                        }
                        else
                        {
                            // dim the guide panels according to the overall rating only
                            foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                            {
                                // Without a matching answer only the rating column applies, the
                                // same for every row: rating "3" leaves bv_1_0, bv_1_1 and bv_1_2
                                // at 1. A rating of "0", empty, or anything outside 1 to 5 dims
                                // nothing, so all nine cells stay bright.
                                if (bv_Header.ClassId == "bv_0_0")
                                {
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }

                                if (bv_Header.ClassId == "bv_0_1")
                                {
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_1")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_1")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }

                                if (bv_Header.ClassId == "bv_0_2")
                                {
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_ManagerOverallStarsRating) ? 0.2 : 1;
                                }
                            }

                            // disable the dimmed boxes
                            foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                            {
                                // Runs after every opacity is set, so only the bright column takes
                                // input. The matched-answer path above does not touch IsEnabled,
                                // so cells keep whatever state an earlier call left. The test
                                // relies on the values just assigned being exactly 0.2 or 1.
                                if (bv_Header.Opacity < 1)
                                {
                                    bv_Header.IsEnabled = false;
                                }
                                else
                                {
                                    bv_Header.IsEnabled = true;
                                }
                            }
                        }
                    }
                }
            }
            else if (b_SpiritFullYearAppraisal)
            {
                // The full-year rules use the same Overall Rating gate, but values are gathered
                // and the grid repainted inside the question loop rather than after it.
                if (as_Section.Title.ToString().EndsWith("Overall Rating"))
                {
                    // Locals for the rating (column) and the timescale choice (row), plus a
                    // labelled clickable answer that, when kept, overrides both.
                    string s_ManagerSpiritStarsRating = "";
                    string s_ManagerChoiceRating = "";
                    string s_Answer = "";

                    // Once the grid has been found, it is repainted at the end of every iteration
                    // with the values gathered so far, so the values present after the last
                    // question decide the final look.
                    foreach (AppraisalQuestions aqp_FY in l_AppraisalQuestions)
                    {
                        // collect employee answers
                        if (aqp_FY.QuestionType == "StarRating" && aqp_FY.Title == "Overall Rating")
                        {
                            s_ManagerSpiritStarsRating = s_ManagerAnswer;
                        }
                        else if (aqp_FY.QuestionType == "MultipleChoiceSingleSelection" && aqp_FY.Title == "Within what timescale?")
                        {
                            s_ManagerChoiceRating = s_ManagerAnswer;
                        }
                        else if (aqp_FY.QuestionType == "SpiritTalentRating" || aqp_FY.QuestionType == "ClickableSpiritTalentRating")
                        {
                            foreach (Grid frame_Prompt in sl.Children.Where((arg) => arg.ClassId.Contains("Question")))
                            {
                                if (frame_Prompt.ClassId != null && aqp_FY.AppraisalQuestionId.ToString() == frame_Prompt.ClassId.Substring(9))
                                {
                                    // First throws if no child's ClassId contains "spirit"; this
                                    // predicate and the Where above have no null guard, so every
                                    // child they visit needs a ClassId.
                                    frame_SpiritTalentGrid = (Grid)frame_Prompt.Children.First((arg) => arg.ClassId.Contains("spirit"));
                                    break;
                                }
                            }

                            // Runs when no star-rating answer has been captured before this
                            // question; QuestionParameters is then read as the id of the overall
                            // rating question.
                            if (String.IsNullOrWhiteSpace(s_ManagerSpiritStarsRating))
                            {
                                int i_OverallRatingQuestionId = 0;
                                // TryParse leaves 0 on failure, which skips the lookup: parameters
                                // "1234" give id 1234, while "abc" or an empty string give 0.
                                int.TryParse(aqp_FY.QuestionParameters, out i_OverallRatingQuestionId);

                                // The id must be positive and belong to exactly one question; an
                                // unknown or duplicated id leaves the rating blank.
                                if (i_OverallRatingQuestionId > 0 && l_AppraisalQuestions.Count((arg) => arg.AppraisalQuestionId == i_OverallRatingQuestionId) == 1)
                                {
                                    // Unsaved edits in l_UpdatedAppraisalAnswers take precedence
                                    // over the answers in l_AppraisalAnswers.
                                    AppraisalAnswers aa_OverallRatingAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == i_OverallRatingQuestionId);
                                    if (aa_OverallRatingAnswer == null)
                                    {
                                        aa_OverallRatingAnswer = l_AppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == i_OverallRatingQuestionId);
                                    }

                                    if (aa_OverallRatingAnswer != null)
                                    {
                                        s_ManagerSpiritStarsRating = aa_OverallRatingAnswer.AnswerValue;
                                    }
                                    else
                                    {
                                        // With no answer at all, "0" is used; it is in none of the
                                        // rating lists below, so no column is dimmed.
                                        s_ManagerSpiritStarsRating = "0";
                                    }
                                }

                                // Copies the result, blank or not, into the shared field that the
                                // prefix check and the answer-based cells compare with.
                                s_ManagerOverallStarsRating = s_ManagerSpiritStarsRating;

                                if (aqp_FY.QuestionType == "ClickableSpiritTalentRating")
                                {
                                    // Looked up the same way, updated list first. s_Answer is only
                                    // set inside this fallback block, so when the star rating was
                                    // already captured, s_Answer stays empty.
                                    AppraisalAnswers aa_Answer = l_UpdatedAppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
                                    if (aa_Answer == null)
                                    {
                                        aa_Answer = l_AppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
                                    }

                                    if (aa_Answer != null && aa_Answer.AnswerValue.Length > 0)
                                    {
                                        // Kept only when the text before the first hyphen equals
                                        // the rating: "5-Expert Performer" is kept with rating "5"
                                        // and cleared with "4".
                                        if (aa_Answer.AnswerValue.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0] == s_ManagerOverallStarsRating)
                                        {
                                            s_Answer = aa_Answer.AnswerValue;
                                        }
                                        else
                                        {
                                            s_Answer = "";
                                        }
                                    }
                                }
                            }
                        }

                        // Until a spirit question has been met there is no grid to paint, so the
                        // iteration ends here.
                        if (frame_SpiritTalentGrid == null)
                        {
                            continue;
                        }

                        // and now assign the opacity
                        foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                        {
                            // Same column rule as before. The row rule adds "Stay in Position",
                            // which dims rows 0 and 1 and so behaves like "24+ months". Example:
                            // rating "5" with "Stay in Position" leaves only bv_2_2 bright.
                            if (bv_Header.ClassId == "bv_0_0")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "12 - 24 months", "24+ months", "Stay in Position" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }
                            if (bv_Header.ClassId == "bv_1_0")
                            {
                                bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "12 - 24 months", "24+ months", "Stay in Position" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }
                            if (bv_Header.ClassId == "bv_2_0")
                            {
                                bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "12 - 24 months", "24+ months", "Stay in Position" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }

                            if (bv_Header.ClassId == "bv_0_1")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "0 - 12 months", "24+ months", "Stay in Position" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }
                            if (bv_Header.ClassId == "bv_1_1")
                            {
                                bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "0 - 12 months", "24+ months", "Stay in Position" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }
                            if (bv_Header.ClassId == "bv_2_1")
                            {
                                bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "0 - 12 months", "24+ months", "Stay in Position" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }

                            if (bv_Header.ClassId == "bv_0_2")
                            {
                                // Row 2 is dimmed only by the two shorter timescales.
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "0 - 12 months", "12 - 24 months" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }
                            if (bv_Header.ClassId == "bv_1_2")
                            {
                                bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "0 - 12 months", "12 - 24 months" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }
                            if (bv_Header.ClassId == "bv_2_2")
                            {
                                bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_ManagerSpiritStarsRating) || new string[] { "0 - 12 months", "12 - 24 months" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                            }

                            // A kept clickable answer recomputes every cell after the timescale
                            // view: a cell is lit only if both the overall rating and the label
                            // agree. For example, rating "3" with "3-Well Placed" lights bv_1_2
                            // and dims the other eight.
                            if (s_Answer.Length > 0)
                            {
                                if (bv_Header.ClassId == "bv_0_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Strong Potential", "2-Strong Potential" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }
                                if (bv_Header.ClassId == "bv_1_0")
                                {
                                    bv_Header.Opacity = new string[] { "3" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Solid Performer with High Potential" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }
                                if (bv_Header.ClassId == "bv_2_0")
                                {
                                    bv_Header.Opacity = new string[] { "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "4-Best Performer with Best Potential", "5-Best Performer with Best Potential" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }

                                if (bv_Header.ClassId == "bv_0_1")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Developing Performer", "2-Developing Performer" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }
                                if (bv_Header.ClassId == "bv_1_1")
                                {
                                    bv_Header.Opacity = new string[] { "3" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Solid Performer" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }
                                if (bv_Header.ClassId == "bv_2_1")
                                {
                                    bv_Header.Opacity = new string[] { "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "4-Strong Performer", "5-Strong Performer" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }

                                if (bv_Header.ClassId == "bv_0_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Low Performer", "2-Low Performer" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }
                                if (bv_Header.ClassId == "bv_1_2")
                                {
                                    bv_Header.Opacity = new string[] { "3" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Well Placed" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }
                                if (bv_Header.ClassId == "bv_2_2")
                                {
                                    bv_Header.Opacity = new string[] { "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "4-Expert Performer", "5-Expert Performer" }.Contains(s_Answer) ? 1 : 0.2;                                    
                                }
                            }
                        }
                    }
                }
            }
            else if (DataManager.MultiUser.MultiId == 39927)
            {
                // launch multi option
                foreach (AppraisalQuestions aqp_FY in l_AppraisalQuestions)
                {
                    // Keeps the grid of the last spirit-type question that has a matching Grid;
                    // the inner break stops only the Grid search.
                    if (aqp_FY.QuestionType == "SpiritTalentRating" || aqp_FY.QuestionType == "ClickableSpiritTalentRating")
                    {
                        foreach (Grid frame_Question in sl.Children.Where((arg) => arg.ClassId.Contains("Question")))
                        {
                            if (frame_Question.ClassId != null && frame_Question.ClassId.Length > 8 &&  aqp_FY.AppraisalQuestionId.ToString() == frame_Question.ClassId.Substring(9))
                            {
                                frame_SpiritTalentGrid = (Grid)frame_Question.Children.First((arg) => arg.ClassId != null && arg.ClassId.Contains("spirit"));
                                break;
                            }
                        }
                    }
                }

                // In this branch every call gives all nine cells the same RGB colour, whatever the
                // section. frame_SpiritTalentGrid is used without a null test, so it must have
                // been found above.
                foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                {
                    if (bv_Header.ClassId == "bv_0_0")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }
                    if (bv_Header.ClassId == "bv_1_0")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }
                    if (bv_Header.ClassId == "bv_2_0")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }

                    if (bv_Header.ClassId == "bv_0_1")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }
                    if (bv_Header.ClassId == "bv_1_1")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }
                    if (bv_Header.ClassId == "bv_2_1")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }

                    if (bv_Header.ClassId == "bv_0_2")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }
                    if (bv_Header.ClassId == "bv_1_2")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }
                    if (bv_Header.ClassId == "bv_2_2")
                    {
                        bv_Header.BackgroundColor = Color.FromRgb(251, 186, 0);
                    }
                }

                // The opacity rules below run only for the Overall Rating section; the colouring
                // above does not depend on the section.
                if (as_Section.Title.EndsWith("Overall Rating"))
                {
                    // Both values are slider answers, picked by QuestionOrder 5 (column) and 8
                    // (row) rather than by title.
                    string s_ManagerChoiceRating = "";
                    string s_OverallAnswer = "";

                    foreach (AppraisalQuestions aqps in l_AppraisalQuestions)
                    {
                        // collect employee answers
                        AppraisalAnswers aa = l_UpdatedAppraisalAnswers.FirstOrDefault(x => x.AppraisalQuestionId == aqps.AppraisalQuestionId);
                        // For every question, sliders or not, the unsaved edit in
                        // l_UpdatedAppraisalAnswers is preferred, with l_AppraisalAnswers as
                        // fallback.
                        if (aa == null)
                        {
                            aa = l_AppraisalAnswers.FirstOrDefault(x => x.AppraisalQuestionId == aqps.AppraisalQuestionId);
                        }


                        if (aqps.QuestionType == "SliderRatingWithNotes" && aqps.QuestionOrder == 5) {
                            // A missing answer or a null AnswerValue leaves the previous value in
                            // place.
                            if (aa != null && aa.AnswerValue != null)
                            {
                                s_OverallAnswer = aa.AnswerValue;
                            }
                        }
                        else if (aqps.QuestionType == "SliderRatingWithNotes" && aqps.QuestionOrder == 8) {
                            if (aa != null && aa.AnswerValue != null)
                            {
                                s_ManagerChoiceRating = aa.AnswerValue;
                            }
                        }

                        // These defaults are checked on every iteration. In manager edit mode an
                        // empty value becomes "1" as soon as any question is processed, and a
                        // later slider answer still overwrites it.
                        if (b_ManagerEdit && s_OverallAnswer.Length == 0)
                        {
                            s_OverallAnswer = "1"; // so the high place gets highlighted as default
                        }

                        if (b_ManagerEdit && s_ManagerChoiceRating.Length == 0)
                        {
                            s_ManagerChoiceRating = "1";
                        }

                        else if (aqps.QuestionType == "SpiritTalentRating")
                        {
                            // first get the question of spiritstalentrating
                            foreach (Grid frame_Question in sl.Children.Where((arg) => arg.ClassId.Contains("Question")))
                            {
                                // This lookup is the else branch of the default check above, so it
                                // runs only on iterations where that default is not applied; the
                                // length guard keeps Substring(9) in range.
                                if (frame_Question.ClassId.Length > 8 && aqps.AppraisalQuestionId.ToString() == frame_Question.ClassId.Substring(9))
                                {
                                    // First throws if no child's ClassId contains "spirit".
                                    frame_SpiritTalentGrid = (Grid)frame_Question.Children.First((arg) => arg.ClassId.Contains("spirit"));
                                    break;
                                }
                            }
                        }
                    }
                    
                    // and now assign the opacity
                    foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                    {
                        // Three-valued scale: s_OverallAnswer picks the column ("1" → 0, "2" → 1,
                        // "3" → 2) and s_ManagerChoiceRating picks the row the same way; a cell is
                        // dimmed if either value points elsewhere. With both defaults of "1" only
                        // bv_0_0 stays at 1, and values outside 1 to 3 dim nothing.
                        if (bv_Header.ClassId == "bv_0_0")
                        {
                            bv_Header.Opacity = new string[] { "2", "3" }.Contains(s_OverallAnswer) || new string[] {"2", "3"}.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }
                        if (bv_Header.ClassId == "bv_1_0")
                        {
                            bv_Header.Opacity = new string[] { "1", "3" }.Contains(s_OverallAnswer) || new string[] { "2", "3" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }
                        if (bv_Header.ClassId == "bv_2_0")
                        {
                            bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_OverallAnswer) || new string[] { "2", "3" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }

                        if (bv_Header.ClassId == "bv_0_1")
                        {
                            // Row 1 is the row kept for a choice of "2".
                            bv_Header.Opacity = new string[] { "2", "3" }.Contains(s_OverallAnswer) || new string[] { "1", "3" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }
                        if (bv_Header.ClassId == "bv_1_1")
                        {
                            bv_Header.Opacity = new string[] { "1", "3" }.Contains(s_OverallAnswer) || new string[] { "1", "3" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }
                        if (bv_Header.ClassId == "bv_2_1")
                        {
                            bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_OverallAnswer) || new string[] { "1", "3" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }

                        if (bv_Header.ClassId == "bv_0_2")
                        {
                            // Row 2 is kept for a choice of "3"; for example, overall "2" with
                            // choice "3" leaves bv_1_2 alone at 1.
                            bv_Header.Opacity = new string[] { "2", "3" }.Contains(s_OverallAnswer) || new string[] { "1", "2" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }
                        if (bv_Header.ClassId == "bv_1_2")
                        {
                            bv_Header.Opacity = new string[] { "1", "3" }.Contains(s_OverallAnswer) || new string[] { "1", "2" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }
                        if (bv_Header.ClassId == "bv_2_2")
                        {
                            bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_OverallAnswer) || new string[] { "1", "2" }.Contains(s_ManagerChoiceRating) ? 0.2 : 1;
                        }
                    }
                }
            }
            else if (DataManager.BrainsOrCoffeeUser)
            {
                // BrainsOrCoffee users refresh the grid only in the section whose title ends with
                // "Overview", and the KPI count takes the place of the star rating.
                if (as_Section.Title.ToString().EndsWith("Overview"))
                {
                    string s_ChoiceSingleAnswer = "";

                    // A ClickableSpiritTalentRating question runs both the grid lookup and the
                    // answer check in one iteration, because the second test is a separate if. The
                    // KPI count must be captured before the clickable question is reached, or the
                    // prefix check compares with the field's earlier value.
                    foreach (AppraisalQuestions aqp in l_AppraisalQuestions)
                    {
                        // collect employee answers
                        if (aqp.QuestionType == "SliderRating" && aqp.Title == "Number of KPIs achieved")
                        {
                            AppraisalAnswers aa = l_UpdatedAppraisalAnswers.FirstOrDefault(x => x.AppraisalQuestionId == aqp.AppraisalQuestionId);
                            if (aa == null)
                            {
                                aa = l_AppraisalAnswers.FirstOrDefault(x => x.AppraisalQuestionId == aqp.AppraisalQuestionId);
                            }

                            // A blank or missing KPI answer clears the shared rating field, which
                            // leaves every cell dimmed in the rating-only view below.
                            if (aa != null && !String.IsNullOrWhiteSpace(aa.AnswerValue))
                            {
                                s_ManagerOverallStarsRating = aa.AnswerValue;
                            }
                            else
                            {
                                s_ManagerOverallStarsRating = "";
                            }
                        }
                        else if (aqp.QuestionType == "SpiritTalentRating" || aqp.QuestionType == "ClickableSpiritTalentRating")
                        {
                            foreach (Grid frame_Prompt in sl.Children.Where((arg) => arg.ClassId.Contains("Question")))
                            {
                                if (frame_Prompt.ClassId != null && frame_Prompt.ClassId.Length > 8 && aqp.AppraisalQuestionId.ToString() == frame_Prompt.ClassId.Substring(9))
                                {
                                    // First throws if the question Grid has no child whose ClassId
                                    // contains "spirit".
                                    frame_SpiritTalentGrid = (Grid)frame_Prompt.Children.First((arg) => arg.ClassId.Contains("spirit"));
                                    break;
                                }
                            }
                        }

                        if (aqp.QuestionType == "ClickableSpiritTalentRating")
                        {
                            AppraisalAnswers aa = l_UpdatedAppraisalAnswers.FirstOrDefault(x => x.AppraisalQuestionId == aqp.AppraisalQuestionId);
                            if (aa == null)
                            {
                                aa = l_AppraisalAnswers.FirstOrDefault(x => x.AppraisalQuestionId == aqp.AppraisalQuestionId);
                            }

                            if (aa != null && !String.IsNullOrWhiteSpace(aa.AnswerValue))
                            {
                                // Kept only if the text before the first hyphen equals the KPI
                                // count, for example "6-Top talent" with a count of "6".
                                if (aa.AnswerValue.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0] == s_ManagerOverallStarsRating)
                                {
                                    s_ChoiceSingleAnswer = aa.AnswerValue;
                                }
                                else
                                {
                                    s_ChoiceSingleAnswer = "";
                                }
                            }
                        }
                    }
                        
                    // With a kept answer, at most one cell is lit: columns follow the KPI count (1
                    // or 2 → 0, 3 to 5 → 1, 6 → 2) and rows follow the label. The grid is used
                    // here without a null test.
                    if (s_ChoiceSingleAnswer.Length > 0)
                    {
                        // and now assign the opacity
                        foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                        {
                            if (bv_Header.ClassId == "bv_0_0")
                            {
                                // Unlike the Spirit rules, these assignments light a cell when it
                                // matches and dim it otherwise. Example: a count of "4" with
                                // "4-Consistent performer" lights bv_1_1 only.
                                bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-New to role", "2-New to role" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_1_0")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Rising star", "4-Rising star", "5-Rising star" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_2_0")
                            {
                                bv_Header.Opacity = new string[] { "6" }.Contains(s_ManagerOverallStarsRating) && new string[] { "6-Top talent" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }

                            if (bv_Header.ClassId == "bv_0_1")
                            {
                                bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Inconsistent performer", "2-Inconsistent performer" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_1_1")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Consistent performer", "4-Consistent performer", "5-Consistent performer" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_2_1")
                            {
                                bv_Header.Opacity = new string[] { "6" }.Contains(s_ManagerOverallStarsRating) && new string[] { "6-Rising star" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }

                            if (bv_Header.ClassId == "bv_0_2")
                            {
                                bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) && new string[] { "1-Underperformer", "2-Underperformer" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_1_2")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) && new string[] { "3-Solid performer", "4-Solid performer", "5-Solid performer" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_2_2")
                            {
                                bv_Header.Opacity = new string[] { "6" }.Contains(s_ManagerOverallStarsRating) && new string[] { "6-Strong performer" }.Contains(s_ChoiceSingleAnswer) ? 1 : 0.2;
                            }
                        }
                    }
                    else
                    {
                        // highlight the guide panels according to the KPI rating only
                        foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                        {
                            if (bv_Header.ClassId == "bv_0_0")
                            {
                                // In the rating-only view the whole column for the KPI count is
                                // lit, so "3", "4" or "5" lights bv_1_0, bv_1_1 and bv_1_2. A
                                // blank count or one outside 1 to 6 lights nothing, so all nine
                                // cells end at 0.2 and are disabled below.
                                bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_1_0")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_2_0")
                            {
                                bv_Header.Opacity = new string[] { "6" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }

                            if (bv_Header.ClassId == "bv_0_1")
                            {
                                bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_1_1")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_2_1")
                            {
                                bv_Header.Opacity = new string[] { "6" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }

                            if (bv_Header.ClassId == "bv_0_2")
                            {
                                bv_Header.Opacity = new string[] { "1", "2" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_1_2")
                            {
                                bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }
                            if (bv_Header.ClassId == "bv_2_2")
                            {
                                bv_Header.Opacity = new string[] { "6" }.Contains(s_ManagerOverallStarsRating) ? 1 : 0.2;
                            }
                        }

                        // disable the dimmed boxes
                        foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                        {
                            // Leaves only the lit column clickable; when no cell is lit, none can
                            // be tapped.
                            if (bv_Header.Opacity < 1)
                            {
                                bv_Header.IsEnabled = false;
                            }
                            else
                            {
                                bv_Header.IsEnabled = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Default rules: the first Choice or ChoiceTrending question names, in its
                // semicolon-separated QuestionParameters, the ResultSetLabel of the questions
                // whose answers drive the grid.
                AppraisalQuestions aq_Rating = l_AppraisalQuestions.FirstOrDefault((arg) => arg.QuestionType == "ChoiceTrending" || arg.QuestionType == "Choice");
                if (aq_Rating != null) // sometimes doesn't exist if things are misconfigured on the server, in which case it doesn't do anything
                {
                    string s_Invert = "";
                    string s_StoreAnswer_F = "";
                    string s_StoreAnswer_FY = "";               

                    // Empty entries are dropped and index 1 is read below, so the parameters need
                    // at least two non-empty entries; for example "a;;b" gives { "a", "b" } and
                    // selects label "b".
                    string[] s_R = aq_Rating.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    // Answers are taken in list order: the first one found sets s_Invert (column)
                    // and each later one replaces s_StoreAnswer_F (row). Answers "4", "2", "5"
                    // give s_Invert "4" and s_StoreAnswer_F "5". An empty first value leaves
                    // s_Invert open for the next answer.
                    foreach (AppraisalQuestions aqp_F in l_AppraisalQuestions.Where((arg) => arg.ResultSetLabel == s_R[1]))
                    {
                        AppraisalAnswers aa_Rating = null;

                        // The Employee and Manager targets use the same lookup; a Target
                        // containing neither leaves aa_Rating null, so that question adds nothing.
                        if (aq_Rating.Target.Contains("Employee"))
                        {
                            aa_Rating = l_UpdatedAppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aqp_F.AppraisalQuestionId);
                            if (aa_Rating == null)
                            {
                                aa_Rating = l_AppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aqp_F.AppraisalQuestionId);
                            }
                        }
                        else if (aq_Rating.Target.Contains("Manager"))
                        {
                            aa_Rating = l_UpdatedAppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aqp_F.AppraisalQuestionId);
                            if (aa_Rating == null)
                            {
                                aa_Rating = l_AppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aqp_F.AppraisalQuestionId);
                            }
                        }

                        if (aa_Rating != null)
                        {
                            if (s_Invert == "")
                            {
                                s_Invert = aa_Rating.AnswerValue;
                            }
                            else
                            {
                                s_StoreAnswer_F = aa_Rating.AnswerValue;
                            }
                        }
                    }

                    // This second pass finds the grid and fills in the rating if the first pass
                    // found none. Once the grid is known, it repaints the grid at the end of each
                    // iteration.
                    foreach (AppraisalQuestions aqp_FY in l_AppraisalQuestions)
                    {
                        // first get the spiritstalentrating and find its grid
                        if (aqp_FY.QuestionType == "SpiritTalentRating" || aqp_FY.QuestionType == "ClickableSpiritTalentRating")
                        {
                            foreach (Grid frame_Prompt in sl.Children.Where((arg) => arg.ClassId.Contains("Question")))
                            {
                                // Substring(9) has no length guard here, so ClassIds containing
                                // "Question" must be at least nine characters long.
                                if (frame_Prompt.ClassId != null && aqp_FY.AppraisalQuestionId.ToString() == frame_Prompt.ClassId.Substring(9))
                                {
                                    frame_SpiritTalentGrid = (Grid)frame_Prompt.Children.First((arg) => arg.ClassId.Contains("spirit"));
                                    break;
                                }
                            }

                            // Same fallback as the full-year rules. When the result-set questions
                            // gave no rating, the spirit question's QuestionParameters is read as
                            // the overall rating question's id. "0" is used when that question has
                            // no answer.
                            if (String.IsNullOrWhiteSpace(s_Invert))
                            {
                                int i_OverallRatingQuestionId = 0;
                                int.TryParse(aqp_FY.QuestionParameters, out i_OverallRatingQuestionId);

                                if (i_OverallRatingQuestionId > 0 && l_AppraisalQuestions.Count((arg) => arg.AppraisalQuestionId == i_OverallRatingQuestionId) == 1)
                                {
                                    AppraisalAnswers aa_OverallRatingAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == i_OverallRatingQuestionId);
                                    if (aa_OverallRatingAnswer == null)
                                    {
                                        aa_OverallRatingAnswer = l_AppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == i_OverallRatingQuestionId);
                                    }
                                            
                                    
                                    if (aa_OverallRatingAnswer != null)
                                    {
                                        s_Invert = aa_OverallRatingAnswer.AnswerValue;
                                    }
                                    else
                                    {
                                        s_Invert = "0";
                                    }
                                }                    

                                // The shared field is only updated on this fallback path;
                                // otherwise it keeps its earlier value until the blank check after
                                // painting.
                                s_ManagerOverallStarsRating = s_Invert;

                                if (aqp_FY.QuestionType == "ClickableSpiritTalentRating")
                                {
                                    AppraisalAnswers aa_Answer = l_UpdatedAppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
                                    if (aa_Answer == null)
                                    {
                                        aa_Answer = l_AppraisalAnswers.FirstOrDefault((arg) => arg.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
                                    }
                                    // As a last resort, takes the first stored answer whose
                                    // QuestionType matches this question's type, whichever
                                    // question it belongs to.
                                    if (aa_Answer == null)
                                    {
                                        aa_Answer = l_AppraisalAnswers.FirstOrDefault((arg) => arg.QuestionType == aqp_FY.QuestionType);
                                    }

                                    if (aa_Answer != null && aa_Answer.AnswerValue.Length > 0)
                                    {
                                        if (aa_Answer.AnswerValue.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries)[0] == s_ManagerOverallStarsRating)
                                        {
                                            s_StoreAnswer_FY = aa_Answer.AnswerValue;
                                        }
                                        else
                                        {
                                            s_StoreAnswer_FY = "";
                                        }
                                    }
                                }
                            }
                        }

                        // Painting needs the grid; before it is found, an iteration only gathers
                        // values.
                        if (frame_SpiritTalentGrid != null)
                        {
                            // and now assign the opacity
                            foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                            {
                                // The column comes from s_Invert (1 or 2 → 0, 3 → 1, 4 or 5 → 2)
                                // and the row from s_StoreAnswer_F (4 or 5 → row 0, 3 → row 1, 1
                                // or 2 → row 2). A cell is dimmed if either value rules it out.
                                // Example: s_Invert "4" with s_StoreAnswer_F "5" leaves only
                                // bv_2_0 at 1.
                                if (bv_Header.ClassId == "bv_0_0")
                                {
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_Invert) || new string[] { "1", "2", "3" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_Invert) || new string[] { "1", "2", "3" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_0")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_Invert) || new string[] { "1", "2", "3" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }

                                if (bv_Header.ClassId == "bv_0_1")
                                {
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_Invert) || new string[] { "1", "2", "4", "5" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_1")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_Invert) || new string[] { "1", "2", "4", "5" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_1")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_Invert) || new string[] { "1", "2", "4", "5" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }

                                if (bv_Header.ClassId == "bv_0_2")
                                {
                                    // Row 2 is the row left bright by a row value of 1 or 2; an
                                    // empty s_StoreAnswer_F, as when only one answer was found,
                                    // dims no row.
                                    bv_Header.Opacity = new string[] { "3", "4", "5" }.Contains(s_Invert) || new string[] { "3", "4", "5" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_1_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "4", "5" }.Contains(s_Invert) || new string[] { "3", "4", "5" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }
                                if (bv_Header.ClassId == "bv_2_2")
                                {
                                    bv_Header.Opacity = new string[] { "1", "2", "3" }.Contains(s_Invert) || new string[] { "3", "4", "5" }.Contains(s_StoreAnswer_F) ? 0.2 : 1;
                                }
                            }

                            // Gives the field a rating for the write-back below when it is still
                            // blank.
                            if (String.IsNullOrWhiteSpace(s_ManagerOverallStarsRating))
                            {
                                s_ManagerOverallStarsRating = s_Invert;
                            }
                        }
                    }
                }
                {
                    // This block follows the if on aq_Rating rather than belonging to it, so it
                    // runs even when no Choice question exists; it rebuilds the saved rating text
                    // from the grid.
                    string ss_rating = "";

                    // Without a grid nothing is written back.
                    if (frame_SpiritTalentGrid != null)
                    {
                        // Takes the first cell in child order that is fully opaque, so when all
                        // nine are bright, the first child wins. If none is at 1, ss_rating stays
                        // empty and that empty value is still saved.
                        foreach (BoxView bv_Header in frame_SpiritTalentGrid.Children.Where((arg) => arg.ClassId.Length > 2 && arg.ClassId.Substring(0, 2) == "bv"))
                        {
                            if (bv_Header.Opacity == 1)
                            {
                                // The label with ClassId "bv_Rating" is searched among the
                                // children of the cell's parent Grid, and First throws if there is
                                // none. The saved text is "<rating>-<label text>", the form that
                                // the prefix checks split at the first hyphen.
                                Label lb_Rating = (Label)((Grid)bv_Header.Parent).Children.First((arg) => arg.ClassId != null && arg.ClassId == "bv_Rating"); ;
                                ss_rating = s_ManagerOverallStarsRating + "-" + lb_Rating.Text;
                                break;
                            }
                        }

                        // First throws InvalidOperationException when no StarRating or Choice
                        // question exists; this question's answer receives ss_rating.
                        AppraisalQuestions aq_RatingQuestion = l_AppraisalQuestions.First((x) => x.QuestionType == "StarRating" || x.QuestionType == "Choice");

                        // The manager and employee paths are independent; when both edit flags are
                        // set, each runs and may pass an answer to
                        // AddToUpdateAppraisalAnswersList.
                        if (b_ManagerEdit)
                        {
                            AppraisalAnswers aa_Rating = l_UpdatedAppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId);
                            if (aa_Rating == null)
                            {
                                aa_Rating = l_AppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId);
                            }

                            // A new answer is created only for questions whose Target contains
                            // "Manager"; an existing one is updated whatever its Target.
                            if (aa_Rating == null)
                            {
                                if (aq_RatingQuestion.Target.Contains("Manager"))
                                {
                                    // A new answer starts with id 0, empty comments and
                                    // AnswerOveridden 0, and is tied to the assignment's manager
                                    // answer id.
                                    aa_Rating = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq_RatingQuestion.AppraisalQuestionId, MultiUserId = aav_Assign.ManagerAnswerMuid, Comments = "", AnswerOveridden = 0 };
                                }
                            }

                            if (aa_Rating != null)
                            {
                                aa_Rating.AnswerValue = ss_rating;
                                AddToUpdateAppraisalAnswersList(aa_Rating);
                            }
                        }
                        if (b_EmployeeEdit)
                        {
                            // The employee path does nothing unless the question targets the
                            // employee; then it always ends with an answer, creating one for the
                            // assignment's employee id if needed.
                            if (aq_RatingQuestion.Target.Contains("Employee"))
                            {
                                AppraisalAnswers aa_Rating = l_UpdatedAppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId);
                                if (aa_Rating == null)
                                {
                                    aa_Rating = l_AppraisalAnswers.FirstOrDefault((x) => x.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId);
                                }

                                if (aa_Rating == null)
                                {
                                    aa_Rating = new AppraisalAnswers { AppraisalAnswerId = 0, AppraisalAssignId = aav_Assign.AppraisalAssignId, AppraisalQuestionId = aq_RatingQuestion.AppraisalQuestionId, MultiUserId = aav_Assign.EmployeeMultiUserId, Comments = "", AnswerOveridden = 0 };
                                }

                                // ss_rating is written even when empty, replacing any earlier
                                // value.
                                aa_Rating.AnswerValue = ss_rating;
                                AddToUpdateAppraisalAnswersList(aa_Rating);
                            }
                        }
                    }
                }
            }
        }
    }
}

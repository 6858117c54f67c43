using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Cache;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        private void UpdateNumberRatingAverage(AppraisalQuestions aq, AppraisalAnswers aa_EmpRating, AppraisalAnswers aa_ManRating)
            {
                var s_AdjustedParameters = aq.QuestionParameters;
                if (s_AdjustedParameters.StartsWith("DescriptionInPopup:true;")) {
                    // Drops the 24-character "DescriptionInPopup:true;" prefix so that the
                    // parameter list used below always begins with the option entries.
                    s_AdjustedParameters = s_AdjustedParameters.Substring(24);
                }

                string[] sa_Parameters;
                sa_Parameters = s_AdjustedParameters.Split(new char[] { Convert.ToChar(";") },StringSplitOptions.RemoveEmptyEntries);
                string[] sa_NumberRatings;
                // The last ';' segment holds the comma-separated question ids that feed this
                // rating, plus any "StartingNo" entry. For example, "StartingNo=1,101,102" gives
                // two source questions, 101 and 102.
                sa_NumberRatings = sa_Parameters.Last().Split(new char[] { Convert.ToChar(",") }, StringSplitOptions.RemoveEmptyEntries);
                List<int> li_EmpAnswers = new List<int>();
                List<int> li_ManAnswers = new List<int>();
                int i_Options = 0;

                List<string> l_Options = new List<string>();

                // l_Options counts the source question ids. Further down, the average is written
                // back only when every one of them produced an answer.
                foreach (var item in sa_NumberRatings)
                {
                    if (!item.StartsWith("StartingNo"))
                    {
                        l_Options.Add(item);
                    }
                }

                List<string> l_TempComplexOptions = new List<string>();
                if(l_Options.Count > 0)
                {
                    foreach (var aq_NR in l_AppraisalQuestions)
                    {
                        //Now go through the numbers and get average 
                        if (sa_NumberRatings.Contains(aq_NR.AppraisalQuestionId.ToString())) //question id defined as number
                        {
                            // Edits queued in this session take priority over the loaded answers,
                            // so the average follows taps that have not been saved yet.
                            var aa_EmployeeNumberAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            if (aa_EmployeeNumberAnswer == null)
                            {
                                aa_EmployeeNumberAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            }
                            var i_addEmp = 0;
                            if (aa_EmployeeNumberAnswer != null)
                            {
                                // A missing or non-numeric answer counts as 0. This pulls the
                                // average down instead of being skipped. For example, answers 4
                                // and missing average to 2.
                                Int32.TryParse(aa_EmployeeNumberAnswer.AnswerValue, out i_addEmp);
                            }
                            li_EmpAnswers.Add(i_addEmp);

                            // Any user other than the employee counts as the manager here. The
                            // first such answer found is the one used.
                            var aa_ManagerNumberAnswer = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                            if (aa_ManagerNumberAnswer == null)
                            {
                                aa_ManagerNumberAnswer = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq_NR.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                            }

                            var i_addMan = 0;
                            if (aa_ManagerNumberAnswer != null)
                            {
                                Int32.TryParse(aa_ManagerNumberAnswer.AnswerValue, out i_addMan);
                            }
                            li_ManAnswers.Add(i_addMan);

                            // The button count is the largest "Option" count among the source
                            // questions. The buttons are then built from this question's own first
                            // i_Options parameter segments, so this question needs at least that
                            // many segments.
                            l_TempComplexOptions = aq_NR.QuestionParameters.Split(new char[] { Convert.ToChar(";") }, StringSplitOptions.RemoveEmptyEntries).Where(w => w.StartsWith("Option")).ToList();
                            var i_OptionsCheck = l_TempComplexOptions.Count();

                            if (i_OptionsCheck > i_Options)
                            {
                                i_Options = i_OptionsCheck;
                            }
                        }

                    }
                }


                double dEmpNumberAverage = 0;
                double dManNumberAverage = 0;
                if (li_EmpAnswers.Count > 0)
                {
                    // Math.Round uses banker's rounding by default. An average of 2.5 gives 2 and
                    // 3.5 gives 4.
                    dEmpNumberAverage = Math.Round(li_EmpAnswers.Average());
                }
                if (li_ManAnswers.Count > 0)
                {
                    dManNumberAverage = Math.Round(li_ManAnswers.Average());
                }


                // The buttons and layout are built only on the first call. Later calls reuse the
                // same buttons and only change the values and selection.
                if (sp_EmpNumbersAvg.Children.Count == 0)
                {
                    for (int i = 0; i < i_Options; i++)
                    {
                        string options = "";
                        string NumberBg = "";
                        string NumberDescription = "";
                        string[] sa_AdditionalOptionParams = sa_Parameters[i].Split(new char[] { Convert.ToChar(",") }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string a_param in sa_AdditionalOptionParams)
                        {
                            // The value is everything after the first '=', so "Desc=a=b" gives
                            // "a=b". Entries with no '=' are ignored.
                            if (a_param.Contains("="))
                            {
                                var s_label = a_param.Substring(0, a_param.IndexOf('='));
                                var s_val = a_param.Substring(a_param.IndexOf('=') + 1);

                                switch (s_label)
                                {
                                    case "Content":
                                    case "Option:Content":
                                        options = s_val;
                                        break;
                                    case "Bg":
                                        NumberBg = s_val;
                                        break;
                                    case "Desc":
                                    case "Desc=":
                                        NumberDescription = s_val;
                                        break;                                
                                    default:
                                        break;
                                }
                            }

                        }


                        var btn_EmpNum = new Button()
                        {
                            ClassId = "imgEmpNumberAvg" + aq.AppraisalQuestionId.ToString() + "_" + options,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HeightRequest = 50,
                            WidthRequest = 50,
                            BorderRadius = (50 / 2),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = Color.FromHex("#C0C0C0"),
                            Text = options,
                            TextColor = Color.White,
                            FontSize = 12,
                            AutomationId = NumberBg
                        };

                        // The handler captures aa_EmpRating. Once it is created here, later taps
                        // on any button of this question update the same object instead of
                        // creating a new one.
                        btn_EmpNum.Clicked += ((sender, e) => 
                        {
                            StackLayout sp = (StackLayout)btn_EmpNum.Parent;
                            // Taps are ignored unless the employee is the one editing. This stops
                            // anyone from changing the other side's row.
                            if (b_EmployeeEdit == true)
                            {
                                // Every button is reset to grey first, so that only the tapped
                                // button shows its colour.
                                foreach (var v in sp.Children)
                                {
                                    ((Button)v).BackgroundColor = Color.FromHex("#C0C0C0");
                                }
                                // Color.FromHex needs a valid hex string. An option with no "Bg"
                                // entry leaves NumberBg empty.
                                btn_EmpNum.BackgroundColor = Color.FromHex(NumberBg);
                                lbl_EmpNumberDesc.Text = NumberDescription;
                                if (aa_EmpRating == null)
                                {
                                    aa_EmpRating = new AppraisalAnswers()
                                    {
                                        AppraisalAnswerId = 0,
                                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                                        AppraisalQuestionId = aq.AppraisalQuestionId,
                                        Comments = "",
                                        MultiUserId = aav_Assign.EmployeeMultiUserId
                                    };
                                }
                                // Marking the answer as overridden makes later recalculations keep
                                // the tapped value instead of the computed average.
                                aa_EmpRating.AnswerOveridden = 1;
                                aa_EmpRating.AnswerValue = btn_EmpNum.ClassId.Substring(btn_EmpNum.ClassId.IndexOf("_") + 1);
                                AddToUpdateAppraisalAnswersList(aa_EmpRating);

                                CheckTalentRatingParamsAndUpdate();
                            }
                        });
                        sp_EmpNumbersAvg.Children.Add(btn_EmpNum);

                        var btn_ManNum = new Button()
                        {
                            ClassId = "imgManNumberAvg" + aq.AppraisalQuestionId.ToString() + "_" + options,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            HeightRequest = 50,
                            WidthRequest = 50,
                            BorderRadius = (50 / 2),
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            BackgroundColor = Color.FromHex("#C0C0C0"),
                            Text = options,
                            TextColor = Color.White,
                            FontSize = 12,
                            AutomationId = NumberBg
                        };
                        btn_ManNum.Clicked += ((sender, ea) =>
                        {
                            StackLayout sp = (StackLayout)btn_ManNum.Parent;
                            if (b_ManagerEdit == true)
                            {
                                foreach (var v in sp.Children)
                                {
                                    ((Button)v).BackgroundColor = Color.FromHex("#C0C0C0");
                                }
                                btn_ManNum.BackgroundColor = Color.FromHex(NumberBg);
                                lbl_ManNumberDesc.Text = NumberDescription;
                                if (aa_ManRating == null)
                                {
                                    aa_ManRating = new AppraisalAnswers()
                                    {
                                        AppraisalAnswerId = 0,
                                        AppraisalAssignId = aav_Assign.AppraisalAssignId,
                                        AppraisalQuestionId = aq.AppraisalQuestionId,
                                        Comments = "",
                                        MultiUserId = aav_Assign.ManagerAnswerMuid
                                    };
                                }
                                aa_ManRating.AnswerOveridden = 1;
                                aa_ManRating.AnswerValue = btn_ManNum.ClassId.Substring(btn_ManNum.ClassId.IndexOf("_") +1);
                                AddToUpdateAppraisalAnswersList(aa_ManRating);

                                CheckTalentRatingParamsAndUpdate();
                            }
                        });          
                        sp_ManNumbersAvg.Children.Add(btn_ManNum);
                    }


                    // Target decides which rows are shown. Buttons are created for both sides
                    // regardless, so a hidden row still has its children.
                    if (aq.Target.Contains("Employee"))
                    {
                        g_EmployeeNumberRatingAvg.Children.Add(lbl_EmpNumberRating);
                        sp_EmpNumberAvgContainer.Children.Add(sp_EmpNumbersAvg);
                        sp_EmpNumberAvgContainer.Children.Add(lbl_EmpNumberDesc);
                        g_EmployeeNumberRatingAvg.Children.Add(sp_EmpNumberAvgContainer, 1, 0);
                        sl.Children.Add(g_EmployeeNumberRatingAvg);
                    }
                    if (aq.Target.Contains("Manager"))
                    {
                        g_ManagerNumberRatingAvg.Children.Add(lbl_ManNumberRating);
                        sp_ManNumberAvgContainer.Children.Add(sp_ManNumbersAvg);
                        sp_ManNumberAvgContainer.Children.Add(lbl_ManNumberDesc);
                        g_ManagerNumberRatingAvg.Children.Add(sp_ManNumberAvgContainer, 1, 0);
                        sl.Children.Add(g_ManagerNumberRatingAvg);
                    }
                }


                double numberSingle = 0;
                double numberSingle1 = 0;
                double dEmpNumberAverageAdjusted = dEmpNumberAverage;
                double dManNumberAverageAdjusted = dManNumberAverage;


                var aa_EmployeeOverridenNumberValue = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                if (aa_EmployeeOverridenNumberValue == null)
                {
                    aa_EmployeeOverridenNumberValue = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                }
                // An overridden answer wins over the computed average. If there are no source
                // questions and no override, the value shown is 0.
                if (aa_EmployeeOverridenNumberValue != null && aa_EmployeeOverridenNumberValue.AnswerOveridden.HasValue &&  aa_EmployeeOverridenNumberValue.AnswerOveridden.Value == 1)
                {
                    Double.TryParse(aa_EmployeeOverridenNumberValue.AnswerValue, out numberSingle);
                }
                else if (li_EmpAnswers.Count > 0)
                {
                    numberSingle = dEmpNumberAverage;
                }
                else
                {
                    numberSingle = 0;
                }

                var aa_ManagerOverridenNumberValue = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                if (aa_ManagerOverridenNumberValue == null)
                {
                    aa_ManagerOverridenNumberValue = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId != aav_Assign.EmployeeMultiUserId);
                }
                if (aa_ManagerOverridenNumberValue != null && aa_ManagerOverridenNumberValue.AnswerOveridden.HasValue && aa_ManagerOverridenNumberValue.AnswerOveridden.Value == 1)
                {
                    Double.TryParse(aa_ManagerOverridenNumberValue.AnswerValue, out numberSingle1);
                }
                else if (li_ManAnswers.Count > 0)
                {
                    numberSingle1 = dManNumberAverage;
                }
                else
                {
                    numberSingle1 = 0;
                }
                dEmpNumberAverageAdjusted = numberSingle;
                dManNumberAverageAdjusted = numberSingle1;

                if (b_EmployeeEdit) // Employee is updating the question, so the "Answer" should be the employee's
                {
                    // The stored answer is replaced by the average only when every listed source
                    // question added a value. A partial set leaves it as it is.
                    if (li_EmpAnswers.Count == l_Options.Count)
                    {
                        // Compared as strings: a stored "3.0" differs from the average's "3", so
                        // it gets rewritten.
                        if(aa_EmployeeOverridenNumberValue != null  && aa_EmployeeOverridenNumberValue.AnswerValue != dEmpNumberAverageAdjusted.ToString())  
                        {
                            aa_EmployeeOverridenNumberValue.AnswerValue = dEmpNumberAverageAdjusted.ToString();
                        } 
                    }
                }
                else if (b_ManagerEdit) // Manager is updating the question, so the "Answer" should be managers
                {
                    if (li_ManAnswers.Count == l_Options.Count)
                    {
                        if (aa_ManagerOverridenNumberValue != null && aa_ManagerOverridenNumberValue.AnswerValue != dManNumberAverageAdjusted.ToString())
                        {
                            aa_ManagerOverridenNumberValue.AnswerValue = dManNumberAverageAdjusted.ToString();
                        }
                    }
                }




                // Each recalculation queues the editing side's answer again, creating it with
                // AnswerOveridden 0 if it does not exist yet. AddToUpdateAppraisalAnswersList
                // takes care of repeated entries.
                if (b_EmployeeEdit)
                {
                    if (aa_EmpRating == null)
                    {
                        aa_EmpRating = new AppraisalAnswers()
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            MultiUserId = aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                    aa_EmpRating.AnswerValue = dEmpNumberAverageAdjusted.ToString();
                    AddToUpdateAppraisalAnswersList(aa_EmpRating);

                }
                if (b_ManagerEdit)
                {
                    if (aa_ManRating == null)
                    {
                        aa_ManRating = new AppraisalAnswers()
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            MultiUserId = aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                    }
                    aa_ManRating.AnswerValue = dManNumberAverageAdjusted.ToString();
                    AddToUpdateAppraisalAnswersList(aa_ManRating);
                }
                // The values are passed as text so that they match button option content. A
                // fractional override such as "2.5" would match no button.
                SetNumberRatingSources(aq, sp_EmpNumbersAvg, sp_ManNumbersAvg, dEmpNumberAverageAdjusted.ToString(), dManNumberAverageAdjusted.ToString(), l_TempComplexOptions);


                CheckTalentRatingParamsAndUpdate();
            }

        /// <summary>
        /// This first merges the queued edits into the loaded answers, matching them by question
        /// and user.
        /// </summary>
        private async Task DrawPage(int i_Section)
            {

                foreach (var aq in l_UpdatedAppraisalAnswers)
                {
                    // A match overwrites only the value and the override flag, so the loaded
                    // answer keeps its id and comments. With no match, the queued object itself is
                    // added.
                    var answerToUpd = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aq.MultiUserId);
                        if(answerToUpd != null)
                        {
                            answerToUpd.AnswerValue = aq.AnswerValue;
                            answerToUpd.AnswerOveridden = aq.AnswerOveridden;
                        }
                        else
                        {                
                            l_AppraisalAnswers.Add(aq);
                        }                    
                }
            }    
    }
}

/*
 * Works out the employee and manager star values shown for a star-rating-average question and
 * draws them as two rows of tappable star images. The value comes from the questions listed in the
 * question's parameters or, if that list is empty, from its single linked question. Each answer
 * lookup checks the page's pending edits in l_UpdatedAppraisalAnswers before the loaded
 * l_AppraisalAnswers, so unsaved taps count. An answer marked as overridden replaces the computed
 * average. Sides the user may edit have the result written back through
 * AddToUpdateAppraisalAnswersList. The stars are then redrawn by SetStarRatingSources, and the
 * pair of values is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Class to define the primary Appraisals pane of the app
    /// </summary>
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Method to update the avg star rating scroller based on the seleted star set
        /// </summary>
        /// <param name="aq">AppraisalQuestions</param>
        /// <param name="aa_Employee">AppraisalAnswers</param>
        /// <param name="aa_Manager">AppraisalAnswers</param>
        private KeyValuePair<double,double> UpdateStarRatingAverage(AppraisalQuestions aq, AppraisalAnswers aa_Employee, AppraisalAnswers aa_Manager)
        {
            // QuestionParameters holds comma-separated ids of the questions being averaged, and
            // empty entries are dropped, so "12,15,,20" gives ["12","15","20"].
            List<string> l_QuestionIds = aq.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            string starPic1 = "Bravatec.Xamarin.Shell.Images.Star1.png";
            string starPic2 = "Bravatec.Xamarin.Shell.Images.Star2.png";

            List<int> l_Employee = new List<int>();
            List<int> l_Manager = new List<int>();

            //check for text string that can't convert to int
            foreach (string s in l_QuestionIds)
            {
                // If any entry parses to zero (non-numeric text or a literal "0"), the whole list
                // is emptied, so "12,abc" sends control to the single linked-question branch
                // instead.
                int iError = 0;
                int.TryParse(s, out iError);

                if (iError == 0)
                {
                    l_QuestionIds.Clear();
                    break;
                }
            }

            // iStars becomes the number of images in each row, the highest star count found; if
            // nothing sets it, the rows stay empty.
            int iStars = 0;

            if (l_QuestionIds.Count > 0)
            {
                //get the highest star rating related question
                foreach (AppraisalQuestions aqp in l_AppraisalQuestions)
                {
                    AppraisalAnswers answerEmployee = null;
                    AppraisalAnswers answerManager = null;

                    //Check the employee and manager answers to look for updates
                    answerEmployee = l_UpdatedAppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aqp.AppraisalQuestionId && o.MultiUserId == aav_Assign.EmployeeMultiUserId);
                    if (answerEmployee == null)
                    {
                        answerEmployee = l_AppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aqp.AppraisalQuestionId && o.MultiUserId == aav_Assign.EmployeeMultiUserId);
                    }

                    answerManager = l_UpdatedAppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aqp.AppraisalQuestionId && o.MultiUserId == aav_Assign.ManagerAnswerMuid);
                    if (answerManager == null)
                    {
                        answerManager = l_AppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aqp.AppraisalQuestionId && o.MultiUserId == aav_Assign.ManagerAnswerMuid);
                    }

                    if (l_QuestionIds.Contains(aqp.AppraisalQuestionId.ToString()))
                    {
                        int iEmployeeStars = 0;

                        // The type check reads the linked question aqp, so each linked answer is
                        // parsed according to its own type.
                        if (!aqp.QuestionType.Contains("PlusText"))
                        {
                            if (answerEmployee != null)
                            {
                                int.TryParse(answerEmployee.AnswerValue, out iEmployeeStars);
                            }

                            // An unanswered linked question still adds 0, so it counts toward the
                            // average like a real zero-star answer.
                            l_Employee.Add(iEmployeeStars);
                        }
                        else
                        {
                            //check for combo text/stars in answer
                            if (answerEmployee != null && answerEmployee.AnswerValue.Contains("¬"))
                            {
                                // For a combined answer such as "4¬some text", only the text
                                // before the first "¬" is parsed, giving 4.
                                int.TryParse(answerEmployee.AnswerValue.Substring(0, answerEmployee.AnswerValue.IndexOf('¬')), out iEmployeeStars);
                                l_Employee.Add(iEmployeeStars);
                            }
                            else
                            {
                                // Without a "¬" the whole value is parsed; a null or non-numeric
                                // value leaves iEmployeeStars at 0.
                                int.TryParse(answerEmployee != null ? answerEmployee.AnswerValue : null, out iEmployeeStars);
                                l_Employee.Add(iEmployeeStars);
                            }
                        }

                        int iManagerStars = 0;

                        if (answerManager != null)
                        {
                            // Only the stars before a "¬" are read, as on the employee side.
                            int.TryParse((answerManager.AnswerValue ?? "").Split('¬')[0], out iManagerStars);
                        }

                        // The manager list also gets one entry per linked question, so both lists
                        // have the same length in this branch.
                        l_Manager.Add(iManagerStars);

                        int iTest = 0;
                        // A plain number in a linked question's parameters is its star count, and
                        // the largest one sets the row length; linked questions with 5 and 10
                        // stars give 10 images.
                        if (int.TryParse(aqp.QuestionParameters, out iTest))
                        {
                            if (iTest > iStars)
                            {
                                iStars = iTest;
                            }
                        }
                        else if (aqp.QuestionType.Contains("StarRatingAverage"))
                        {
                            //get the highest star of its nested stars
                            List<string> l_StarRatingQuestionIds = aqp.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                            if (l_StarRatingQuestionIds.Count > 0)
                            {
                                foreach (AppraisalQuestions aq_Temp in l_AppraisalQuestions)
                                {
                                    if (l_StarRatingQuestionIds.Contains(aq_Temp.AppraisalQuestionId.ToString()))
                                    {
                                        if (int.TryParse(aq_Temp.QuestionParameters, out iTest))
                                        {
                                            if (iTest > iStars)
                                            {
                                                iStars = iTest;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //not linked questions to check, so make it a 5 star
            else if (aq.LinkedQuestionId != null)
            {
                int iTest = 0;
                if (int.TryParse(l_AppraisalQuestions.FirstOrDefault(o => o.AppraisalQuestionId == aq.LinkedQuestionId).QuestionParameters, out iTest))
                {
                    if (iTest > iStars)
                    {
                        iStars = iTest;
                    }
                }
                else
                {
                    iStars = 5;
                }
                // aa_LinkedEmployeeAnswer and aa_LinkedManagerAnswer are read from the page, not
                // from the arguments, and each side adds at most one value in this branch.
                if (aa_LinkedEmployeeAnswer != null)
                {
                    int iEmployeeStars = 0;
                    int.TryParse(aa_LinkedEmployeeAnswer.AnswerValue, out iEmployeeStars);
                    l_Employee.Add(iEmployeeStars);
                }
                if (aa_LinkedManagerAnswer != null)
                {
                    int iManagerStars = 0;
                    int.TryParse(aa_LinkedManagerAnswer.AnswerValue, out iManagerStars);
                    l_Manager.Add(iManagerStars);
                }
            }

            // The image pair is picked by user and branding checks in order, so only the first
            // match applies; with none, Star1 and Star2 are used.
            if (DataManager.SpiritUser == true)
            {
                starPic1 = "Bravatec.Xamarin.Shell.Images.spiritstar.png";
                starPic2 = "Bravatec.Xamarin.Shell.Images.spiritstar2.png";
            }
            else if (DataManager.Options.BrandingName == "pritedex" || DataManager.MultiUser.MultiId == 29712)
            {
                starPic1 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png";
                starPic2 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png";
            }
            else if (DataManager.Options.BrandingName == "TordetroAcademy" || DataManager.MultiUser.MultiId == 15990)
            {
                starPic1 = "Bravatec.Xamarin.Shell.Images.TordetroStar1.png";
                starPic2 = "Bravatec.Xamarin.Shell.Images.TordetroStar2.png";
            }

            // The rows are only built while empty, so later calls reuse the existing images and
            // only their sources change; the star count seen on the first call stays fixed.
            if (sp_EmpStarsAvg.Children.Count == 0)
            {
                for (int i = 0; i < iStars; i++)
                {
                    // The ClassId ends in "_" and the 1-based position, which the tap handler
                    // reads back; "imgEmpStarAvg42_3" yields "3".
                    Image img_EmpAvg = new Image() { ClassId = "imgEmpStarAvg" + aq.AppraisalQuestionId + "_" + (i + 1), Source = ImageSource.FromResource(starPic1) };
                    // A scroller narrower than 325 or a UWP device gets a fixed image height of
                    // 35.
                    if (sv_AppraialsScroller.Width < 325 || Device.RuntimePlatform == Device.UWP)
                    {
                        img_EmpAvg.HeightRequest = 35;
                    }
                    img_EmpAvg.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((sender) =>
                    {
                        // A tap stores the tapped position as the employee answer and marks it
                        // overridden, so the override check below uses it in place of the computed
                        // average.
                        if (aa_Employee != null)
                        {
                            aa_Employee.AnswerValue = img_EmpAvg.ClassId.Substring(img_EmpAvg.ClassId.LastIndexOf('_') + 1);
                            aa_Employee.AnswerOveridden = 1;
                            AddToUpdateAppraisalAnswersList(aa_Employee);
                        }
                        // Recomputes the drawn averages at once, each through its own rows, so the
                        // stars and the recorded average follow the tap.
                        a_StarAverages?.Invoke();
                    }) });
                    sp_EmpStarsAvg.Children.Add(img_EmpAvg);

                    Image img_ManAvg = new Image() { ClassId = "imgManStarAvg" + aq.AppraisalQuestionId + "_" + (i + 1), Source = ImageSource.FromResource(starPic1) };
                    if (sv_AppraialsScroller.Width < 325 || Device.RuntimePlatform == Device.UWP)
                    {
                        img_ManAvg.HeightRequest = 35;
                    }
                    img_ManAvg.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((sender) =>
                    {
                        if (aa_Manager != null)
                        {
                            // Same as the employee row: the tapped position becomes the manager
                            // answer, flagged as overridden and queued for update.
                            aa_Manager.AnswerValue = img_ManAvg.ClassId.Substring(img_ManAvg.ClassId.LastIndexOf('_') + 1);
                            aa_Manager.AnswerOveridden = 1;
                            AddToUpdateAppraisalAnswersList(aa_Manager);
                        }
                        a_StarAverages?.Invoke();
                    }) });
                    sp_ManStarsAvg.Children.Add(img_ManAvg);
                }
            }

            // By the end of the override checks, each MinValue holds the overridden value, the
            // rounded average, or 0 when there were no values and no override.
            double EmployeeAvg = 0;
            double ManagerAvg = 0;
            double EmployeeMinValue = 0;
            double ManagerMinValue = 0;
            int iEmployeeOverride = 0;
            int iManagerOverride = 0;

            if (l_Employee.Count > 0)
            {
                EmployeeMinValue = Convert.ToDouble(l_Employee.Min());
                // Math.Round rounds halves to the even number: [3,4] averages 3.5 and gives 4,
                // while [2,3] averages 2.5 and gives 2.
                EmployeeAvg = Math.Round(l_Employee.Average());
            }

            if (l_Manager.Count > 0)
            {
                ManagerMinValue = Convert.ToDouble(l_Manager.Min());
                ManagerAvg = System.Math.Round(l_Manager.Average());
            }

            //Check if question has been overridden
            AppraisalAnswers answerAverageEmployee = l_UpdatedAppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aq.AppraisalQuestionId && o.MultiUserId == aav_Assign.EmployeeMultiUserId);
            if(answerAverageEmployee==null)
            {
                answerAverageEmployee = l_AppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aq.AppraisalQuestionId && o.MultiUserId == aav_Assign.EmployeeMultiUserId);
            }

            // An override of 1 replaces the average with the stored value; if that value does not
            // parse, double.TryParse sets it to 0.
            if (answerAverageEmployee != null && answerAverageEmployee.AnswerOveridden.HasValue && answerAverageEmployee.AnswerOveridden.Value == 1)
            {
                //answer has been overridden, so use the given value instead of avg
                double.TryParse(answerAverageEmployee.AnswerValue, out EmployeeMinValue);
                // This flag is passed on to SetStarRatingSources so the drawn stars can tell an
                // overridden value from a computed one.
                iEmployeeOverride = 1;
            }
            else if (l_Employee.Count > 0)
            {
                //add the avg back in if values exist
                EmployeeMinValue = EmployeeAvg;
            }

            AppraisalAnswers answerAverageManager = l_UpdatedAppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aq.AppraisalQuestionId && o.MultiUserId == aav_Assign.ManagerAnswerMuid);
            if(answerAverageManager==null)
            {
                answerAverageManager = l_AppraisalAnswers.FirstOrDefault(o => o.AppraisalQuestionId == aq.AppraisalQuestionId && o.MultiUserId == aav_Assign.ManagerAnswerMuid);
            }

            // The manager side follows the same rule: an override of 1 beats the average, and
            // otherwise the average is used only when values exist.
            if (answerAverageManager != null && answerAverageManager.AnswerOveridden.HasValue && answerAverageManager.AnswerOveridden.Value == 1)
            {
                //answer has been overridden, so use the given value instead of avg
                double.TryParse(answerAverageManager.AnswerValue, out ManagerMinValue);
                iManagerOverride = 1;
            }
            else if (l_Manager.Count > 0)
            {
                //add the avg back in if values exist
                ManagerMinValue = ManagerAvg;
            }

            //Register the star avg
            if (b_EmployeeEdit == true)
            {
                if(answerAverageEmployee==null)
                {
                    answerAverageEmployee = new AppraisalAnswers()
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            MultiUserId = aav_Assign.EmployeeMultiUserId,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }
                // Writing the value back on every call keeps the stored average in step with its
                // linked answers, unless an override is set, in which case the same value is
                // written again.
                answerAverageEmployee.AnswerValue = EmployeeMinValue.ToString();

                AddToUpdateAppraisalAnswersList(answerAverageEmployee);
            }
            if (b_ManagerEdit == true)
            {
                if(answerAverageManager==null)
                {
                    answerAverageManager = new AppraisalAnswers()
                        {
                            AppraisalAnswerId = 0,
                            AppraisalAssignId = aav_Assign.AppraisalAssignId,
                            AppraisalQuestionId = aq.AppraisalQuestionId,
                            MultiUserId = aav_Assign.ManagerAnswerMuid,
                            Comments = "",
                            AnswerOveridden = 0
                        };
                }
                // The manager's value is stored on the answer for the manager's user id, the same
                // one used to look it up above.
                answerAverageManager.AnswerValue = ManagerMinValue.ToString();

                AddToUpdateAppraisalAnswersList(answerAverageManager);
            }
            // The final values go to SetStarRatingSources as strings, along with the two rows and
            // override flags, to set each image's source.
            SetStarRatingSources(aq, sp_EmpStarsAvg, sp_ManStarsAvg, EmployeeMinValue.ToString(), ManagerMinValue.ToString(), "", iEmployeeOverride, iManagerOverride);

            // Key is the employee value and Value the manager value, as used for the drawn stars.
            return new KeyValuePair<double,double>(EmployeeMinValue, ManagerMinValue);
        }//end method UpdateStarRatingAverage
    }//end class AppraisalsContent
}//end namespace Bravatec.Xamarin.Shell

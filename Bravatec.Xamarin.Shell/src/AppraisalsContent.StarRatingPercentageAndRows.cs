/*
 * Draws and refreshes paired employee and manager star rows for an appraisal question whose score
 * comes from the answers to other linked questions. UpdateStarRatingAveragePercentage reads the
 * linked question ids from the question's parameters. It turns each linked answer into a
 * percentage of that question's star count, averages those percentages and scales the average to
 * the row's star count. On the first call it also builds the tappable star images into
 * sp_EmpStarsAvg and sp_ManStarsAvg, and later calls reuse them. A stored answer marked as
 * overridden replaces the computed average, and SetStarRatingSources then repaints the images from
 * the final whole-number counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Returns the employee score as the key and the manager score as the value. Each answer is
        /// looked up first in l_UpdatedAppraisalAnswers and only then in l_AppraisalAnswers, so
        /// local edits win over loaded answers. A missing or non-numeric answer counts as zero
        /// stars.
        /// </summary>
        private KeyValuePair<double, double> UpdateStarRatingAveragePercentage(AppraisalQuestions aq, AppraisalAnswers aa_Emp, AppraisalAnswers aa_Man)
        {
            // For parameters "5;12,13", sa_Params becomes ["5;12","13"] and sa_AnytimeParams first
            // becomes ["5","12,13"], then ["12","13"] after the split below. Empty parameters give
            // empty lists, so no linked questions are read and no stars are built.
            List<string> sa_Params = aq.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<string> sa_AnytimeParams = aq.QuestionParameters.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // Without a ';' the list keeps the whole parameter string as its single entry, and
            // that entry is then compared with question ids as it stands.
            if (sa_AnytimeParams.Count > 1)
                sa_AnytimeParams = sa_AnytimeParams[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();          
            string s_SelectedRate = "";

            // The first comma part whose text before any ';' is a single character becomes the
            // selected star count, e.g. "5" from "5;12".
            foreach (string s in sa_Params)
            {
                string[] attr = s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (attr[0].Length == 1)//value not whole text is a single digit
                {
                    s_SelectedRate = attr[0];
                    break;
                }
            }
            List<double> l_AvgStarsAsPercent = new List<double>();
            List<double> l_AvgStarsAsPercent_Man = new List<double>();
            int i_avgStars = 0;          
            AppraisalAnswers aa_UpdatedAppraisalAnswers;

            // Only questions whose id, as a string, appears in the linked list, and whose type
            // contains "StarRatingAverage", add a percentage. Other listed questions are ignored.
            if (sa_AnytimeParams.Count > 0)
            {
                foreach (AppraisalQuestions sqa in l_AppraisalQuestions)
                {
                    if (sa_AnytimeParams.Contains(sqa.AppraisalQuestionId.ToString()))
                    {
                        int numericValue = 1;
                        if (sqa.QuestionType.Contains("StarRatingAverage"))
                        {
                            // Five stars is the fallback when neither branch below sets a count.
                            int tmpStarRatingCount = 5;

                            if (sqa.QuestionParameters.Contains(";"))//Question is parent
                            {
                                // The count here is the first character of the drawn question's
                                // (aq) parameters, so "4;10,11" gives 4, and only a single digit
                                // is read.
                                tmpStarRatingCount = Convert.ToInt32(aq.QuestionParameters.Substring(0, 1));
                            }
                            else
                            {
                                if (!sqa.QuestionType.Contains("Average"))//default ratings
                                    tmpStarRatingCount = int.Parse(sqa.QuestionParameters);
                                else//ratings = max value of anytime questions
                                {
                                    // The first comma-separated entry is treated as another
                                    // question's id, and that question's whole parameter string is
                                    // parsed as the star count. Single throws unless exactly one
                                    // question has that id.
                                    string[] sa_AverageParams = sqa.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    tmpStarRatingCount = int.Parse(l_AppraisalQuestions.Single(s => s.AppraisalQuestionId.ToString() == sa_AverageParams.First()).QuestionParameters);
                                }
                            }//end of else                           

                            //Get updated emp answers
                            aa_UpdatedAppraisalAnswers = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == sqa.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
                            //if answer is not updated in local array check original array for the answer
                            if (aa_UpdatedAppraisalAnswers == null)
                                aa_UpdatedAppraisalAnswers = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == sqa.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);

                            //calculate selected star to get percentage
                            int answerval = 0;
                            // When no answer exists, or its value is not an integer, answerval
                            // stays 0 and adds a 0% entry, which lowers the average.
                            if (aa_UpdatedAppraisalAnswers != null)
                                int.TryParse(aa_UpdatedAppraisalAnswers.AnswerValue, out answerval);

                            // An answer of 3 on a 5-star question gives 3 / 5 * 100 = 60.
                            double avgPercent = ((double)answerval / (double)tmpStarRatingCount) * 100;
                            l_AvgStarsAsPercent.Add(avgPercent);//built a collection for ave.percentages

                            //Get updated man answers
                            aa_UpdatedAppraisalAnswers = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == sqa.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
                            //if answer is not updated in local array check original array for the answer
                            if (aa_UpdatedAppraisalAnswers == null)
                                aa_UpdatedAppraisalAnswers = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == sqa.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

                            //calculate selected star to get percentage
                            int answerval_Man = 0;
                            if (aa_UpdatedAppraisalAnswers != null)
                                int.TryParse(aa_UpdatedAppraisalAnswers.AnswerValue, out answerval_Man);

                            double avgPercent_Man = ((double)answerval_Man / (double)tmpStarRatingCount) * 100;
                            l_AvgStarsAsPercent_Man.Add(avgPercent_Man);//built a collection for ave.percentages

                            // The row's star count comes from the selected rate when one was
                            // found. Otherwise it is the largest integer parameter among all
                            // questions, e.g. parameters "5", "10" and "3,4" give 10. This is
                            // recomputed for every linked question, but gives the same result each
                            // time.
                            List<string> sa_CheckParams = sqa.QuestionParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                            if (sa_CheckParams.Count > 0 && s_SelectedRate == "")
                            {
                                foreach (AppraisalQuestions aqp in l_AppraisalQuestions)
                                {
                                    if (int.TryParse(aqp.QuestionParameters, out numericValue))
                                    {
                                        if (numericValue > i_avgStars)
                                            i_avgStars = numericValue;
                                    }
                                }
                            }
                            else
                                i_avgStars = Convert.ToInt32(s_SelectedRate);
                        }//end of if (sqa.QuestionType.Contains("StarRatingAverage"))
                    }//end of if
                }//end of foreach 

            }//end of if (sa_AnytimeParams.Count > 0)

            // Stars are built only while the employee row is empty, so repeated calls only
            // recolour the existing images. The manager row is assumed to be filled in the same
            // pass.
            if (sp_EmpStarsAvg.Children.Count == 0)
            {
                // Single requires exactly one section with the question's section id; the tap
                // handlers pass that section to UpdateSpiritTalentRating.
                AppraisalSections as_Talent = l_AppraisalSections.Single(s => s.AppraisalSectionId == aq.AppraisalSectionId);
                for (int l = 0; l < i_avgStars; l++)
                {
                    // These defaults are replaced by the spirit images or by a branded pair; the
                    // first image is the initial one and the second marks tapped stars.
                    string starPic1 = "Bravatec.Xamarin.Shell.Images.Star1.png";
                    string starPic2 = "Bravatec.Xamarin.Shell.Images.Star2.png";

                    if (this.DataManager.SpiritUser)
                    {
                        starPic1 = "Bravatec.Xamarin.Shell.Images.spiritstar.png";
                        starPic2 = "Bravatec.Xamarin.Shell.Images.spiritstar2.png";
                    }
                    else if (this.DataManager.Options.BrandingName == "pritedex" || this.DataManager.MultiUser.MultiId == 29712)
                    {
                        starPic1 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png";
                        starPic2 = "Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png";
                    }
                    else if (this.DataManager.Options.BrandingName == "TordetroAcademy" || this.DataManager.MultiUser.MultiId == 15990)
                    {
                        starPic1 = "Bravatec.Xamarin.Shell.Images.TordetroStar1.png";
                        starPic2 = "Bravatec.Xamarin.Shell.Images.TordetroStar2.png";
                    }

                    // The ClassId ends in "_" and the 1-based star position, which the tap
                    // handlers parse to find which stars to fill.
                    Image img_Emp = new Image { ClassId = "imgEmpStar" + aq.AppraisalQuestionId + "_" + (l + 1), Source = ImageSource.FromResource(starPic1) };

                    // Stars are shrunk to a height of 35 when the scroller is narrower than 325 or
                    // the app runs on UWP.
                    if (sv_AppraialsScroller.Width < 325 || global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.UWP)
                        img_Emp.HeightRequest = 35;
                    img_Emp.GestureRecognizers.Add(new global::Xamarin.Forms.TapGestureRecognizer
                    {
                        Command = new Command(
                               new Action<object>(
                                      (x) =>
                                      {
                                          // Taps do nothing unless b_EmployeeEdit is set. Tapping
                                          // star 3 of 5 gives stars 1–3 the second image and stars
                                          // 4–5 the first.
                                          if (b_EmployeeEdit)
                                          {
                                              StackLayout parentLayout = (StackLayout)img_Emp.Parent;
                                              // The position is read from the text after the first
                                              // underscore in the ClassId, and each sibling is
                                              // parsed the same way, so every child of the parent
                                              // layout must be an Image with such a ClassId.
                                              int i_TappedImage = Convert.ToInt32(img_Emp.ClassId.Substring(img_Emp.ClassId.IndexOf("_") + 1));

                                              foreach (Image img in parentLayout.Children)
                                              {
                                                  if (Convert.ToInt32(img.ClassId.Substring(img.ClassId.IndexOf("_") + 1)) <= i_TappedImage)
                                                  {
                                                      img.Source = ImageSource.FromResource(starPic2);
                                                  }
                                                  else
                                                  {
                                                      img.Source = ImageSource.FromResource(starPic1);
                                                  }
                                              }
                                              // Runs after the images are repainted, for the
                                              // section captured when the row was built.
                                              UpdateSpiritTalentRating(as_Talent);
                                          }
                                      })) //end of command: new Action
                    });
                    sp_EmpStarsAvg.Children.Add(img_Emp);

                    // The manager row mirrors the employee row, but uses the "imgManStar" prefix
                    // and is gated by b_ManagerEdit.
                    Image img_Man = new Image { ClassId = "imgManStar" + aq.AppraisalQuestionId + "_" + (l + 1), Source = ImageSource.FromResource(starPic1) };

                    if (sv_AppraialsScroller.Width < 325 || global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.UWP)
                        img_Man.HeightRequest = 35;
                    img_Man.GestureRecognizers.Add(new global::Xamarin.Forms.TapGestureRecognizer
                    {
                        Command = new Command(
                               new Action<object>(
                                      (x) =>
                                      {
                                          if (b_ManagerEdit)
                                          {
                                              StackLayout parentLayout = (StackLayout)img_Man.Parent;
                                              int i_TappedImage = Convert.ToInt32(img_Man.ClassId.Substring(img_Man.ClassId.IndexOf("_") + 1));

                                              foreach (Image img in parentLayout.Children)
                                              {
                                                  if (Convert.ToInt32(img.ClassId.Substring(img.ClassId.IndexOf("_") + 1)) <= i_TappedImage)
                                                  {
                                                      img.Source = ImageSource.FromResource(starPic2);
                                                  }
                                                  else
                                                  {
                                                      img.Source = ImageSource.FromResource(starPic1);
                                                  }
                                              }
                                              UpdateSpiritTalentRating(as_Talent);
                                          }
                                      })) //end of command: new Action
                    });
                    sp_ManStarsAvg.Children.Add(img_Man);
                }//end of for

                // Both rows are disabled only for average-type questions under one branding name,
                // and only when the rows are first built.
                if (aq.QuestionType.Contains("StarRatingAverage") && this.DataManager.Options.BrandingName == "pritedex")
                {
                    sp_EmpStarsAvg.IsEnabled = false;
                    sp_ManStarsAvg.IsEnabled = false;
                }

            }//end of if (sp_EmpStarsAvg.Children.Count == 0)

            double avgPer = 0, avgPer_Man = 0;
            int intOverRideI_EmpOverridden = 0;
            int intOverRideI_ManOveridden = 0;

            // Percentages of 60 and 80 average to 70, and with i_avgStars = 5 this gives 70 / 100
            // * 5 = 3.5. The employee value keeps its fraction here.
            if (l_AvgStarsAsPercent.Count > 0)
                avgPer = Math.Round(l_AvgStarsAsPercent.Average()) / 100 * i_avgStars;//to get average per answer -special case for career's path
            // The manager value is rounded a second time, so 3.5 becomes 4 through Math.Round's
            // round-half-to-even rule.
            if (l_AvgStarsAsPercent_Man.Count > 0)
                avgPer_Man = Math.Round(Math.Round(l_AvgStarsAsPercent_Man.Average()) / 100 * i_avgStars);

            //check if any of answer is updated if updated assign it to answers                 
            aa_UpdatedAppraisalAnswers = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
            //if answer is not updated in local array check original array for the answer
            if (aa_UpdatedAppraisalAnswers == null)
                aa_UpdatedAppraisalAnswers = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);

            // When the stored answer has AnswerOveridden equal to 1, its value replaces the
            // computed average. A non-numeric value parses to 0, and the flag tells
            // SetStarRatingSources to leave the stars unchanged.
            if (aa_UpdatedAppraisalAnswers != null && aa_UpdatedAppraisalAnswers.AnswerOveridden != null && aa_UpdatedAppraisalAnswers.AnswerOveridden.Value == 1)
            {
                double.TryParse(aa_UpdatedAppraisalAnswers.AnswerValue, out avgPer);
                intOverRideI_EmpOverridden = 1;
            }

            //check if any of answer is updated if updated assign it to answers                 
            aa_UpdatedAppraisalAnswers = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
            //if answer is not updated in local array check original array for the answer
            if (aa_UpdatedAppraisalAnswers == null)
                aa_UpdatedAppraisalAnswers = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);

            if (aa_UpdatedAppraisalAnswers != null && aa_UpdatedAppraisalAnswers.AnswerOveridden != null && aa_UpdatedAppraisalAnswers.AnswerOveridden.Value == 1)
            {
                double.TryParse(aa_UpdatedAppraisalAnswers.AnswerValue, out avgPer_Man);
                intOverRideI_ManOveridden = 1;
            }

            int starCount, starCount_Man;

            // Convert.ToInt32 rounds half to even, so 3.5 becomes 4 but 2.5 becomes 2.
            starCount = Convert.ToInt32(avgPer);
            starCount_Man = Convert.ToInt32(avgPer_Man);

            SetStarRatingSources(aq, sp_EmpStarsAvg, sp_ManStarsAvg, starCount.ToString(), starCount_Man.ToString(), "", intOverRideI_EmpOverridden, intOverRideI_ManOveridden);

            // The returned employee value is unrounded (for example 3.5) while the manager value
            // is whole, unless either one was overridden.
            return new KeyValuePair<double, double>(avgPer, avgPer_Man);

        }// end of method UpdateStarRatingAveragePercentage

        /// <summary>
        /// Colours star images in two rows from text answers. Only the leading number before a "~"
        /// or "¬" marker is used, and a non-numeric answer gives zero filled stars. An overridden
        /// row gets a label note instead of being repainted.
        /// </summary>
        private void SetStarRatingSources(AppraisalQuestions aq, StackLayout sp_ES, StackLayout sp_MS, string EmployeeAnswer, string ManagerAnswer, string ObjectiveNo, int i_EmpOverridden, int i_ManOveridden)
        {

            int empratingNumer = 0;
            int manratingNumber = 0;
            // "4~50" and "4¬x" both become "4"; the "~" cut runs first, so the "¬" check only sees
            // what is left.
            if (EmployeeAnswer.Contains("~"))//when edit action is less than %100
                EmployeeAnswer = EmployeeAnswer.Substring(0, EmployeeAnswer.IndexOf("~"));
            if (EmployeeAnswer.Contains("¬"))
                EmployeeAnswer = EmployeeAnswer.Substring(0, EmployeeAnswer.IndexOf("¬"));

            if (ManagerAnswer.Contains("~"))//when edit action is less than %100
                ManagerAnswer = ManagerAnswer.Substring(0, ManagerAnswer.IndexOf("~"));
            if (ManagerAnswer.Contains("¬"))
                ManagerAnswer = ManagerAnswer.Substring(0, ManagerAnswer.IndexOf("¬"));

            // The first child, whose type name ends in "Label", of the star row's parent
            // StackLayout is relabelled. First throws if the parent has no such child.
            if (i_EmpOverridden == 1)
                ((Label)(sp_ES.Parent as StackLayout).Children.First(f => f.GetType().ToString().EndsWith("Label"))).Text = "* Answer Overidden";

            if (i_ManOveridden == 1)
                ((Label)(sp_MS.Parent as StackLayout).Children.First(f => f.GetType().ToString().EndsWith("Label"))).Text = "* Answer Overidden";

            // Failed parses leave the rating at 0, so every star shows its unfilled image.
            int.TryParse(EmployeeAnswer, out empratingNumer);
            int.TryParse(ManagerAnswer, out manratingNumber);

            // Every child of the row is cast to Image, so the row must hold only images.
            if (i_EmpOverridden == 0)
            {
                for (int t = 0; t < sp_ES.Children.Count; t++)
                {
                    // Branded or default images are used unless the user is a spirit user or the
                    // MultiId equals 39927, in which case the spirit images and star description
                    // apply.
                    if (!this.DataManager.SpiritUser && this.DataManager.MultiUser.MultiId != 39927)
                    {
                        if (this.DataManager.Options.BrandingName == "pritedex" || this.DataManager.MultiUser.MultiId == 29712)
                        {
                            // With a rating of 3 and five images, indices 0–2 get the second heart
                            // and indices 3–4 the first, matching the tap handler's fill.
                            if (empratingNumer <= t)
                                ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png");
                            else
                                ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png");
                        }
                        else if (this.DataManager.Options.BrandingName == "TordetroAcademy" || this.DataManager.MultiUser.MultiId == 15990)
                        {
                            if (empratingNumer <= t)
                                ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar2.png");
                            else
                                ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar1.png");
                        }
                        else
                        {
                            // Indices below the rating get Star2 and the rest Star1, matching the
                            // images the rows start with and fill on tap.
                            if (empratingNumer <= t)
                                ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star1.png");
                            else
                                ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star2.png");
                        }
                    }
                    else
                    {
                        // The spirit pair follows the same index rule, with spiritstar2 for
                        // indices below the rating.
                        if (empratingNumer <= t)
                            ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar.png");
                        else
                            ((Image)sp_ES.Children[t]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar2.png");

                        // The description is set once for each image with the same value. A zero
                        // rating clears it, and a null label is skipped.
                        if (empratingNumer > 0)
                        {
                            if (lbl_EmpStarDesc != null)
                                lbl_EmpStarDesc.Text = GetSpiritAppraisalStarDescription(empratingNumer);
                        }
                        else
                        {
                            if (lbl_EmpStarDesc != null)
                                lbl_EmpStarDesc.Text = "";
                        }


                    }
                }
            }

            // The manager row repeats the employee logic with manratingNumber and lbl_ManStarDesc,
            // and is skipped when the manager answer is overridden.
            if (i_ManOveridden == 0)
            {
                for (int f = 0; f < sp_MS.Children.Count; f++)
                {
                    if (!this.DataManager.SpiritUser && this.DataManager.MultiUser.MultiId != 39927)
                    {
                        if (this.DataManager.Options.BrandingName == "pritedex" || this.DataManager.MultiUser.MultiId == 29712)
                        {
                            if (manratingNumber <= f)
                                ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart1.png");
                            else
                                ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PriteDexHeart2.png");
                        }
                        else if (this.DataManager.Options.BrandingName == "TordetroAcademy" || this.DataManager.MultiUser.MultiId == 15990)
                        {
                            if (manratingNumber <= f)
                                ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar2.png");
                            else
                                ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.TordetroStar1.png");
                        }
                        else
                        {
                            if (manratingNumber <= f)
                                ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star1.png");
                            else
                                ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Star2.png");
                        }
                    }
                    else
                    {
                        if (manratingNumber <= f)
                            ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar.png");
                        else
                            ((Image)sp_MS.Children[f]).Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.spiritstar2.png");

                        if (manratingNumber > 0)
                        {
                            if (lbl_ManStarDesc != null)
                                lbl_ManStarDesc.Text = GetSpiritAppraisalStarDescription(manratingNumber);
                        }
                        else
                        {
                            if (lbl_ManStarDesc != null)
                                lbl_ManStarDesc.Text = "";
                        }
                    }
                }
            }
        }//end of method
    }
}

/*
 * Handles taps on an appraisal question's employee and manager star rows, and provides small
 * predicate holders that filter questions, answers, sections and views. bco and bcp do the same
 * steps for the two rows: check that editing is allowed, read the tapped star's number, repaint
 * the row, find or create the matching answer, store the rating as overridden, queue it with
 * AddToUpdateAppraisalAnswersList, then refresh the section's StarRatingAveragePercentage
 * question. The other nested classes each hold captured values, such as a question, a section id,
 * an id array or the page. Their bool methods compare an item's ids with those values, often also
 * checking MultiUserId against the assignment's employee or manager id.
 */
using System;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

using Bravatec.Xamarin.Forms;
using HtmlAgilityPack;
using FFImageLoading.Forms;
using System.Linq;
using ImageCircle.Forms.Plugin.Abstractions;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        private sealed partial class bi
        {
            /// <summary>
            /// Runs when a star in the employee row is tapped; x is not read. All work sits inside
            /// the b_EmployeeEdit check, so when it is false the tap leaves both the images and the
            /// answers untouched.
            /// </summary>
            internal void bco(Object x)
            {
                if ((bcn.bbn.b_EmployeeEdit))
                {
                    StackLayout starLayout;

                    // img_EmpAvg must sit directly in a StackLayout, or this cast throws. The loop
                    // below types every child as Image, so any non-Image sibling throws
                    // InvalidCastException.
                    starLayout = ((StackLayout)img_EmpAvg.Parent);
                    int rating;

                    // The star number is the text after the first underscore in ClassId; a ClassId
                    // like "x_4" gives 4. With no underscore, IndexOf returns -1 and the +1 makes
                    // it 0, so the whole ClassId is parsed. Non-numeric text throws
                    // FormatException.
                    rating = Convert.ToInt32(img_EmpAvg.ClassId.Substring(img_EmpAvg.ClassId.IndexOf("_") + 1));
                    // Stars numbered up to and including the rating get starPic2, and the rest get
                    // starPic1. Tapping star 2 after star 4 in a five-star row sets stars 1–2 to
                    // starPic2 and resets 3–5 to starPic1, so a lower tap clears the higher stars.
                    foreach (Image star in starLayout.Children)
                    {
                        if (Convert.ToInt32(star.ClassId.Substring(star.ClassId.IndexOf("_") + 1)) <= rating)
                        {
                            star.Source = ImageSource.FromResource(bcn.starPic2);
                        }
                        else
                        {
                            star.Source = ImageSource.FromResource(bcn.starPic1);
                        }
                    }

                    // Searches l_UpdatedAppraisalAnswers before l_AppraisalAnswers, so an answer
                    // already in the updated list is chosen over the stored copy. A match needs
                    // both the tapped question's id and the assignment's EmployeeMultiUserId. Each
                    // predicate is also stored in a bcn field as it is passed.
                    this.bcn.aa_Employee = this.bcn.bbn.l_UpdatedAppraisalAnswers.FirstOrDefault(this.bcn.bbo = (AppraisalAnswers f) => { return f.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && f.MultiUserId == this.bcn.bbn.aav_Assign.EmployeeMultiUserId; });
                    if (this.bcn.aa_Employee == null)
                    {
                        this.bcn.aa_Employee = this.bcn.bbn.l_AppraisalAnswers.FirstOrDefault(this.bcn.bbp = (AppraisalAnswers f) => { return f.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && f.MultiUserId == this.bcn.bbn.aav_Assign.EmployeeMultiUserId; });
                    }
                    if (this.bcn.aa_Employee == null)
                    {
                        this.bcn.aa_Employee = this.bcn.bbn.l_UpdatedAppraisalAnswers.FirstOrDefault(this.bcn.bbq = (AppraisalAnswers c) => { return c.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && c.MultiUserId == this.bcn.bbn.aav_Assign.EmployeeMultiUserId; });
                        if (this.bcn.aa_Employee == null)
                        {
                            this.bcn.aa_Employee = this.bcn.bbn.l_AppraisalAnswers.FirstOrDefault(this.bcn.bbr = (AppraisalAnswers c) => { return c.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && c.MultiUserId == this.bcn.bbn.aav_Assign.EmployeeMultiUserId; });
                        }
                        // A new answer starts with AppraisalAnswerId 0, the assignment id, the
                        // question id and the employee's user id. It is not inserted into either
                        // list here, and only reaches AddToUpdateAppraisalAnswersList below.
                        if (this.bcn.aa_Employee == null)
                        {
                            this.bcn.aa_Employee = new AppraisalAnswers
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = this.bcn.bbn.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = this.bcn.aq.AppraisalQuestionId,
                                AnswerOveridden = 1,
                                Comments = "",
                                MultiUserId = this.bcn.bbn.aav_Assign.EmployeeMultiUserId
                            };
                        }
                    }
                    // A found answer is a reference to the list's own object, so these assignments
                    // change that entry in place. The rating is stored as its decimal text, so 4
                    // becomes "4". AnswerOveridden is set again because a found answer may hold
                    // another value.
                    this.bcn.aa_Employee.AnswerValue = rating.ToString();
                    this.bcn.aa_Employee.AnswerOveridden = 1;
                    // Each tap passes the current answer object again. The next line marks the row
                    // as overridden by taking the first child of the outer StackLayout whose
                    // runtime type name ends in "Label"; First throws if there is no such child.
                    this.bcn.bbn.AddToUpdateAppraisalAnswersList(this.bcn.aa_Employee);
					((Label)((StackLayout)starLayout.Parent).Children.First(f => f.GetType().ToString().EndsWith("Label"))).Text = "* Answer Overidden";

					// The refresh runs only when the tapped question's section has a
					// StarRatingAveragePercentage question. QuestionType.Contains is an ordinal,
					// case-sensitive test and throws if any QuestionType is null.
					if (this.bcn.bbn.l_AppraisalQuestions.Count(q => q.QuestionType.Contains("StarRatingAveragePercentage") && q.AppraisalSectionId == this.bcn.aq.AppraisalSectionId) > 0)
					{
						// The count above proves at least one such question exists, so First
						// cannot throw here. This lookup filters by the tapped question's section,
						// so it returns that section's first matching question.
						AppraisalQuestions i = this.bcn.bbn.l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAveragePercentage") && f.AppraisalSectionId == this.bcn.aq.AppraisalSectionId);
						// Passes the employee answer just set, together with whatever answer bcp
						// last left in aa_Manager.
						this.bcn.bbn.UpdateStarRatingAveragePercentage(i, this.bcn.aa_Employee, this.bcn.aa_Manager);
					}
                }
            }
            /// <summary>
            /// Manager counterpart of bco. It follows the same steps with b_ManagerEdit,
            /// img_ManAvg, aa_Manager and ManagerAnswerMuid, and it has the same cast and parse
            /// rules for the star row and its ClassIds.
            /// </summary>
            internal void bcp(Object x)
            {
                if ((bcn.bbn.b_ManagerEdit))
                {
                    StackLayout starLayout;

                    starLayout = ((StackLayout)img_ManAvg.Parent);
                    int rating;

                    rating = Convert.ToInt32(img_ManAvg.ClassId.Substring(img_ManAvg.ClassId.IndexOf("_") + 1));
                    foreach (Image star in starLayout.Children)
                    {
                        if (Convert.ToInt32(star.ClassId.Substring(star.ClassId.IndexOf("_") + 1)) <= rating)
                        {
                            star.Source = ImageSource.FromResource(bcn.starPic2);
                        }
                        else
                        {
                            star.Source = ImageSource.FromResource(bcn.starPic1);
                        }
                    }

                    // MultiUserId is cast to int? before it is compared with ManagerAnswerMuid.
                    // The lifted comparison is true only when both values exist and are equal.
                    // Updated answers are searched before stored ones, as in bco.
                    this.bcn.aa_Manager = this.bcn.bbn.l_UpdatedAppraisalAnswers.FirstOrDefault(this.bcn.bbt = (AppraisalAnswers f) => { return f.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && (int?)f.MultiUserId == this.bcn.bbn.aav_Assign.ManagerAnswerMuid; });
                    if (this.bcn.aa_Manager == null)
                    {
                        this.bcn.aa_Manager = this.bcn.bbn.l_AppraisalAnswers.FirstOrDefault(this.bcn.bbu = (AppraisalAnswers f) => { return f.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && (int?)f.MultiUserId == this.bcn.bbn.aav_Assign.ManagerAnswerMuid; });
                    }
                    if (this.bcn.aa_Manager == null)
                    {
                        this.bcn.aa_Manager = this.bcn.bbn.l_UpdatedAppraisalAnswers.FirstOrDefault(this.bcn.bbv = (AppraisalAnswers c) => { return c.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && (int?)c.MultiUserId == this.bcn.bbn.aav_Assign.ManagerAnswerMuid; });
                        if (this.bcn.aa_Manager == null)
                        {
                            this.bcn.aa_Manager = this.bcn.bbn.l_AppraisalAnswers.FirstOrDefault(this.bcn.bbw = (AppraisalAnswers c) => { return c.AppraisalQuestionId == this.bcn.aq.AppraisalQuestionId && (int?)c.MultiUserId == this.bcn.bbn.aav_Assign.ManagerAnswerMuid; });
                        }
                        if (this.bcn.aa_Manager == null)
                        {
                            // A new manager answer takes its MultiUserId from ManagerAnswerMuid
                            // and is only queued below, not added to either list here.
                            this.bcn.aa_Manager = new AppraisalAnswers
                            {
                                AppraisalAnswerId = 0,
                                AppraisalAssignId = this.bcn.bbn.aav_Assign.AppraisalAssignId,
                                AppraisalQuestionId = this.bcn.aq.AppraisalQuestionId,
                                AnswerOveridden = 1,
                                Comments = "",
                                MultiUserId = this.bcn.bbn.aav_Assign.ManagerAnswerMuid
                            };
                        }
                    }
                    // Changes the found answer object in place. A rating of 3 is stored as "3" and
                    // marked overridden.
                    this.bcn.aa_Manager.AnswerValue = rating.ToString();
                    this.bcn.aa_Manager.AnswerOveridden = 1;
                    this.bcn.bbn.AddToUpdateAppraisalAnswersList(this.bcn.aa_Manager);
					((Label)((StackLayout)starLayout.Parent).Children.First(f => f.GetType().ToString().EndsWith("Label"))).Text = "* Answer Overidden";

					if (this.bcn.bbn.l_AppraisalQuestions.Count(q => q.QuestionType.Contains("StarRatingAveragePercentage") && q.AppraisalSectionId == this.bcn.aq.AppraisalSectionId) > 0)
					{
						// This selects the first StarRatingAveragePercentage question in the
						// tapped question's section.
						AppraisalQuestions i = this.bcn.bbn.l_AppraisalQuestions.First(f => f.QuestionType.Contains("StarRatingAveragePercentage") && f.AppraisalSectionId == this.bcn.aq.AppraisalSectionId);
						// Passes the manager answer just set, together with whatever answer bco
						// last left in aa_Employee.
						this.bcn.bbn.UpdateStarRatingAveragePercentage(i, this.bcn.aa_Employee, this.bcn.aa_Manager);
					}
				}
            }
        }

        /// <summary>
        /// Holds a question and the page so bdy can pick the manager's answer to that question.
        /// </summary>
        private sealed class br
        {
            public AppraisalQuestions aqps;
            public AppraisalsContent bdx;
            public br()
            {
            }
            internal bool bdy(AppraisalAnswers w)
            {
                // True only when the answer is for aqps and its MultiUserId equals
                // ManagerAnswerMuid. Both aqps and bdx must be set before the call, or it throws
                // NullReferenceException.
                return (w.AppraisalQuestionId == aqps.AppraisalQuestionId) && (w.MultiUserId == bdx.aav_Assign.ManagerAnswerMuid);
            }
        }

        /// <summary>
        /// Matches questions and answers against one stored question id. Until
        /// i_OverallRatingQuestionId is set it is 0, so only items whose id is 0 match.
        /// </summary>
        private sealed class bs
        {
            public int i_OverallRatingQuestionId;
            public bs()
            {
            }
            internal bool bdz(AppraisalQuestions c)
            {
                return (c.AppraisalQuestionId == i_OverallRatingQuestionId);
            }
            internal bool bea(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == i_OverallRatingQuestionId);
            }
            internal bool beb(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == i_OverallRatingQuestionId);
            }
        }

        /// <summary>
        /// Matches answers to aqp_FY by question id only, with no MultiUserId test, so employee and
        /// manager answers to that question both pass.
        /// </summary>
        private sealed class bt
        {
            public AppraisalQuestions aqp_FY;
            public bt()
            {
            }
            internal bool bec(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
            }
            internal bool bed(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
            }
        }

        /// <summary>
        /// Same test as br, with the page held in bee. bef and beg return the same result for the
        /// same answer.
        /// </summary>
        private sealed class bu
        {
            public AppraisalQuestions aqps;
            public AppraisalsContent bee;
            public bu()
            {
            }
            internal bool bef(AppraisalAnswers s)
            {
                return ((s.AppraisalQuestionId == aqps.AppraisalQuestionId) && (s.MultiUserId == bee.aav_Assign.ManagerAnswerMuid));
            }
            internal bool beg(AppraisalAnswers s)
            {
                return ((s.AppraisalQuestionId == aqps.AppraisalQuestionId) && (s.MultiUserId == bee.aav_Assign.ManagerAnswerMuid));
            }
        }

        /// <summary>
        /// Each of the four methods matches any user's answer to aqp by question id alone.
        /// </summary>
        private sealed class bw
        {
            public AppraisalQuestions aqp;
            public bw()
            {
            }
            internal bool beh(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp.AppraisalQuestionId);
            }
            internal bool bei(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp.AppraisalQuestionId);
            }
            internal bool bej(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp.AppraisalQuestionId);
            }
            internal bool bek(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp.AppraisalQuestionId);
            }
        }

        /// <summary>
        /// Holds question ids as strings. ben compares each question's id as text, so "7" matches
        /// id 7, but "07" or " 7" does not. A null s_R makes Contains throw ArgumentNullException.
        /// </summary>
        private sealed class bx
        {
            public String[] s_R;
            public AppraisalsContent bel;
            public Func<AppraisalQuestions, bool> bem;
            public bx()
            {
            }
            internal bool ben(AppraisalQuestions w)
            {
                return s_R.Contains(w.AppraisalQuestionId.ToString());
            }
        }

        /// <summary>
        /// Reaches the page through beo.bel, so beo and its bel must be set first. bep and beq
        /// match the employee's answer to aqp_F, and ber and bes match the manager's answer.
        /// </summary>
        private sealed class bz
        {
            public AppraisalQuestions aqp_F;
            public AppraisalsContent.bx beo;
            public bz()
            {
            }
            internal bool bep(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aqp_F.AppraisalQuestionId) && (f.MultiUserId == beo.bel.aav_Assign.EmployeeMultiUserId));
            }
            internal bool beq(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aqp_F.AppraisalQuestionId) && (f.MultiUserId == beo.bel.aav_Assign.EmployeeMultiUserId));
            }
            internal bool ber(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aqp_F.AppraisalQuestionId) && (f.MultiUserId == beo.bel.aav_Assign.ManagerAnswerMuid));
            }
            internal bool bes(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aqp_F.AppraisalQuestionId) && (f.MultiUserId == beo.bel.aav_Assign.ManagerAnswerMuid));
            }
        }

        /// <summary>
        /// Same single-id matching as bs, with i_OverallRatingQuestionId defaulting to 0 until it
        /// is set.
        /// </summary>
        private sealed class ca
        {
            public int i_OverallRatingQuestionId;
            public ca()
            {
            }
            internal bool bet(AppraisalQuestions c)
            {
                return (c.AppraisalQuestionId == i_OverallRatingQuestionId);
            }
            internal bool beu(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == i_OverallRatingQuestionId);
            }
            internal bool bev(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == i_OverallRatingQuestionId);
            }
        }

        /// <summary>
        /// Three question-only matchers for aqp_FY. Like bt, they accept answers from every user.
        /// </summary>
        private sealed class cb
        {
            public AppraisalQuestions aqp_FY;
            public cb()
            {
            }
            internal bool bew(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
            }
            internal bool bex(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
            }
            internal bool bey(AppraisalAnswers f)
            {
                return (f.AppraisalQuestionId == aqp_FY.AppraisalQuestionId);
            }
        }

        /// <summary>
        /// bfa and bfb pick the manager's answer to aq_RatingQuestion, and bfc and bfd pick the
        /// employee's answer. All four read the assignment through bez.
        /// </summary>
        private sealed class cc
        {
            public AppraisalQuestions aq_RatingQuestion;
            public AppraisalsContent bez;
            public cc()
            {
            }
            internal bool bfa(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId) && (f.MultiUserId == bez.aav_Assign.ManagerAnswerMuid));
            }
            internal bool bfb(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId) && (f.MultiUserId == bez.aav_Assign.ManagerAnswerMuid));
            }
            internal bool bfc(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId) && (f.MultiUserId == bez.aav_Assign.EmployeeMultiUserId));
            }
            internal bool bfd(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq_RatingQuestion.AppraisalQuestionId) && (f.MultiUserId == bez.aav_Assign.EmployeeMultiUserId));
            }
        }

        /// <summary>
        /// Reaches the page through bfi.bfn. bfj and bfl also require a non-blank AnswerValue, so
        /// they skip an employee answer that is empty or only whitespace. bfk and bfm accept it.
        /// </summary>
        private sealed class cf
        {
            public AppraisalQuestions aqp;
            public AppraisalsContent.cg bfi;
            public cf()
            {
            }
            internal bool bfj(AppraisalAnswers c)
            {
                return ((c.AppraisalQuestionId == aqp.AppraisalQuestionId) && ((c.MultiUserId == bfi.bfn.aav_Assign.EmployeeMultiUserId) && !String.IsNullOrWhiteSpace(c.AnswerValue)));
            }
            internal bool bfk(AppraisalAnswers s)
            {
                return ((s.AppraisalQuestionId == aqp.AppraisalQuestionId) && (s.MultiUserId == bfi.bfn.aav_Assign.EmployeeMultiUserId));
            }
            internal bool bfl(AppraisalAnswers c)
            {
                return ((c.AppraisalQuestionId == aqp.AppraisalQuestionId) && ((c.MultiUserId == bfi.bfn.aav_Assign.EmployeeMultiUserId) && !String.IsNullOrWhiteSpace(c.AnswerValue)));
            }
            internal bool bfm(AppraisalAnswers s)
            {
                return ((s.AppraisalQuestionId == aqp.AppraisalQuestionId) && (s.MultiUserId == bfi.bfn.aav_Assign.EmployeeMultiUserId));
            }
        }
        /// <summary>
        /// bfq and bft select the Grid for a question's employee or manager row by ClassId. For
        /// question 12 they look for "Emp12" and "Man12". The type test is a suffix match on the
        /// full type name, so any view type whose name ends in "Grid" also passes.
        /// </summary>
        private sealed class cg
        {
            public AppraisalQuestions aq;
            public AppraisalsContent bfn;
            public Func<global::Xamarin.Forms.View, bool> bfo;
            public Func<global::Xamarin.Forms.View, bool> bfp;
            public cg()
            {
            }
            internal bool bfq(global::Xamarin.Forms.View w)
            {
                return w.GetType().ToString().EndsWith("Grid") && w.ClassId == ("Emp" + aq.AppraisalQuestionId.ToString());
            }
            /// <summary>
            /// Employee answers to aq count only when AnswerValue holds non-whitespace text. bfu
            /// and bfv below apply the same rule to ManagerAnswerMuid.
            /// </summary>
            internal bool bfr(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq.AppraisalQuestionId) && ((f.MultiUserId == bfn.aav_Assign.EmployeeMultiUserId) && !String.IsNullOrWhiteSpace(f.AnswerValue)));
            }
            internal bool bfs(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq.AppraisalQuestionId) && ((f.MultiUserId == bfn.aav_Assign.EmployeeMultiUserId) && !String.IsNullOrWhiteSpace(f.AnswerValue)));
            }
            internal bool bft(global::Xamarin.Forms.View w)
            {
                return w.GetType().ToString().EndsWith("Grid") && w.ClassId == ("Man" + aq.AppraisalQuestionId.ToString());
            }
            internal bool bfu(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq.AppraisalQuestionId) && ((f.MultiUserId == bfn.aav_Assign.ManagerAnswerMuid) && !String.IsNullOrWhiteSpace(f.AnswerValue)));
            }
            internal bool bfv(AppraisalAnswers f)
            {
                return ((f.AppraisalQuestionId == aq.AppraisalQuestionId) && ((f.MultiUserId == bfn.aav_Assign.ManagerAnswerMuid) && !String.IsNullOrWhiteSpace(f.AnswerValue)));
            }
        }

        /// <summary>
        /// Manager counterpart of cf, reaching the page through bfw.bfn. bfx and bfz skip blank
        /// answer values, and bfy and bga do not.
        /// </summary>
        private sealed class ch
        {
            public AppraisalQuestions aqp;
            public AppraisalsContent.cg bfw;
            public ch()
            {
            }
            internal bool bfx(AppraisalAnswers c)
            {
                return ((c.AppraisalQuestionId == aqp.AppraisalQuestionId) && ((c.MultiUserId == bfw.bfn.aav_Assign.ManagerAnswerMuid) && !String.IsNullOrWhiteSpace(c.AnswerValue)));
            }
            internal bool bfy(AppraisalAnswers s)
            {
                return ((s.AppraisalQuestionId == aqp.AppraisalQuestionId) && (s.MultiUserId == bfw.bfn.aav_Assign.ManagerAnswerMuid));
            }
            internal bool bfz(AppraisalAnswers c)
            {
                return ((c.AppraisalQuestionId == aqp.AppraisalQuestionId) && ((c.MultiUserId == bfw.bfn.aav_Assign.ManagerAnswerMuid) && !String.IsNullOrWhiteSpace(c.AnswerValue)));
            }
            internal bool bga(AppraisalAnswers s)
            {
                return ((s.AppraisalQuestionId == aqp.AppraisalQuestionId) && (s.MultiUserId == bfw.bfn.aav_Assign.ManagerAnswerMuid));
            }
        }

        private sealed partial class cl
        {
            /// <summary>
            /// Section id that every predicate in this class compares against. The Func fields hold
            /// predicates of matching shapes.
            /// </summary>
            public int i_Section;
            public AppraisalsContent bgo;
            public Func<AppraisalSections, bool> bgp;
            public Func<AppraisalSections, bool> bgq;
            public Func<AppraisalSections, bool> bgr;
            public Func<AppraisalQuestions, bool> bgs;
            public Func<AppraisalQuestions, bool> bgt;
            public Func<AppraisalQuestions, bool> bgu;
            public Func<AppraisalQuestions, bool> bgv;
            public Func<AppraisalSections, bool> bgw;
            public Func<AppraisalSections, bool> bgx;
            public cl()
            {
            }
            internal bool bgy(AppraisalQuestions w)
            {
                return w.AppraisalSectionId == i_Section;
            }
            internal bool bgz(AppraisalSections f)
            {
                return f.AppraisalSectionId == i_Section;
            }
            internal bool bha(AppraisalSections s)
            {
                return (s.AppraisalSectionId == i_Section);
            }
            internal bool bhb(AppraisalSections s)
            {
                return (s.AppraisalSectionId == i_Section);
            }
            internal bool bhc(AppraisalSections f)
            {
                return f.AppraisalSectionId == i_Section;
            }
            /// <summary>
            /// Same test as the Count and First calls in bco and bcp, but for a stored section id.
            /// A question in section 5 whose QuestionType contains "StarRatingAveragePercentage"
            /// matches only when i_Section is 5.
            /// </summary>
            internal bool bhd(AppraisalQuestions c)
            {
                return c.QuestionType.Contains("StarRatingAveragePercentage") && c.AppraisalSectionId == i_Section;
            }
        }
    }
}

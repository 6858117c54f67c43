/*
 * Works out whether one appraisal question counts as answered for an employee or a manager, sets
 * the submit and complete button captions for the current role, status and platform, and builds
 * the tappable strip of section tabs. Answers are looked up first in l_UpdatedAppraisalAnswers and
 * then in l_AppraisalAnswers, so edits not yet saved win over loaded data. The section tabs carry
 * their section id in ClassId. A tap on a tab autosaves, then redraws that section's questions and
 * calls EnableOrDisableSubmitButton. SubmitButtonText can also jump straight to the "Results"
 * section through the same drawing methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HtmlAgilityPack;
using Plugin.Media;
using FFImageLoading.Forms;
using FFImageLoading.Forms.Args;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using ModernHttpClient;
using Xamarin.Forms.Maps;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;


namespace Bravatec.Xamarin.Shell
{
	public partial class AppraisalsContent : MenuContainerPage
	{
		/// <summary>
		/// Returns true when the question counts as complete for UserType and false when something
		/// required is missing, despite the BlankAnswers name. Example: an employee Rating question
		/// targeted at "Employee" whose answer has value "3" and comments "~Good~" fails, because
		/// "Good" is only 4 characters after trimming.
		/// </summary>
		private bool AppraisalQuestionAnswered( string UserType, AppraisalQuestions qp)
		{
			bool BlankAnswers = true;
			// The employee's answer is matched on EmployeeMultiUserId, and the manager's on
			// ManagerAnswerMuid, for the same question.
			AppraisalAnswers aa_AVE = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
			if(aa_AVE == null){
				aa_AVE = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.EmployeeMultiUserId);
			}
			AppraisalAnswers aa_AVM = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
			if(aa_AVM == null){
				aa_AVM = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == qp.AppraisalQuestionId && f.MultiUserId == aav_Assign.ManagerAnswerMuid);
			}
			// Text questions never need an answer value; only the comment rules further down can
			// fail them.
			if(UserType == "Employee" && qp.QuestionType != "Text" )
			{
				if(aa_AVE == null || (aa_AVE != null && aa_AVE.AnswerValue == "")){
					if(qp.Target.Contains("Employee"))
					{
						// Objectives questions whose parameters start with these prefixes are
						// exempt from needing a value. The employee path does not return here, so
						// the comment check still runs.
						if(!(qp.QuestionType == "Objectives" && (qp.QuestionParameters.StartsWith("EATBusiness") || qp.QuestionParameters.StartsWith("Not Carried - EATBusiness") || qp.QuestionParameters.StartsWith("DirectorNotCarried"))))
						{
							BlankAnswers = false;
						}
					}
				}
			}
			if(UserType == "Manager" && qp.QuestionType != "Text" )
			{
				// Unlike the employee path, a blank manager answer on a Manager-targeted question
				// returns at once. An exempt Objectives question therefore returns true without
				// any comment check.
				if(aa_AVM == null || ( aa_AVM != null && aa_AVM.AnswerValue == "")){
					if(qp.Target.Contains("Manager"))
					{
						if(qp.QuestionType == "Objectives" && (qp.QuestionParameters.StartsWith("EATBusiness") || qp.QuestionParameters.StartsWith("Not Carried - EATBusiness") || qp.QuestionParameters.StartsWith("DirectorNotCarried"))){

						} else {
							BlankAnswers = false;

						}
						return BlankAnswers;
					}
				}
			}
			// Comments are required unless the question type contains "NoComments" or is one of
			// these two types, and the parameters are not in the exempt list.
			if(!qp.QuestionType.Contains("NoComments") && !new string[]{"PrilevioBudgetNoPercentage", "ClickableSpiritTalentRating"}.Contains( qp.QuestionType))
			{
				if(!new string[]{"NoEmployeeComms", "EATBusinessPeople", "EATBusinessCustomer", "EATBusinessShareHolder","Not Carried - EATBusinessPeople", "Not Carried - EATBusinessCustomer", "Not Carried - EATBusinessShareHolder","DirectorNotCarriedObjectivePeople", "DirectorNotCarriedObjectiveCustomer", "DirectorNotCarriedObjectiveShareholder","DirectorNotCarriedStrength","DirectorNotCarriedAreas" }.Contains(qp.QuestionParameters))
				{
					List<string> CommentList = null;
					// Target must match exactly here, whereas the value check above uses Contains.
					// If the user type and target do not pair up, or no answer exists, CommentList
					// stays null and the question fails.
					if(UserType == "Employee" && new string[]{"Employee","EmployeeAndManager"}.Contains(qp.Target))
					{
						if(aa_AVE != null){
							// Comments are stored as one '~'-separated string. Empty pieces are
							// dropped, so "~~" yields no comments at all.
							CommentList = aa_AVE.Comments.Split(new char[]{'~'}, StringSplitOptions.RemoveEmptyEntries).ToList();
						}
					} else if(UserType == "Manager" && new string[]{"Manager", "EmployeeAndManager"}.Contains(qp.Target))
					{
						if(aa_AVM != null){
							CommentList = aa_AVM.Comments.Split(new char[]{'~'}, StringSplitOptions.RemoveEmptyEntries).ToList();
						}
					}
					if(CommentList!= null){
						bool b_containsValidComment = false;
						foreach(var comment in CommentList){
							// At least one comment must be longer than 10 characters after
							// trimming. For "Fine~Exceeded targets", the second piece has 16
							// characters, so it passes.
							if(comment.Trim().Length > 10){
								b_containsValidComment = true;
							}
						}
						if(!b_containsValidComment){
							BlankAnswers = false;
						}
					} else 
					{
						BlankAnswers = false;
					}
				}
			}
			return BlankAnswers;
		}

		/// <summary>
		/// Sets captions on btn_Submit and btn_Complete and makes them visible. Where no branch
		/// matches, the caption keeps whatever value it already had. A user flagged as both
		/// employee and manager gets the employee submit caption, but still gets the manager's
		/// complete button.
		/// </summary>
		private void SubmitButtonText()
		{
			if(b_UserEmployee)
			{
				btn_Submit.IsVisible = true;
				if(gl_SignOffProcess != null && gl_SignOffProcess.Link_Description == "Man - Emp")
				{
					btn_Submit.Text = "Complete Appraisal";
				} else if(aav_Assign.AppraisalStatus == "Awaiting Employee" && l_AppraisalAnswers != null && l_AppraisalAnswers.Count(c => c.MultiUserId != DataManager.MultiUser.MultiUserId && c.AppraisalAssignId == aav_Assign.AppraisalAssignId) > 0)
				{
					btn_Submit.Text = "Agree";
					if(DataManager.MultiUser.MultiId == 42177){
						btn_Submit.Text = "Complete Appraisal";
					}
				}
				else if(aav_Assign.AppraisalStatus == "Edited by Employee"){
					if(DataManager.MultiUser.MultiId != 39927){
						btn_Submit.Text = "Submit to Manager";
					} else {
						btn_Submit.Text = "Submit to Appraiser";
					}
				}
				else {
					btn_Submit.Text = "Submit to Manager";
				}
			} else if(b_UserManager)
			{
				btn_Submit.IsVisible = true;
				if(aav_Assign.AppraisalStatus == "Edited by Manager")
				{
					switch (DataManager.MultiUser.MultiId) {
					case 29712:
						if(Device.RuntimePlatform == Device.Android){
							btn_Submit.Text = "Submit";
						} else {
							btn_Submit.Text = "Submit to Colleague";
						}
						break;
					default:
						if(Device.RuntimePlatform == Device.Android){
							btn_Submit.Text = "Submit";
						} else {
							btn_Submit.Text = "Submit to Employee";
						}
						break;
					}
				} else {
					// Android gets the shorter caption "Submit" in every manager case.
					if(Device.RuntimePlatform == Device.Android){
						btn_Submit.Text = "Submit";
					} else {
						btn_Submit.Text = "Submit to Employee";
					}
				}
			}
			if(b_UserManager)
			{
				btn_Complete.IsVisible = true;
				// This first branch needs the current user to have answers of their own on this
				// assignment. Without them, an "Awaiting Manager" status drops through to the
				// later branch and its "Arrange a meeting / Complete" caption.
				if(aav_Assign.AppraisalStatus == "Awaiting Manager" && l_AppraisalAnswers != null && l_AppraisalAnswers.Count(c => c.MultiUserId == DataManager.MultiUser.MultiUserId && c.AppraisalAssignId == aav_Assign.AppraisalAssignId) > 0)
				{
					switch (DataManager.MultiUser.MultiId) {
					case 34147:
					case 42177:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Complete";
						} else {
							btn_Complete.Text = "Complete Appraisal";
						} 
						break;
					case 29517:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Complete";
						} else {
							btn_Complete.Text = "Complete Review";
						} 
						break;
					case 29712:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Finalise PCR";
						} else {
							btn_Complete.Text = "Submit & finalise PCR";
						} 
						break;
					case 67387:
						// For this MultiId, a caption is set only when every question with a
						// non-blank Target is targeted at "Manager". Otherwise the caption is left
						// unchanged.
						var SectionQuestions = l_AppraisalQuestions.Where(w => !String.IsNullOrWhiteSpace(w.Target)).ToList();
						if(SectionQuestions.Count(c => c.Target == "Manager") == SectionQuestions.Count)
						{
							if(Device.RuntimePlatform == Device.Android){
								btn_Complete.Text = "Complete";
							} else {
								btn_Complete.Text = "Complete Appraisal";
							} 
						}
						break;
					default:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Agree and Sign Off";
						} else {
							btn_Complete.Text = "Sign Off";
						} 
						break;

					}
				} else if(aav_Assign.AppraisalStatus == "Edited by Manager"){
					// This switch has no default, so other MultiIds keep the previous complete
					// caption while the status is "Edited by Manager".
					switch (DataManager.MultiUser.MultiId) {
					case 29517:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Complete";
						} else {
							btn_Complete.Text = "Complete Review";
						} 
						break;
					case 18870:
					case 39927:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Sign Off";
						} else {
							btn_Complete.Text = "Agree and Sign Off";
						} 
						break;
					case 29712:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Finalise PCR";
						} else {
							btn_Complete.Text = "Submit & finalise PCR";
						} 
						break;
					case 67387:
						var SectionQuestions = l_AppraisalQuestions.Where(w => !String.IsNullOrWhiteSpace(w.Target)).ToList();
						if(SectionQuestions.Count(c => c.Target == "Manager") == SectionQuestions.Count)
						{
							if(Device.RuntimePlatform == Device.Android){
								btn_Complete.Text = "Complete";
							} else {
								btn_Complete.Text = "Complete Appraisal";
							} 
						}
						break;
					}
				} else if(aav_Assign.AppraisalStatus == "Awaiting Manager"){
					switch (DataManager.MultiUser.MultiId) {
					case 29712:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Finalise PCR";
						} else {
							btn_Complete.Text = "Submit & finalise PCR";
						} 
						break;
					default:

						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Complete";
						} else {
							btn_Complete.Text = "Arrange a meeting / Complete";
						} 
						break;
					}

				} else if(aav_Assign.AppraisalStatus == "Awaiting Manager Final Comments"){
					switch (DataManager.MultiUser.MultiId) {
					case 29517:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Complete";
						} else {
							btn_Complete.Text = "Complete Review";
						} 
						break;
					default:
						if(Device.RuntimePlatform == Device.Android){
							btn_Complete.Text = "Complete";
						} else {
							btn_Complete.Text = "Complete Appraisal";
						} 
						break;
					}
				}

			}
			// Results mode selects the section titled "Results", draws its questions and marks it
			// in the picker. It then scrolls the view horizontally to x = 730 without awaiting the
			// animation.
			if(UserType == "Results")
			{
				var Section = l_AppraisalSections.FirstOrDefault(f => f.Title == "Results");
				DrawAppraisalQuestions(Section.AppraisalSectionId);
				SectionPicker(Section);
				sv_AppraialsScroller.ScrollToAsync(730,0,true);
			}
		}


		/// <summary>
		/// Rebuilds the section tab strip on the UI thread. Each tab is a one-column Grid holding a
		/// single Label, and the tap handlers below rely on that shape.
		/// </summary>
		private void DrawAppraisalSections(List<AppraisalSections> l_Sections)
		{
			Device.BeginInvokeOnMainThread (() => {
				sl_AppraisalSections.Children.Clear();

				// The introduction tab is always created and given a tap handler, but it is added
				// to the strip only when every condition below holds.
				g_Intro = new Grid()
				{
					BackgroundColor = DataManager.Options.SelectedTabBackground,
					HeightRequest = 40,
					Padding = new Thickness(6,0,6,0),
					ColumnSpacing = 0
				};
				g_Intro.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)});
				lbl_IntroTitle = new Label(){ 
					TextColor = DataManager.Options.SelectedTabText,
					VerticalOptions = LayoutOptions.Center, 
					FontSize = 13,
					HorizontalOptions = LayoutOptions.Center
				};
				lbl_IntroTitle.Text = "Introduction";
				g_Intro.Children.Add(lbl_IntroTitle);
				if(!aav_Assign.Title.StartsWith("LIVE - Half Year 2015") && !b_SpiritFullYearAppraisal){
					if(!(DataManager.MultiUser.MultiId == (int)Enums.Multi.OMS && aav_Assign.Title.StartsWith("Job Chat"))){
						if(!String.IsNullOrWhiteSpace(aav_Assign.Introduction)){
							sl_AppraisalSections.Children.Add(g_Intro);
							// When the introduction tab is shown, its content is drawn at once, so
							// it is the first view the user sees.
							DrawIntroMethod();
						}
					}
				}
				g_Intro.GestureRecognizers.Add(new TapGestureRecognizer(){
					Command = new Command(x => {
							// Resets every tab to unselected colours. The cast to Label assumes
							// each tab grid contains only labels.
							foreach (Grid grid in sl_AppraisalSections.Children) {
								grid.Opacity = 1;
								grid.BackgroundColor = DataManager.Options.TabBackground;
								foreach(View element in grid.Children)
								{
									((Label)element).TextColor = DataManager.Options.TabText;
								}
							}
							DrawIntroMethod();
						// Section id 0 is passed to stand for the introduction, since real
						// sections pass their own parsed ids.
						EnableOrDisableSubmitButton(0);
					
						
					})
				});
				// Tabs are laid out by SectionOrder, not by list order. The section id goes into
				// both ClassId values so the tap handler can recover it with int.Parse.
				foreach (var section in l_Sections.OrderBy(o => o.SectionOrder)) {
					Grid g_App = new Grid()
					{
						BackgroundColor = DataManager.Options.TabBackground,
						HeightRequest = 40,
						Padding = new Thickness(8,0,8,0),
						ColumnSpacing = 0,
						ClassId = section.AppraisalSectionId.ToString()
					};
					g_App.ColumnDefinitions.Add(new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)});
					Label lbl_Title = new Label(){ 
						ClassId = section.AppraisalSectionId.ToString(),
						TextColor = DataManager.Options.TabText,
						VerticalOptions = LayoutOptions.Center, 
						FontSize = 13,
						HorizontalOptions = LayoutOptions.Center
					};
					lbl_Title.Text = section.Title;
					g_App.Children.Add(lbl_Title);
					sl_AppraisalSections.Children.Add(g_App);
					g_App.GestureRecognizers.Add(new TapGestureRecognizer(){
						Command = new Command(x => {
							// Saving first keeps the current section's answers before the view
							// switches. A throwaway Button with ClassId "AutoSave" is passed as
							// the sender to Btn_Save_Clicked and kept in btn_AutoSave.
							Button autoSave = new Button();
							autoSave.ClassId = "AutoSave";
							btn_AutoSave = autoSave;
							Btn_Save_Clicked(btn_AutoSave, null);
							// The tab changes only once both answers and objectives are loaded;
							// otherwise the tap just performs the save.
							if(l_AppraisalAnswers != null && l_AppraisalObjectives != null){
								foreach (Grid grid in sl_AppraisalSections.Children) {
									grid.Opacity = 1;
									grid.BackgroundColor = DataManager.Options.TabBackground;
									foreach(View element in grid.Children)
									{
										((Label)element).TextColor = DataManager.Options.TabText;
									}
								}
								g_App.BackgroundColor = DataManager.Options.SelectedTabBackground;
								lbl_Title.TextColor = DataManager.Options.SelectedTabText;
								// i_SectionClicked records the selected section so other code can
								// read it after the redraw.
								i_SectionClicked = int.Parse(g_App.ClassId);
								DrawAppraisalQuestions(int.Parse(g_App.ClassId));
								EnableOrDisableSubmitButton(int.Parse(g_App.ClassId));
							}
						})
					});
				}
				// The rebuilt strip becomes the scroller's content and fades to full opacity over
				// 250 ms.
				sv_AppraialsScroller.Content = sl_AppraisalSections;
				sl_AppraisalSections.FadeTo(1,250);
			});
		}
	}

}

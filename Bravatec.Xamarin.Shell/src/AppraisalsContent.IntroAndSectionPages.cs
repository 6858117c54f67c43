/*
 * Builds the appraisal question area as either an introduction view or one section's page, with an
 * optional completion gauge and a Next Section button. DrawIntroMethod and DrawAppraisalQuestions
 * each clear sl_AppraisalQuestions, fill it, put it back into sv_AppQuestionsScroller and fade it
 * in. Moving to a section draws its page, highlights the tab grid whose ClassId matches the
 * section id, and then calls EnableOrDisableSubmitButton. That method reads
 * l_SectionsToEnableSubmit, keyed by appraisal id, to decide whether submit or complete can be
 * pressed. Sections are picked by SectionOrder, while the enable threshold compares section ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	public partial class AppraisalsContent : MenuContainerPage
	{
		/// <summary>
		/// Shows the introduction text in place of any section and marks the intro tab as selected.
		/// </summary>
		void DrawIntroMethod()
		{
            // Every UI change here is queued on the main thread, so the method can be called from
            // any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
				g_Intro.BackgroundColor = DataManager.Options.SelectedTabBackground;
				lbl_IntroTitle.TextColor = DataManager.Options.SelectedTabText;

                // Clearing first makes the intro replace whatever section was on screen.
                sl_AppraisalQuestions.Children.Clear();

				StackLayout sl_Intro = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					BackgroundColor = DataManager.Options.AppraisalIntroductionBackground,
					Spacing = 3
				};

				//Hack for one brand as they wanted a white background
				if (DataManager.Options.BrandingName == Branding.Loungers.ToString())
				{
					sl_Intro.BackgroundColor = Color.White;
				}

                // Android and "Windows" get a MyWebView with a fixed 500 height and ConvertUnicode
                // text. Other platforms get MyWebViewAutoHeight with
                // DecodeEncodedNonAsciiCharacters text. In each case the CSS background is read
                // from sl_Intro after the branding override, so the web view matches the panel
                // around it.
                if (Device.RuntimePlatform == Device.Android)
				{
					MyWebView wv_Intro = new MyWebView
					{
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Source = new HtmlWebViewSource { Html = "<html><head><style type=\"text/css\">html, body { background:" + HelperMethods.GetCssRgbString(sl_Intro.BackgroundColor) + "; }</style></head><body>" + aav_Assign.Introduction.ConvertUnicode() + "</body></html>" },
						HeightRequest = 500,
						OpenLinksInNewTab = true
					};

                    sl_Intro.Children.Add(wv_Intro);
                }
                else if (Device.RuntimePlatform == "Windows")
				{
					MyWebView wv_Intro = new MyWebView
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Source = new HtmlWebViewSource { Html = "<html><head><style type=\"text/css\">html, body { background:" + HelperMethods.GetCssRgbString(sl_Intro.BackgroundColor) + "; }</style></head><body>" + aav_Assign.Introduction.ConvertUnicode() + "</body></html>" },
						HeightRequest = 500,
						OpenLinksInNewTab = true
					};

					sl_Intro.Children.Add(wv_Intro);
				}
                else
				{
					MyWebViewAutoHeight wv_Intro = new MyWebViewAutoHeight
					{
						Source = new HtmlWebViewSource { Html = "<html><head><style type=\"text/css\">html, body { background:" + HelperMethods.GetCssRgbString(sl_Intro.BackgroundColor) + "; }</style></head><body>" + aav_Assign.Introduction.DecodeEncodedNonAsciiCharacters() + "</body></html>" }
					};
					sl_Intro.Children.Add(wv_Intro);
				}

				Grid g_Buttons = new Grid
				{
					Padding = new Thickness(0, 2)
				};

				Button btn_NextSection = new Button
				{
					FontSize = DataManager.Options.PrimaryTextSize,
					HeightRequest = 40,
					FontFamily = DataManager.Options.TextFamily,
					Text = "Next Section",
					BackgroundColor = DataManager.Options.ButtonBackground,
					TextColor = DataManager.Options.ButtonText,
                    FontAttributes = FontAttributes.Bold,
					BorderRadius = 0
				};

				g_Buttons.Children.Add(btn_NextSection);

				// The intro's Next Section always opens the section with the lowest SectionOrder.
				// First throws if l_AppraisalSections is empty.
				btn_NextSection.Clicked += (sender, e) =>
				{
					AppraisalSections currentAppSec = l_AppraisalSections.OrderBy(o => o.SectionOrder).First();
					// The order is: draw the page, then highlight its tab, then evaluate the
					// submit or complete button for that section id.
					DrawAppraisalQuestions(currentAppSec.AppraisalSectionId);
					SectionPicker(currentAppSec);
					EnableOrDisableSubmitButton(currentAppSec.AppraisalSectionId);
				};

				sl_Intro.Children.Add(g_Buttons);

                sl_AppraisalQuestions.Children.Add(sl_Intro);

                // DrawAppraisalQuestions swaps in a loading grid, so the questions layout has to
                // be set as the scroller content again here.
                sv_AppQuestionsScroller.Content = sl_AppraisalQuestions;

				sl_AppraisalQuestions.FadeTo(1, 250);
			});
		}

		/// <summary>
		/// Each child of sl_AppraisalSections is cast to Grid and each of its children to Label, so
		/// any other child type throws. A section with id 12 highlights the grid and labels whose
		/// ClassId is "12" and resets all others to the normal tab colours.
		/// </summary>
		void SectionPicker(AppraisalSections a_Sec)
		{
			//Set the selected / Unselected tabs
            foreach (Grid g in sl_AppraisalSections.Children)
            {
				if (g.ClassId == a_Sec.AppraisalSectionId.ToString())
				{
					g.BackgroundColor = DataManager.Options.SelectedTabBackground;
				}
				else
				{
					g.BackgroundColor = DataManager.Options.TabBackground;
				}

				foreach (Label l in g.Children)
				{
					if (l.ClassId == a_Sec.AppraisalSectionId.ToString())
					{
						l.TextColor = DataManager.Options.SelectedTabText;
					}
					else
					{
						l.TextColor = DataManager.Options.TabText;
					}
				}
			}
		}

		/// <summary>
		/// The argument is a section id. If no entry exists for the current appraisal id,
		/// FirstOrDefault returns a pair with a null Key and neither button changes.
		/// </summary>
		void EnableOrDisableSubmitButton(int i_IsEnabled)
		{
			//Enable the submit or complete button once the configured section is reached
			KeyValuePair<int?, int> val = l_SectionsToEnableSubmit.FirstOrDefault(f => f.Key == aav_Assign.AppraisalId);

            if (val.Key != null)
			{
				// Status matching is a case-insensitive substring test, and "employee" is checked
				// first. A status containing both words takes the employee branch.
				if (aav_Assign.AppraisalStatus.ToLower().Contains("employee"))
				{
					// Submit is enabled once the shown section id is at least the configured id.
					// For example, a threshold of 500 enables it on section 500 or 501 but not on
					// 499.
					if (i_IsEnabled >= val.Value)
					{
						btn_Submit.IsEnabled = true;
					}
					else
					{
						btn_Submit.IsEnabled = false;
					}


				}
				else if (aav_Assign.AppraisalStatus.ToLower().Contains("manager"))
				{
					// For a manager, the entry is removed and, for four specific appraisal ids,
					// added back with a different threshold. Because removing and re-adding gives
					// the same pair, repeated calls leave the list stable.
					l_SectionsToEnableSubmit.Remove(val);

					switch (val.Key)
					{
						case 458:
							l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(val.Key, 2747));
							break;
						case 468:
							l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(val.Key, 2812));
							break;
						case 1012:
							l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(val.Key, 6354));
							break;
						case 1013:
							l_SectionsToEnableSubmit.Add(new KeyValuePair<int?, int>(val.Key, 6358));
							break;
					}

					// For an appraisal id outside the switch, the entry is now gone, so this
					// lookup gives a default pair with Value 0. Complete is then enabled for any
					// non-negative section id. For appraisal 458 the threshold becomes 2747, so
					// section 2800 enables Complete.
					val = l_SectionsToEnableSubmit.FirstOrDefault(f => f.Key == aav_Assign.AppraisalId);

					if (i_IsEnabled >= val.Value)
					{
						btn_Complete.IsEnabled = true;
					}
					else
					{
						btn_Complete.IsEnabled = false;
					}

				}
			}
		}

        /// <summary>
        /// Shows a spinner, rebuilds the questions layout for one section through DrawPage, and
        /// adds a Next Section button only if a later section exists.
        /// </summary>
        public async Task DrawAppraisalQuestions(int i_Section)
		{
            Grid gLoading = new Grid();
            gLoading.BackgroundColor = Color.Transparent;
            sv_AppQuestionsScroller.Content = gLoading;

			ActivityIndicator sl_Loader = new ActivityIndicator
            {
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 30,
                IsEnabled = true,
				IsRunning = true
            };

			gLoading.Children.Add(sl_Loader);

			//Clear out the questions layout
			sl_AppraisalQuestions.Children.Clear();

			//Section completion percentage gauge
			if (DataManager.MultiUser.MultiId == 67479 && i_Section != 2807)
			{
				DrawCDGPercentageGuage(i_Section);
			}

            // Yielding lets the loading grid reach the screen before DrawPage does its work.
            await Task.Yield();
			await DrawPage(i_Section);

			#region Next Section Button
			Button btn_NextSection = new Button
            {
                FontSize = DataManager.Options.PrimaryTextSize,
                HeightRequest = 40,
                FontFamily = DataManager.Options.TextFamily,
                Text = "Next Section",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
				FontAttributes = FontAttributes.Bold,
                BorderRadius = 0,
				ClassId = "AutoSave"
            };

			// Single throws if the section id is missing or appears more than once.
			AppraisalSections aSec = l_AppraisalSections.Single(w => w.AppraisalSectionId == i_Section);

			// This list is computed once at draw time and captured by the click handler below. Its
			// first element is the next section by SectionOrder.
			List<AppraisalSections> l_Sec = l_AppraisalSections.Where(w => w.SectionOrder > aSec.SectionOrder).OrderBy(o => o.SectionOrder).ToList();
            if (l_Sec.Count > 0)
            {
				sl_AppraisalQuestions.Children.Add(btn_NextSection);
            }

			var mwv_Webview = new MyWebViewAutoHeight
			{
				Source = new HtmlWebViewSource { Html = "<html><head><style type=\"text/css\">html, body { background: tranparent; }</style></head><body></body></html>" },
				IsVisible = false
			};
			sl_AppraisalQuestions.Children.Add(mwv_Webview);

			// The current entry is saved through Btn_Save_Clicked before the next section is
			// drawn. The tab highlighting below repeats SectionPicker's logic.
			btn_NextSection.Clicked += (sender, e) =>
			{
                //Save entry and close keyboard
                Btn_Save_Clicked(btn_NextSection, null);

				//Get new section to draw
				AppraisalSections newAppSec = l_Sec.First();
				DrawAppraisalQuestions(newAppSec.AppraisalSectionId);

                //Set the selected / Unselected tabs
                foreach (Grid g in sl_AppraisalSections.Children)
                {
                    if (g.ClassId == newAppSec.AppraisalSectionId.ToString())
                    {
                        g.BackgroundColor = DataManager.Options.SelectedTabBackground;
                    }
                    else
                    {
                        g.BackgroundColor = DataManager.Options.TabBackground;
                    }

                    foreach (Label l in g.Children)
                    {
                        if (l.ClassId == newAppSec.AppraisalSectionId.ToString())
                        {
                            l.TextColor = DataManager.Options.SelectedTabText;
                        }
                        else
                        {
                            l.TextColor = DataManager.Options.TabText;
                        }
                    }
                }

                EnableOrDisableSubmitButton(newAppSec.AppraisalSectionId);
            };
			#endregion

			sv_AppQuestionsScroller.Content = sl_AppraisalQuestions;
			sl_AppraisalQuestions.FadeTo(1, 250);
        }

		/// <summary>
		/// The gauge is built only when exactly one AppraiserPicker question exists across all
		/// loaded questions, not just this section.
		/// </summary>
		void DrawCDGPercentageGuage(int i_Section)
		{
            if (l_AppraisalQuestions.Count(c => c.QuestionType == QuestionType.AppraiserPicker.ToString()) == 1)
            {
                List<AppraisalQuestions> aq_Questions = l_AppraisalQuestions.Where(w => w.AppraisalSectionId == i_Section).ToList();
                List<AppraisalAnswers> a_Answers = new List<AppraisalAnswers>();

				// Answers are counted for the signed-in user. A generic config admin sees the
				// appraised employee's answers instead.
				int i_MuidPercentage = DataManager.MultiUser.MultiUserId;
				if(b_GenericConfigAdminUser)
				{
					i_MuidPercentage = aav_Assign.EmployeeMultiUserId;
				}
									   
                foreach (AppraisalQuestions aq in aq_Questions)
                {
                    // Stored answers are looked up first, then pending updates. Each question
                    // counts at most once.
                    AppraisalAnswers ans = l_AppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == i_MuidPercentage);

                    if (ans == null)
                    {
                        ans = l_UpdatedAppraisalAnswers.FirstOrDefault(f => f.AppraisalQuestionId == aq.AppraisalQuestionId && f.MultiUserId == i_MuidPercentage);
                    }

                    if (ans != null)
                    {
                        a_Answers.Add(ans);
                    }
                }

                // Integer division rounds down, so 3 answered of 8 questions gives 300 / 8 = 37.
                var pct = a_Answers.Count * 100 / aq_Questions.Count;

                sl_AppraisalQuestions.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Italic,
                    Text = "Percentage Section Complete"
                });

                // The outer grid has 20-unit margins on both sides of a star column. The BoxView
                // spans all three columns as a 70-high dark band behind the bar.
                Grid gGuage = new Grid();
                gGuage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
                gGuage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                gGuage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Absolute) });
                gGuage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                gGuage.Children.Add(new BoxView { HeightRequest = 70, BackgroundColor = DataManager.Options.DarkGrey }, 0, 3, 0, 1);

                Grid gChildrenInner = new Grid();
                // There is one equal star column per question, so spanning n columns fills n over
                // total of the bar's width.
                for (int loopCount = 0; loopCount < aq_Questions.Count; loopCount++)
                {
                    gChildrenInner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                // The white button spans every column as the empty track.
                gChildrenInner.Children.Add(new Button
                {
                    HeightRequest = 30,
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                }, 0, aq_Questions.Count, 0, 1);

                if (a_Answers.Count > 0)
                {
                    // The pink button spans the answered count, so 3 of 8 covers three eighths of
                    // the track. It is added only when at least one answer exists, because a span
                    // of 0 is not allowed.
                    gChildrenInner.Children.Add(new Button
                    {
                        HeightRequest = 30,
                        BackgroundColor = Color.Pink,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    }, 0, 0);

                    // The span is set after Add on the last child added, which is the button just
                    // inserted.
                    gChildrenInner.Children[gChildrenInner.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, a_Answers.Count);
                }

                gChildrenInner.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = DataManager.Options.DarkText,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 13,
                    Text = pct + "%"
                }, 0, 0);

                // The percentage label spans all columns, so its text stays centred over the whole
                // bar.
                gChildrenInner.Children[gChildrenInner.Children.Count - 1].SetValue(Grid.ColumnSpanProperty, aq_Questions.Count);

                // The inner bar sits in the middle star column, between the two fixed margins.
                gGuage.Children.Add(gChildrenInner, 1, 2, 0, 1);

                sl_AppraisalQuestions.Children.Add(gGuage);
            }
		}
	}
}

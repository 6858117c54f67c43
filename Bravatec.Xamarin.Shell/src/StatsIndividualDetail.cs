/*
 * Builds a read-only page showing one learner's results for one course: a header with the course
 * icon, product name and a passed-in name, then six shaded label/value rows. The constructor does
 * all the work: it reads colours and fonts from the DataManager's Options, decides whether a reset
 * button applies, lays everything out in a grid and wraps it in a scroll view. When the button is
 * shown, its click handler calls one of three stored procedures through DataAccess, chosen by
 * course kind, with CourseResetCompleted as the callback. That callback moves to the main thread,
 * sets CourseReset on the held CourseStat, shows an alert and stops the loading indicator that the
 * handler started.
 */
using System;
using FFImageLoading.Forms;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class StatsIndividualDetail: MenuContainerPage
    {
        DataManager DataManager;
        /// <summary>
        /// Assigned only when the reset button is built, so it stays null on pages without the
        /// button; only the click handler and the reset callback use it.
        /// </summary>
        ActivityIndicator ai_Loading;
        /// <summary>
        /// Holds the constructor's StatInfo; the reset callback writes CourseReset on it after a
        /// successful call.
        /// </summary>
        CourseStat cs_CourseStat;

        /// <summary>
        /// CurrentName is only shown as the subtitle under the product name in the header.
        /// </summary>
        public StatsIndividualDetail(DataManager dataManager, CourseStat StatInfo, string CurrentName) : base(false)
        {
            this.DataManager = dataManager;
            cs_CourseStat = StatInfo;

            // With no configured image the page keeps its default background, and only the
            // background colour is applied.
            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = this.DataManager.Options.BackgroundImage;
            }

            this.BackgroundColor = this.DataManager.Options.PageBackground;
            this.Title = StatInfo.Product;
            //You can configure the navbar before you push the page

            NavigationPage.SetHasNavigationBar(this, dataManager.Options.ShowNavBarMenu);
            NavigationPage.SetHasBackButton(this, dataManager.Options.ShowNavbarButtons);

            // The button appears only when every nested check passes: a signed-in multi-user
            // exists, its ResitAdmin is set and equals 1, the course or current status is exactly
            // "Fail", the stat belongs to a different user than the viewer, and the course has not
            // been reset yet. For example, viewer 7 opening user 12's failed, unreset course sees
            // it; opening their own stats does not.
            bool ShowResetButton = false;
            if (this.DataManager.MultiUser != null)
            {
                // ResitAdmin is nullable, so it is checked for null before Value is read.
                if (this.DataManager.MultiUser.ResitAdmin != null)
                {
                    if (this.DataManager.MultiUser.ResitAdmin.Value == 1)
                    {
                        if (StatInfo.CourseStatus == "Fail" || StatInfo.CurrentStatus == "Fail")
                        {
                            if (StatInfo.MultiUserId != this.DataManager.MultiUser.MultiUserId)
                            {
                                // The callback later sets CourseReset to 1, but this page is
                                // already built; the check only takes effect on a newly created
                                // page.
                                if (cs_CourseStat.CourseReset == 0)
                                {
                                    ShowResetButton = true;
                                }
                            }
                        }
                    }
                }
            }

            // A single-cell wrapper that carries the page background under the details grid.
            var mainGrid = new Grid() 
            { 
                BackgroundColor = this.DataManager.Options.PageBackground
            };

            var detailsGrid = new Grid()
            {   
                RowSpacing = 3,
                Padding = new Thickness(0,5),
            };

            // Row 0 holds the header, row 1 stays empty as a gap, and rows 2 to 7 hold the six
            // stat rows.
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); 
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); 
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); 
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); 
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); 
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); 
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Row 8 exists only for the reset button, so its row count matches the ShowResetButton
            // decision made above.
            if (ShowResetButton)
            {
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }

            // A thin fixed-height final row after the star rows; it is row 8 without the button
            // and row 9 with it.
            detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });

            // Columns are a 10-unit margin, a label column, a value column and another 10-unit
            // margin; the star columns split the rest 5:3, so 340 free units give 212.5 for labels
            // and 127.5 for values.
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute)}); 
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }); 
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }); 
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute)});


            var headStackLayout = new StackLayout
            {
                BackgroundColor = this.DataManager.Options.AlternatingRowBackground2,
                Padding = 10,
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };

            // The header takes its row from the default, row 0, and spans all four columns,
            // margins included.
            Grid.SetColumnSpan(headStackLayout, 4);

            headStackLayout.Children.Add(new FFImageLoading.Forms.CachedImage
                {
                    Source = HelperMethods.GetUrl(StatInfo.ProductIconUrl),
                    WidthRequest = 1,
                    HeightRequest = 1,
                    DownsampleHeight = 1,
                    DownsampleWidth = 1,
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center,
                });

            var immediateStackInner = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 4,
            };

            immediateStackInner.Children.Add(new Label
            {
                FontSize = 20,
                TextColor = this.DataManager.Options.DarkText,
                Text = StatInfo.Product,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Bold
            });

            immediateStackInner.Children.Add(new Label
            {
                FontSize = 14,
                TextColor = this.DataManager.Options.DarkText,
                Text = CurrentName,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
            });
            

            headStackLayout.Children.Add(immediateStackInner);

            detailsGrid.Children.Add(headStackLayout);

            // The left, right, top, bottom overload spans columns 0 to 4 and rows 2 to 3, so this
            // band fills row 2 edge to edge. Bands alternate between the two row colours and are
            // added before their labels, so the labels draw on top.
            detailsGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.AlternatingRowBackground1 }, 0, 4, 2, 3);

            // The left, top overload places one cell: column 1, row 2.
            detailsGrid.Children.Add(new Label
                {
                    Text = "Course Status",
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                },
                1, 2);

            detailsGrid.Children.Add(new Label
                {
                    Text = StatInfo.CourseStatus,
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.None,
                },
                2, 2);

            detailsGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.AlternatingRowBackground2 }, 0, 4, 3, 4);

            detailsGrid.Children.Add(new Label
                {
                    Text = "Course Progress",
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                },
                1, 3);

            // A "Complete" course always shows 100%. Otherwise a null percentage becomes 0 and is
            // rounded half away from zero, so 42.5 gives "43%" and 42.49 gives "42%".
            detailsGrid.Children.Add(new Label
                {
                    Text = StatInfo.CourseStatus == "Complete" ? "100%" : Convert.ToInt32(Math.Round(StatInfo.PercentPagesComplete.GetValueOrDefault(),0,MidpointRounding.AwayFromZero)).ToString() + "%",
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.None,
                },
                2, 3);

            detailsGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.AlternatingRowBackground1 }, 0, 4, 4, 5);

            detailsGrid.Children.Add(new Label
                {
                    Text = "Correct Answers",
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                },
                1, 4);

            // Shows correct over total as written, for example "7/10", with no percentage.
            detailsGrid.Children.Add(new Label
                {
                    Text = StatInfo.TotalCorrect.ToString() + "/" + StatInfo.TotalQuestions.ToString(),
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.None,
                },
                2, 4);

            detailsGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.AlternatingRowBackground2 }, 0, 4, 5, 6);

            detailsGrid.Children.Add(new Label
                {
                    Text = "Course Time",
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                },
                1, 5);

            // Null becomes 0, shown as "0 minutes". Math.Round without a mode rounds halves to
            // even, so 2.5 gives 2 and 3.5 gives 4, unlike the away-from-zero rounding in the
            // progress row.
            int CourseTime = StatInfo.CourseTime.HasValue ? Convert.ToInt32(Math.Round(StatInfo.CourseTime.Value, 0)) : 0;

            // Only exactly 1 uses the singular; 0 and every other value read "minutes".
            detailsGrid.Children.Add(new Label
                {
                    Text = CourseTime.ToString() + (CourseTime == 1 ? " minute" : " minutes"),
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.None,
                },
                2, 5);

            detailsGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.AlternatingRowBackground1 }, 0, 4, 6, 7);

            detailsGrid.Children.Add(new Label
                {
                    Text = "Exam Time",
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                },
                1, 6);

            // Same null and rounding rules as course time.
            int ExamTime = StatInfo.ExamTime.HasValue ? Convert.ToInt32(Math.Round(StatInfo.ExamTime.Value, 0)) : 0;

            detailsGrid.Children.Add(new Label
                {
                    Text = ExamTime.ToString() + (ExamTime == 1 ? " minute" : " minutes"),
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.None,
                },
                2, 6);

            detailsGrid.Children.Add(new BoxView { BackgroundColor = this.DataManager.Options.AlternatingRowBackground2 }, 0, 4, 7, 8);

            // Both the label and the value switch on the same "Complete" test, so the caption
            // always matches the date shown.
            detailsGrid.Children.Add(new Label
                {
                    Text = StatInfo.CourseStatus == "Complete" ? "Pass Date" : "Last Accessed",
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                },
                1, 7);

            // Complete courses show LastQuestion and other courses show ActionDate; either one,
            // when null, becomes "N/A". The format is day first with a two-digit year and a
            // 24-hour time.
            detailsGrid.Children.Add(new Label
                {
                    Text = StatInfo.CourseStatus == "Complete" ? StatInfo.LastQuestion == null ? "N/A" : StatInfo.LastQuestion.Value.ToString("dd/MM/yy HH:mm") : StatInfo.ActionDate == null ? "N/A" : StatInfo.ActionDate.Value.ToString("dd/MM/yy HH:mm"),
                    TextColor = this.DataManager.Options.DarkText,
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.None,
                },
                2, 7);

            if (ShowResetButton)
            {
                var btn_ResetCourse = new BackgroundButton
                {
                    IsEnabled = true,
                    FontFamily = this.DataManager.Options.TextFamily,
                    FontSize = this.DataManager.Options.LargeTextSize,
                    Text = "Reset Course",
                    BackgroundColor = this.DataManager.Options.ButtonBackground,
                    TextColor = this.DataManager.Options.ButtonText,
                    FontAttributes = FontAttributes.Bold,
                    BorderRadius = this.DataManager.Options.MainButtonBorders,
                };

                // Disabling the button stops a second request while one is running; the callback
                // does not enable it again, so it stays disabled for the rest of this page's life.
                btn_ResetCourse.Clicked += (sender, e) =>
                {
                    this.DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Reset - Reset Course Button");
                    btn_ResetCourse.IsEnabled = false;
                    // ai_Loading is assigned further down in the constructor, but this handler
                    // runs only on a click after construction, so the indicator exists by then.
                    ai_Loading.IsRunning = true;
                    ai_Loading.IsVisible = true;

                    // The SCORM check comes first: any used product with the same ProductId and a
                    // launch URL sends the reset there, even when CustomCourse is also true. Only
                    // this branch passes the viewer's id as CreateId; the other two pass a
                    // Fail_Threshold of 10 instead.
                    if (this.DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == StatInfo.ProductId && f.ScormLaunchUrl != null) != null)
                    {
                        this.DataManager.DataAccess.CallProcedure(
                            this.DataManager.SessionId,
                            "ScormCourseReset",
                            new List<Param>()
                            {
                                new Param("MultiUserId", StatInfo.MultiUserId),
                                new Param("ProductId", StatInfo.ProductId),
                                new Param("CreateId", this.DataManager.MultiUser.MultiUserId),
                            },
                            new AsyncCallback(CourseResetCompleted)
                        );

                    }
                    else if (StatInfo.CustomCourse)
                    {
                        // Custom courses send the stat's ProductId under the parameter name
                        // CustomCourseId.
                        this.DataManager.DataAccess.CallProcedure(
                            this.DataManager.SessionId,
                            "Reset_Failed_Custom_Course",
                            new List<Param>()
                            {
                                new Param("MultiUserId", StatInfo.MultiUserId),
                                new Param("CustomCourseId", StatInfo.ProductId),
                                new Param("Fail_Threshold", 10),
                            },
                            new AsyncCallback(CourseResetCompleted)
                        );
                    }
                    else
                    {
                        this.DataManager.DataAccess.CallProcedure(
                            this.DataManager.SessionId,
                            "Reset_Failed_Course",
                            new List<Param>()
                            {
                                new Param("MultiUserId", StatInfo.MultiUserId),
                                new Param("ProductId", StatInfo.ProductId),
                                new Param("Fail_Threshold", 10),
                            },
                            new AsyncCallback(CourseResetCompleted)
                        );
                    }
                };

                // The button fills row 8 across all four columns.
                detailsGrid.Children.Add(btn_ResetCourse, 0, 4, 8, 9);

                // Starts hidden and stopped; the click handler shows it and the callback hides it.
                ai_Loading = new ActivityIndicator()
                {
                    IsVisible = false,
                    IsRunning = false,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                };

                // Spans every column and rows 0 to 8 so it centres over the whole details area;
                // added last, it draws above the other children.
                detailsGrid.Children.Add(ai_Loading, 0, 4, 0, 9);
            }

            mainGrid.Children.Add(detailsGrid);

            // The scroll view lets the grid scroll when the rows and button are taller than the
            // screen.
            this.Content = new ScrollView { Padding = 0, Content = mainGrid };
        }

        /// <summary>
        /// The result is never inspected, so the success alert appears whenever DataAccess invokes
        /// this callback. The try covers only queueing the delegate; the lambda runs later on the
        /// main thread, so exceptions thrown inside it do not reach this catch.
        /// </summary>
        void CourseResetCompleted(IAsyncResult result)
        {
            try
            {
                // The callback may run off the UI thread, so the model update and all view changes
                // are posted to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    cs_CourseStat.CourseReset = 1;

                    // The alert is not awaited, so the indicator stops at once rather than after
                    // OK is tapped.
                    DisplayAlert("Success", "This course has been reset. NB. Stats can take approx 2 hours to update", "OK");
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                this.DataManager.GenericFaultHandling(ex);
            }
        }

    }
}

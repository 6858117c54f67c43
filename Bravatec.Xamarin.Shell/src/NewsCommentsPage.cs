/*
 * Shows the comments on one news item and lets the user add, amend or soft-delete them. The
 * constructor asks the data layer for the item's comments. Its callback stores them in
 * l_NewsComments, and DrawPage then rebuilds the whole layout from that list on the main thread
 * and sends the new comment count back to whichever parent page was given. Submitting, amending
 * and deleting all call the same stored procedure, and on success each one updates l_NewsComments
 * and redraws. clickedNews and the submit button's text are shared state that link the per-comment
 * options sheet to the next submit.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Comments page for one news item. Either parent page may be null, and only the non-null ones
    /// receive count updates.
    /// </summary>
    public class NewsCommentsPage : MenuContainerPage
    {
        private DataManager DataManager;
        private NewsView vn_ParentPage;
        private NewsPage n_NewsParentPage;
        /// <summary>
        /// The news item whose comments are shown. Its NewsId keys every procedure call, and its
        /// CreateId gives the item's creator edit rights on all comments.
        /// </summary>
        private NewsWithReadFlag n_NewsItem;
        private EditorAutoHeight e_Comment;
        private Button btn_Comment;
        private BoxView bv_Spacer;
        /// <summary>
        /// Local copy of the comments. Every DrawPage call rebuilds the view from this list, so a
        /// change made here appears after the next redraw.
        /// </summary>
        private List<NewsComments_View> l_NewsComments = new List<NewsComments_View>();
        private StackLayout sl;
        private Grid g_Layout;
        /// <summary>
        /// Comment picked in the options sheet. When the submit button reads "Submit Amend", the
        /// submit updates this entry instead of creating a new one; a plain submit sets it back to
        /// null.
        /// </summary>
        private NewsComments_View clickedNews;
        private ScrollView sv;
        private ScrollView sv_Main;
        /// <summary>
        /// Recomputed by AddComment for each comment drawn, so it only holds the result for the
        /// comment most recently added.
        /// </summary>
        private bool b_AbilityToDeleteComments;
        /// <summary>
        /// One recognizer shared by the name and date overlay of every comment. Tap_Tapped tells
        /// the comments apart by the sender's ClassId.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        /// <summary>
        /// Debounce flag. It is set on a tap and cleared by a one-second timer, so repeated taps
        /// cannot push several profile pages.
        /// </summary>
        private bool b_Tapped;
        /// <summary>
        /// The page stays empty until GetNewsItemCommentsCompleted runs, because all controls are
        /// built in DrawPage.
        /// </summary>
        public NewsCommentsPage(DataManager dataManager, NewsView ParentPage, NewsPage NewsParentPage, NewsWithReadFlag NewsItem)
            : base(false)
        {
            DataManager = dataManager;
            vn_ParentPage = ParentPage;
            n_NewsParentPage = NewsParentPage;
            n_NewsItem = NewsItem;

            if (DataManager.Options.BackgroundImage != null)
                this.BackgroundImage = DataManager.Options.BackgroundImage;

            BackgroundColor = DataManager.Options.PageBackground;

            Title = "Comments";
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            tap.Tapped += Tap_Tapped;

            // Asynchronous call. The result arrives in GetNewsItemCommentsCompleted, possibly on a
            // background thread.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetNewsComments", new List<Param> { new Param { Name = "NewsId", Value = n_NewsItem.NewsId } }, GetNewsItemCommentsCompleted);
        }

        private void GetNewsItemCommentsCompleted(IAsyncResult result)
        {
            try
            {
                // Replaces the whole local list with the server's rows, including inactive ones;
                // DrawPage filters those out.
                l_NewsComments = DataManager.DataAccess.GetList<NewsComments_View>(result);

                // Building controls has to happen on the UI thread, so drawing is marshalled
                // there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawPage();
                });
            }
            catch (Exception e)
            {
                // A failure to load leaves the page without content.
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Builds a fresh layout each time it is called, replacing sl, e_Comment, btn_Comment and
        /// both scroll views. Any text typed into the old editor is lost, and any reference to the
        /// old controls goes stale.
        /// </summary>
        private void DrawPage()
        {
            g_Layout = new Grid { BackgroundColor = DataManager.Options.PageBackground };

            // Row 0 (star) holds the scrolling comment list, and row 1 (auto) holds the input area
            // under it.
            g_Layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            sl = new StackLayout
            {
                Padding = 5,
                Spacing = 5
            };

            // Only entries whose Active is not false are drawn, oldest first. An amended comment
            // gets a new CommentDate and so moves to the end.
            foreach (var NCV in l_NewsComments.Where(w => w.Active != false).OrderBy(o => o.CommentDate))
            {
                AddComment(NCV.Commenter, NCV.CommentDate, NCV.Comments, false, NCV.MultiUserId, NCV.NewsCommentsId);

                // This branding adds a one-pixel divider after each comment. The dividers are
                // BoxViews, so the Grid-based count ignores them.
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    BoxView line = new BoxView
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    sl.Children.Add(line);
                }
            }

            // Input area: the editor goes in row 0 (auto height), and the submit button in a fixed
            // 44-unit row 1.
            Grid CommentStack = new Grid
                {
                    Padding = 8,
                    BackgroundColor = DataManager.Options.AlternatingRowBackground2,
                    ColumnSpacing = 8
                };
            CommentStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            CommentStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            CommentStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44, GridUnitType.Absolute) });

            e_Comment = new EditorAutoHeight()
            {
                BackgroundColor = DataManager.Options.SearchBar,
                TextColor = DataManager.Options.DarkText,
            };
            // These assignments override the initializer values, so the editor ends up with the
            // page background.
            e_Comment.BackgroundColor = DataManager.Options.PageBackground;
            e_Comment.TextColor = DataManager.Options.DarkText;
            // On platforms other than Android, the editor's Completed event submits just as the
            // button does.
            e_Comment.Completed += (s, e) =>
            {
                if (Device.OS != TargetPlatform.Android)
                    btn_Comment_Clicked(null, null);
            };

            CommentStack.Children.Add(e_Comment, 0, 0);

            btn_Comment = new BackgroundButton()
            {
                Text = "Submit",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontFamily = DataManager.Options.TextFamily,
                FontSize = DataManager.Options.SecondaryTextSize,
                BorderRadius = DataManager.Options.MainButtonBorders,
                WidthRequest = 100,
            };
            btn_Comment.Clicked += btn_Comment_Clicked;

            // The spacer is added after the comments, so it is the last child of sl. The comment
            // count skips it.
            bv_Spacer = new BoxView { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent };
            sl.Children.Add(bv_Spacer);

            CommentStack.Children.Add(btn_Comment, 0, 1);

            sv = new ScrollView
            {
                Content = sl,
            };

            // With no position given, the list goes to row 0 and column 0; the input grid goes to
            // row 1.
            g_Layout.Children.Add(sv);
            g_Layout.Children.Add(CommentStack, 0, 1);

            // The outer scroll view wraps the whole grid. NewsIconTap_Tapped uses it to scroll the
            // input area into view when editing.
            sv_Main = new ScrollView
            {
                Content = g_Layout
            };
            this.Content = sv_Main;

            // Runs after sl holds every comment row, so the count matches what was just drawn.
            UpdateCommentsCountOnPreviousPage();
        }

        /// <summary>
        /// Whitespace-only text is ignored. The button stays disabled until the save callback
        /// re-enables it, which blocks double submits. If the save fails or throws, the button is
        /// re-enabled so the user can try again.
        /// </summary>
        private void btn_Comment_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e_Comment.Text))
            {
                btn_Comment.IsEnabled = false;

                DataManager.RecordActivity(Activities.SubmitNewsComment, "News - Comments Page - Submit Button");

                int? i_NewsCommentsId = null;

                // A new comment is posted under the current user.
                int MultiUserId = DataManager.MultiUser.MultiUserId;

                // An amend keeps the original comment's id and author, so an admin or the news
                // creator editing someone else's comment does not take it over.
                if (btn_Comment.Text == "Submit Amend" && clickedNews != null)
                {
                    i_NewsCommentsId = clickedNews.NewsCommentsId;
                    MultiUserId = clickedNews.MultiUserId;
                }
                else
                    clickedNews = null;

                // With NewsCommentsId left null the procedure creates a comment; with an id it
                // updates that comment. The text is encoded before it is sent.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_NewsComments", new List<Param> {
                    new Param { Name = "NewsId", Value = n_NewsItem.NewsId },
                    new Param { Name = "MultiUserId", Value = MultiUserId},
                    new Param { Name = "Comments", Type = "nvarchar", Value = e_Comment.Text.EncodeNonAsciiCharacters().ConvertUnicode()},
                    new Param { Name = "CommentDate", Type = "datetime", Value = DateTime.Now, },
                    new Param { Name = "Active", Value = 1},
                    new Param { Name = "NewsCommentsId", Value = i_NewsCommentsId},
                }, AddNewsCommentCompleted);
            }
        }

        /// <summary>
        /// Counts comment rows as the Grid children of sl, skipping the spacer and any dividers.
        /// For example, 3 comments plus the spacer gives a count of 3.
        /// </summary>
        private void UpdateCommentsCountOnPreviousPage()
        {
            // Single throws unless the parent's list holds this NewsId exactly once.
            if (n_NewsParentPage != null)
            {
                n_NewsParentPage.l_News.Single(s => s.NewsId == n_NewsItem.NewsId).NoOfComments = sl.Children.OfType<Grid>().Count();
                n_NewsParentPage.DrawNewsList();
            }

            if (vn_ParentPage != null)
                vn_ParentPage.SetCommentCount(sl.Children.OfType<Grid>().Count());
        }

        /// <summary>
        /// Success is judged by whether the procedure returned at least one id row. The first row's
        /// id becomes the NewsCommentsId of a new comment.
        /// </summary>
        private void AddNewsCommentCompleted(IAsyncResult result)
        {
            try
            {
                List<IdObj> l_Id = DataManager.DataAccess.GetList<IdObj>(result);

                if (l_Id.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Amend path: the cached entry is updated in place and moved to the end of
                        // the list. It is not fetched again.
                        if (clickedNews != null)
                        {
                            l_NewsComments.Remove(clickedNews);

                            // The editor text is read before DrawPage replaces e_Comment. Reading
                            // it after the redraw would return the empty new editor.
                            clickedNews.Comments = e_Comment.Text.ConvertUnicode();
                            clickedNews.CommentDate = DateTime.Now;

                            l_NewsComments.Add(clickedNews);

                            clickedNews = null;
                        }
                        else
                        {
                            l_NewsComments.Add(new NewsComments_View
                            {
                                Comments = e_Comment.Text.ConvertUnicode(),
                                Commenter = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname,
                                CommentDate = DateTime.Now,
                                NewsCommentsId = l_Id[0].Id,
                                NewsId = n_NewsItem.NewsId,
                                MultiUserId = DataManager.MultiUser.MultiUserId
                            });
                        }

                        // The redraw creates a new editor and button. The next three lines act on
                        // those new controls and reset the page to plain submit mode.
                        DrawPage();
                        e_Comment.Text = "";

                        btn_Comment.IsEnabled = true;
                        btn_Comment.Text = "Submit";
                    });
                }
                else
                {
                    // An empty result means nothing was saved. The text stays in the editor, so
                    // the user can retry.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_Comment.IsEnabled = true;
                        DisplayAlert("Oops!", "Something went wrong. Please try again", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // ex is captured by the lambda, so the alert shows the message of the exception
                // caught here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_Comment.IsEnabled = true;
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Appends one comment row to sl. i_MuId is the comment author's id and i_NewsCommentId is
        /// the comment's id. Both are stored in ClassId strings for the tap handlers.
        /// </summary>
        private void AddComment(string Commenter, DateTime CommentDate, string Comments, bool NewComment, int i_MuId, int i_NewsCommentId)
        {
            // Edit rights go to the comment's author, the news item's creator, or a user whose
            // Admin value is 1.
            if (i_MuId == DataManager.MultiUser.MultiUserId || n_NewsItem.CreateId == DataManager.MultiUser.MultiUserId || (DataManager.MultiUser.Admin == 1 && DataManager.MultiUser.Admin.HasValue))
                b_AbilityToDeleteComments = true;
            else
                b_AbilityToDeleteComments = false;

            Grid CommentStack = new Grid
            {
                Padding = 8,
                BackgroundColor = DataManager.Options.AlternatingRowBackground2,
                ColumnSpacing = 14
            };
            CommentStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The 50-unit second column for the options icon exists only when the option is on and
            // the user has rights. MoreStack is placed in that column.
            if (DataManager.Options.ShowNewsCommentMore && b_AbilityToDeleteComments)
                CommentStack.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });

            CommentStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var CommenterStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
            };
            CommenterStack.Children.Add(new Label { HorizontalOptions = LayoutOptions.Start, Text = Commenter, TextColor = DataManager.Options.DarkText, FontSize = 13, FontAttributes = FontAttributes.Bold });
            CommenterStack.Children.Add(new Label { Text = CommentDate.ToString("dd/MM/yy HH:mm"), TextColor = DataManager.Options.DarkText, FontSize = 12, HorizontalOptions = LayoutOptions.Start });
            CommentStack.Children.Add(CommenterStack);

            // Row 0 holds the name and date, and row 1 (added implicitly) holds the comment text.
            CommentStack.Children.Add(new Label { VerticalOptions = LayoutOptions.Center, Text = Comments.DecodeEncodedNonAsciiCharacters(), TextColor = DataManager.Options.DarkText, FontSize = 14, }, 0, 1);

            // A transparent overlay on the name and date cell. Its ClassId carries the author's id
            // to Tap_Tapped.
            BoxView bv_Edit = new BoxView
            {
                ClassId = i_MuId.ToString(),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            CommentStack.Children.Add(bv_Edit);
            // The shared recognizer is attached and then detached when ShowNewsCommentMore is off,
            // which leaves the overlay inert.
            bv_Edit.GestureRecognizers.Add(tap);

            if (!DataManager.Options.ShowNewsCommentMore)
                bv_Edit.GestureRecognizers.Remove(tap);

            // When NewComment is true, the row is inserted two places before the end instead of
            // being appended.
            if (NewComment)
                sl.Children.Insert(sl.Children.Count - 2, CommentStack);
            else
                sl.Children.Add(CommentStack);

            // Options icon for users with edit rights. A transparent BoxView laid over the icon
            // receives the tap.
            if (b_AbilityToDeleteComments)
            {
                Grid MoreStack = new Grid()
                {
                    Margin = new Thickness(0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    VerticalOptions = LayoutOptions.Center
                };

                var NewsIconTap = new TapGestureRecognizer();
                NewsIconTap.Tapped += NewsIconTap_Tapped;

                CachedImageExtended NewsIcon = new CachedImageExtended
                {
                    Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.MoreIcon.png"),
                    HorizontalOptions = LayoutOptions.Center,
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 30
                };

                MoreStack.Children.Add(NewsIcon, 0, 0);
                var NewsIconStack = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                MoreStack.Children.Add(NewsIconStack, 0, 0);

                // The comment's id travels in ClassId. NewsIconTap_Tapped matches it against
                // NewsCommentsId as a string.
                NewsIconStack.ClassId = i_NewsCommentId.ToString();
                NewsIconStack.GestureRecognizers.Add(NewsIconTap);
                CommentStack.Children.Add(MoreStack, 1, 0);

                // With the option off, the icon grid is built and then removed. This matches the
                // missing second column.
                if (!DataManager.Options.ShowNewsCommentMore)
                    CommentStack.Children.Remove(MoreStack);
            }
        }

        /// <summary>
        /// Opens the author's profile from a tap on the name and date area.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            var box = (BoxView)sender;

            if (!b_Tapped && !DataManager.HidePersonalProfile)
            {
                b_Tapped = true;

                int i_MuId = 0;
                // A ClassId that does not parse leaves i_MuId at 0, so no navigation happens. The
                // debounce timer is still started.
                int.TryParse(box.ClassId, out i_MuId);

                if (i_MuId > 0)
                {
                    if (!DataManager.Options.ShowNewsCommentMore)
                        return;

                    Navigation.PushAsync(new UserProfile(DataManager, i_MuId, false, true, this));
                }


                // Returning false makes the timer fire once, releasing the debounce after one
                // second.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    b_Tapped = false;
                    return false;
                });
            }
        }

        /// <summary>
        /// Shows the options sheet for the tapped comment and acts on the user's choice.
        /// </summary>
        private async void NewsIconTap_Tapped(object sender, EventArgs e)
        {
            // Resets any earlier amend mode. Only choosing Edit Post sets it again.
            btn_Comment.Text = "Submit";
            var bv = (BoxView)sender;
            // First throws if the id is not in l_NewsComments. For example, a ClassId of "42"
            // matches the entry whose NewsCommentsId is 42.
            clickedNews = l_NewsComments.First(f => f.NewsCommentsId.ToString() == bv.ClassId);

            var actionSheetOptions = new List<string> { "View Personal Profile", "Edit Post", "Delete Post" };

            // Users who may not view profiles only get the Edit Post and Delete Post options.
            if (DataManager.HidePersonalProfile)
                actionSheetOptions.Remove("View Personal Profile");

            string[] actionSheetOptions2 = actionSheetOptions.ToArray();

            var action = await DisplayActionSheet("Options", "Cancel", null, actionSheetOptions2);

            switch (action)
            {
                case "View Personal Profile":
                    await Navigation.PushAsync(new UserProfile(DataManager, clickedNews.MultiUserId, false, true, this));
                    break;
                case "Edit Post":
                    // Loads the stored text into the editor and switches the button to "Submit
                    // Amend". The next submit then updates this comment.
                    e_Comment.Text = clickedNews.Comments.ConvertUnicode();
                    e_Comment.Focus();
                    btn_Comment.Text = "Submit Amend";
                    // Picks the last Grid child of g_Layout, which is the input area, and scrolls
                    // the outer view to it.
                    var g = (Grid)g_Layout.Children.LastOrDefault(l => l.GetType().ToString().EndsWith("Grid"));
                    if (g != null)
                        await sv_Main.ScrollToAsync(g, ScrollToPosition.End, true);
                    break;
                case "Delete Post":
                    if (await DisplayAlert("Notice", "Are you sure that you want to delete this comment?", "Yes", "Cancel"))
                    {
                        // Soft delete: the same procedure is called with the comment's stored
                        // values and Active set to 0. The server row is kept but no longer listed.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_NewsComments", new List<Param>{
                            new Param { Name = "NewsId", Value = clickedNews.NewsId },
                            new Param { Name = "MultiUserId", Value = clickedNews.MultiUserId},
                            new Param { Name = "Comments", Value = clickedNews.Comments},
                            new Param { Name = "CommentDate", Type = "datetime", Value = clickedNews.CommentDate, },
                            new Param { Name = "Active", Value = 0},
                            new Param { Name = "NewsCommentsId", Value = clickedNews.NewsCommentsId},
                        }, DeleteCommentCompleted);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Like the add callback, exceptions are shown in an alert. The local entry is removed
        /// before redrawing, because the cached copy still has Active set.
        /// </summary>
        private void DeleteCommentCompleted(IAsyncResult ar)
        {
            try
            {
                if (DataManager.DataAccess.GetList<IdObj>(ar).Count > 0)
                {
                    // Removes the entry from the list on the callback thread before the redraw is
                    // queued. Without this step the deleted comment would reappear, because the
                    // list is not fetched again.
                    l_NewsComments.Remove(clickedNews);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DrawPage();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Oops!", "Something went wrong. Please try again", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }
    }
}

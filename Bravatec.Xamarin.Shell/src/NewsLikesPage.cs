/*
 * Shows who has liked a news item and lets the current user add their own like. The constructor
 * starts an asynchronous stored-procedure call for the item's likes. Its completion callback
 * parses the result and hands DrawPage to the main thread, which builds the layout. DrawPage
 * offers a like button only when the current user is not already in the list. Clicking it adds a
 * local row and calls a second procedure, whose completion pushes the new count back to whichever
 * parent page or item was supplied. Each liker row carries the user id in a ClassId so one shared
 * tap handler can open that user's profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using HtmlAgilityPack;
using Xamarin.Forms.Maps;
using Bravatec.Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class NewsLikesPage : MenuContainerPage
    {
        private DataManager DataManager;
        /// <summary>
        /// Either parent reference may be null; AddNewsLikeCompleted checks each one before
        /// updating it.
        /// </summary>
        private NewsView vn_ParentPage;
        private NewsPage n_NewsParentPage;
        private NewsWithReadFlag n_NewsItem;
        /// <summary>
        /// Replaced by the fetched likes in GetNewsItemLikesCompleted; the new like count is later
        /// derived from this list's size plus one.
        /// </summary>
        private List<NewsLikes_View> l_NewsLikes = new List<NewsLikes_View>();
        private Button btn_Like;
        /// <summary>
        /// A single recognizer is attached to every liker row's overlay, so Tap_Tapped uses the
        /// sender to tell which row was tapped.
        /// </summary>
        private TapGestureRecognizer tap = new TapGestureRecognizer();
        private BoxView bv_Spacer;
        /// <summary>
        /// Debounce flag: set on an accepted tap and cleared by a one-second timer.
        /// </summary>
        private bool b_Tapped;

        public NewsLikesPage(DataManager dataManager, NewsView ParentPage, NewsPage NewsParentPage, NewsWithReadFlag NewsItem) : base(false)
        {
            DataManager = dataManager;
            vn_ParentPage = ParentPage;
            n_NewsParentPage = NewsParentPage;
            n_NewsItem = NewsItem;

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // if there is a background image specified, then use it
            if (DataManager.Options.BackgroundImage != null)
                BackgroundImage = DataManager.Options.BackgroundImage;

            BackgroundColor = DataManager.Options.PageBackground;

            Title = dataManager.Options.NewsLikePageTitleText;

            // Loading is asynchronous, so the page has no Content until the callback's DrawPage
            // runs.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetNewsLikes", new List<Param>() { new Param("NewsId", n_NewsItem.NewsId)}, GetNewsItemLikesCompleted);

            tap.Tapped += Tap_Tapped;
        }

        private void GetNewsItemLikesCompleted(IAsyncResult result)
        {
            try
            {
                // The callback may run off the UI thread, which is why the layout is built through
                // BeginInvokeOnMainThread instead of here.
                l_NewsLikes = DataManager.DataAccess.GetList<NewsLikes_View>(result, true, null);
                Device.BeginInvokeOnMainThread(DrawPage);
            }
            catch (Exception ex)
            {
                // On failure DrawPage is never queued, so the page keeps no content.
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void DrawPage()
        {
            var grid = new Grid()
            {
                BackgroundColor = DataManager.Options.PageBackground
            };

            var sl_Thumbs = new StackLayout()
            {
                Padding = new Thickness(5),
                Spacing = 5
            };

            // A count of zero means the current user has not liked the item yet. Otherwise neither
            // the button nor the spacer is created, and bv_Spacer stays null; its only use is in
            // the click handler, which exists only when it is set.
            if (l_NewsLikes.Count(c => c.MultiUserId == DataManager.MultiUser.MultiUserId) == 0)
            {
                btn_Like = new BackgroundButton()
                {
                    Text = DataManager.Options.NewsLikesButtonText,
                    BackgroundColor = DataManager.Options.ButtonBackground,
                    TextColor = DataManager.Options.ButtonText,
                    FontFamily = DataManager.Options.TextFamily,
                    FontSize = DataManager.Options.SecondaryTextSize,
                    BorderRadius = DataManager.Options.MainButtonBorders,
                };
                btn_Like.Clicked += (sender, e) =>
                {
                    DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - Likes Page - Like Button");

                    // The button and spacer are hidden rather than removed so they keep indexes 0
                    // and 1 in sl_Thumbs.
                    btn_Like.IsVisible = false;
                    bv_Spacer.IsVisible = false;


                    // This local row gets no ClassId and no tap overlay, so tapping it opens no
                    // profile.
                    var grid_Title = new Grid()
                    {
                        Padding = new Thickness(8),
                        BackgroundColor = DataManager.Options.AlternatingRowBackground2
                    };

                    grid_Title.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    grid_Title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid_Title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                    var lbl_Title1 = new Label()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        Text = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname,
                        TextColor = DataManager.Options.DarkText,
                        FontSize = 14,
                        LineBreakMode = LineBreakMode.TailTruncation,
                    };

                    var lbl_Title2 = new Label()
                    {
                        HorizontalOptions = LayoutOptions.End,
                        Text = DateTime.Now.ToString("dd/MM/yyyy"),
                        TextColor = DataManager.Options.DarkText,
                        FontSize = 14,
                    };

                    grid_Title.Children.Add(lbl_Title1, 0, 0);
                    grid_Title.Children.Add(lbl_Title2, 1, 0);

                    // Index 2 follows the hidden button (0) and spacer (1), so the new row sits on
                    // top of the existing likes, which are listed newest first.
                    sl_Thumbs.Children.Insert(2, grid_Title);

                    // The row is shown before the server confirms the like; if the call fails,
                    // GenericFaultHandling is invoked and the inserted row stays on screen.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "AddNewsLike", new List<Param>() { new Param("NewsId", n_NewsItem.NewsId), new Param("MultiUserId", DataManager.MultiUser.MultiUserId) }, AddNewsLikeCompleted);
                };

                sl_Thumbs.Children.Add(btn_Like);

                bv_Spacer = new BoxView()
                {
                    HeightRequest = 5,
                    BackgroundColor = DataManager.Options.Transparent
                };

                sl_Thumbs.Children.Add(bv_Spacer);
            }

            // Newest likes first, matching where a fresh like is inserted.
            foreach (var newsLike in l_NewsLikes.OrderByDescending(o => o.LikeDate))
            {
                var grid_Title = new Grid()
                {
                    ClassId = newsLike.MultiUserId.ToString(),
                    Padding = new Thickness(8),
                    BackgroundColor = DataManager.Options.AlternatingRowBackground2
                };

                // Row 0 has a fixed 20-unit height for the name and date; the star row added below
                // it takes any remaining space.
                grid_Title.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) });

                grid_Title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid_Title.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                grid_Title.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // ClassId holds the liker's user id as text, which Tap_Tapped parses back. Added
                // without a position, the box lands in row 0, column 0.
                var bv = new BoxView() { ClassId = newsLike.MultiUserId.ToString(), BackgroundColor = Color.Transparent, HeightRequest = 25 };
                grid_Title.Children.Add(bv);

                var lbl_Title1 = new Label()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Text = newsLike.Liker,
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };

                var lbl_Title2 = new Label()
                {
                    HorizontalOptions = LayoutOptions.End,
                    Text = newsLike.LikeDate.ToString("dd/MM/yyyy"),
                    TextColor = DataManager.Options.DarkText,
                    FontSize = 14,
                };

                grid_Title.Children.Add(lbl_Title1, 0, 0);
                grid_Title.Children.Add(lbl_Title2, 1, 0);

                sl_Thumbs.Children.Add(grid_Title);

                // A divider line under each row is drawn only when the branding name matches this
                // specific value.
                if (DataManager.Options.BrandingName == "Loungers")
                {
                    var line = new BoxView()
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };

                    sl_Thumbs.Children.Add(line);
                }

                bv.GestureRecognizers.Add(tap);
            }

            var sv = new ScrollView()
            {
                Content = sl_Thumbs
            };

            grid.Children.Add(sv);

            Content = grid;
        }

        private void AddNewsLikeCompleted(IAsyncResult result)
        {
            try
            {
                // The returned object is discarded; the call completes the request so that a
                // server error reaches the catch below.
                DataManager.DataAccess.GetObject<StringResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (n_NewsParentPage != null)
                    {
                        // Single requires exactly one matching item in the parent's list. For
                        // example, 3 likes fetched at load give a stored count of 4.
                        n_NewsParentPage.l_News.Single(s => s.NewsId == n_NewsItem.NewsId).NoOfLikes = l_NewsLikes.Count + 1;

                        n_NewsParentPage.DrawNewsList();
                    }

                    // When the item is a NewsListViewItem, its own liked flag and count are
                    // updated too.
                    if (n_NewsItem is NewsListViewItem)
                    {
                        var item = n_NewsItem as NewsListViewItem;

                        item.HasLiked = 1;
                        item.Likes = l_NewsLikes.Count + 1;
                    }

                    if (vn_ParentPage != null)
                    {
                        vn_ParentPage.SetLikeCount(l_NewsLikes.Count + 1);
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Ignores taps while the one-second guard is active, or when personal profiles are hidden.
        /// This stops rapid taps from pushing several profile pages.
        /// </summary>
        private void Tap_Tapped(object sender, EventArgs e)
        {
            var bv = (BoxView)sender;

            if (!b_Tapped && !DataManager.HidePersonalProfile)
            {
                b_Tapped = true;

                int iUserId = 0;
                // TryParse leaves 0 when parsing fails, and the check below then pushes nothing.
                // The guard still stays set for a second.
                int.TryParse(bv.ClassId, out iUserId);

                if (iUserId > 0)
                {
                    Navigation.PushAsync(new UserProfile(DataManager, iUserId, false, true, this));
                }

                // Returning false from the callback makes the timer fire only once.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    b_Tapped = false;

                    return false;
                });
            }
        }
    }
}

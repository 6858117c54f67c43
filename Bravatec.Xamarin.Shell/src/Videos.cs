/*
 * Builds a two-tab page listing videos and playlists held on the shared DataManager, and fetches
 * both lists through a chained pair of remote calls when they are not already cached there. The
 * Videos tab shows a searchable, paged two-column grid of thumbnails. Tapping one either plays it
 * at once or, when downloads are enabled, offers Watch or Download. Both paths request a storage
 * URL for the clicked resource, which is kept in r_ClickedResource, and end in a callback that
 * plays the video or, after a permission and overwrite check, passes the URL to a DownloadManager
 * whose progress events drive the loading overlay. The activity indicator doubles as a busy flag
 * that blocks further taps until a callback resets it, and tapping a playlist opens either its
 * child playlists or its items on a new page.
 */
using Bravatec.Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using ModernHttpClient;
using System.ComponentModel;
using System.Windows.Input;
using Bravatec.Xamarin.Forms.Menu;
using static Bravatec.Xamarin.Forms.BaseParent;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using PCLStorage;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    public class Videos : MenuContainerPage
    {
        #region "Control Definitions"
        /// <summary>
        /// Shared source of options, session id, cached video and playlist lists, and the data
        /// access used for every remote call on this page.
        /// </summary>
        private DataManager DataManager;
        Grid g_VideosBtn;
        Grid g_PlaylistsBtn;
        #region "Videos"
        Grid g_Vids;
        Entry e_SearchVids;
        ScrollView sv_Videos;
        Label lbl_NoItems;
        Label lbl_Videos;
        Label lbl_Playlists;
        StackLayout sl_Videos;
        /// <summary>
        /// Zero-based page of the video grid. DrawVideosList resets it to 0, and the Back and Next
        /// buttons move it by one.
        /// </summary>
        int i_CurrentPageIndex = 0;
        /// <summary>
        /// Search-filtered, description-ordered videos that AddHowToVids pages through and that
        /// PopulateHowToVidGrid looks resources up in.
        /// </summary>
        List<Resources> l_CurrentHowToVids = new List<Resources>();
        /// <summary>
        /// Resource of the most recently tapped tile. The URL callbacks, filePath and the download
        /// checks all read it, so it must be set before the storage URL request is sent.
        /// </summary>
        Resources r_ClickedResource = null;
        #endregion
        #region "Download"
        ActivityIndicator ai_Loading;
        #endregion
        #region "Playlists"
        ListView lv_Playlists;
        /// <summary>
        /// Colour of the last playlist row drawn. AlternatingRowColour flips it on every read.
        /// </summary>
        Color c_AlternatingRowColour;
        #endregion
        /// <summary>
        /// Kept so OnBackButtonPressed can detach the progress handler from the most recent
        /// download.
        /// </summary>
        DownloadManager downloadManager;
        #region "Download Overlay Management"
        private ILoadingOverlayControl _overlayController;

        public ILoadingOverlayControl OverlayController
        {
            // Resolved lazily from the DependencyService on first use. If no implementation is
            // registered it stays null and is looked up again on the next read, which is why most
            // callers test it for null.
            get { return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>()); }
        }
        #endregion

        protected override bool OnBackButtonPressed()
        {
            // Detaches the download handler when leaving the page, so later progress events from a
            // running download are no longer delivered here. Nothing needs detaching if no
            // download was ever started.
            if (downloadManager != null)
            {
                downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
            }
            return base.OnBackButtonPressed();
        }
        #endregion

        #region "Properties"
        /// <summary>
        /// Flips between the two alternating backgrounds on every read, so each call yields the
        /// next row's colour. The constructor seeds it with the second colour, so the first row
        /// gets background 1, the second background 2, and so on. If the stored colour matches
        /// neither, the next read returns background 1.
        /// </summary>
        Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = Options.AlternatingRowBackground1;
                }

                return c_AlternatingRowColour;
            }
        }

        Options _options;
        /// <summary>
        /// Returns the override passed to the constructor if there is one, otherwise the
        /// DataManager's options. Assigning null restores the fallback.
        /// </summary>
        Options Options
        {
            get
            {
                if (_options != null)
                    return _options;
                else
                    return DataManager.Options;
            }
            set { _options = value; }
        }

        #region "IDevice"
        IDevice _iDevice;
        /// <summary>
        /// Platform-specific device service, resolved lazily from the DependencyService and cached
        /// once found.
        /// </summary>
        public IDevice IDevice { get { return _iDevice ?? (_iDevice = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>()); } }
        #endregion

        /// <summary>
        /// Gallery folder reported by the device service. It is resolved on every read by blocking
        /// on the asynchronous folder lookup.
        /// </summary>
        private IFolder fileDownloadFolder
        {
            get
            {
                return FileSystem.Current.GetFolderFromPathAsync(IDevice.GetLocalGalleryPath()).Result;
            }
        }

        /// <summary>
        /// Full target path for the download of r_ClickedResource: its file name with every space
        /// removed, inside the gallery folder. For example, 'My Clip.mp4' becomes 'MyClip.mp4'. The
        /// existence check and DownloadRequested strip spaces the same way, so all three agree on
        /// the name.
        /// </summary>
        private string filePath
        {
            get
            {
                return Path.Combine(fileDownloadFolder.Path, r_ClickedResource.FileName.Replace(" ", string.Empty));
            }
        }
        #endregion

        #region "Constructor"
        /// <summary>
        /// Builds the tab header, both tab bodies, the loading spinner and the empty-state label in
        /// one grid, then either draws cached data or starts the remote fetch. Options is assigned
        /// before any colour is read, so an override applies to the whole layout.
        /// </summary>
        public Videos(DataManager dataManager, VideoTab intialTab = VideoTab.Videos, Options optionsOverride = null) : base(false)
        {
            DataManager = dataManager;
            Options = optionsOverride;

            // The background image and the video title are read directly from the DataManager's
            // options, not through the override.
            if (dataManager.Options.BackgroundImage != null)
                BackgroundImage = dataManager.Options.BackgroundImage;

            // Seeded so that the first AlternatingRowColour read returns the first background.
            c_AlternatingRowColour = Options.AlternatingRowBackground2;

            BackgroundColor = Options.PageBackground;
            Padding = 0;

            // Title precedence is the options' VideoTitle, then a 'Videos' entry in PageTitles,
            // then the literal 'Videos'.
            if (dataManager.Options.VideoTitle == null)
            {
                if (Options.PageTitles != null && Options.PageTitles.Keys.Contains("Videos"))
                    Title = Options.PageTitles["Videos"];
                else
                    Title = "Videos";
            }
            else
            {
                Title = dataManager.Options.VideoTitle;
            }

            NavigationPage.SetHasBackButton(this, Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, Options.ShowNavBarMenu);

            // Two equal columns. Row 0 is the 50-unit tab header, row 1 takes the remaining height
            // and holds whichever tab body is visible, and an optional auto-height row 2 holds the
            // upload button.
            Grid g_Content = new Grid() { RowSpacing = 0, ColumnSpacing = 0, Padding = 0, BackgroundColor = Options.VideosPageBackground };

            #region "Menu Background Image"
            if (Options.MenuBackgroundImage != null)
            {
                // Spans both columns and rows 0 and 1 (left 0, right 2, top 0, bottom 2). It is
                // added first so it sits behind the header and the tab bodies.
                g_Content.Children.Add(new Image() { Source = Options.MenuBackgroundImage, Aspect = Aspect.AspectFill}, 0, 2, 0, 2);
            }
            #endregion
            g_Content.ColumnDefinitions.Add(new ColumnDefinition());
            g_Content.ColumnDefinitions.Add(new ColumnDefinition());
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50) });
            g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // Starts in the selected colours. SwitchTab treats the selected background colour as
            // the tab state, so the Videos tab counts as already active.
            g_VideosBtn = new Grid() { BackgroundColor = Options.VideosSelectedTabBackground };

            lbl_Videos = new Label() { Text = "Videos", TextColor = Options.VideosSelectedTabText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            g_VideosBtn.Children.Add(lbl_Videos);

            g_VideosBtn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                SwitchTab(VideoTab.Videos);
            })
            });

            g_Content.Children.Add(g_VideosBtn, 0, 0);

            g_PlaylistsBtn = new Grid() { BackgroundColor = Options.VideosTabBackground };

            lbl_Playlists = new Label() { Text = "Playlists", TextColor = Options.VideosTabText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            g_PlaylistsBtn.Children.Add(lbl_Playlists);

            g_PlaylistsBtn.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    SwitchTab(VideoTab.Playlists);
                })
            });

            g_Content.Children.Add(g_PlaylistsBtn, 1, 0);

            #region "Playlists"
            // Starts hidden because the Videos tab is the one shown first.
            lv_Playlists = new ListView() { IsVisible = false, RowHeight = 40, BackgroundColor = Options.VideosPageBackground, SeparatorVisibility = SeparatorVisibility.None};

            if (Device.OS == TargetPlatform.Android)
            {
                lv_Playlists.RowHeight = 50;
            }

            // Rows are rendered by the ListViewRowWithIconNoDesc template and bound to the
            // PlaylistListViewItem objects that DrawPlaylists builds.
            lv_Playlists.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIconNoDesc));

            lv_Playlists.ItemTapped += PlaylistItemClicked;

            // Both tab bodies occupy row 1 across both columns; only IsVisible decides which one
            // shows.
            Grid.SetColumnSpan(lv_Playlists, 2);
            Grid.SetRow(lv_Playlists, 1);

            g_Content.Children.Add(lv_Playlists);
            #endregion

            #region "Videos"
            sv_Videos = new ScrollView() { BackgroundColor = Options.VideosPageBackground };
            Grid.SetColumnSpan(sv_Videos, 2);
            Grid.SetRow(sv_Videos, 1);

            g_Content.Children.Add(sv_Videos);
            #endregion

            // Visible and running from the start because no data is drawn yet. DrawVideosList
            // stops it, and the tile tap handler later reuses it as a busy flag.
            ai_Loading = new ActivityIndicator() { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // Added after the tab bodies so it draws over row 1.
            g_Content.Children.Add(ai_Loading, 0, 2, 1, 2);

            // Shown by SetNoMessagesLabelVisibility only when the active tab's loaded list is
            // empty.
            lbl_NoItems = new Label()
            {
                IsVisible = false,
                Text = "No items",
                FontSize = 14,
                TextColor = Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            g_Content.Children.Add(lbl_NoItems, 0, 2, 1, 2);

            // The upload button appears only when the option is on and the current user's Admin
            // value is exactly 1. A null Admin hides it.
            if (Options.VideoAdminUploader && dataManager.MultiUser.Admin.HasValue && dataManager.MultiUser.Admin == 1)
            {
                // Adds the auto-height row 2 that the button is placed in.
                g_Content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

                BackgroundButton btnUploadVideo = new BackgroundButton() { Text = "Upload Video", BackgroundColor = Options.ButtonBackground, TextColor = Options.ButtonText, FontSize = 20, FontAttributes = FontAttributes.Bold, BorderRadius = 0 };
                btnUploadVideo.Clicked += (object sender, EventArgs e) =>
                {
                    DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Videos - Upload Video Button");

                    Navigation.PushAsync(new HowToVideoUpload(DataManager));
                };
                Grid.SetColumnSpan(btnUploadVideo, 2);
                Grid.SetRow(btnUploadVideo, 2);
                g_Content.Children.Add(btnUploadVideo);
            }

            #region "Load Videos & Playlists"
            // Both lists must be cached to skip the fetch. If either is null, both are fetched
            // again.
            if (DataManager.l_VideoItems != null && DataManager.l_Playlists != null)
            {
                DrawPlaylists();
                DrawVideosList();
            }
            else
            {
                // First of two chained calls. GetVideosCompleted stores the videos and requests
                // the playlists, and GetPlaylistsCompleted then draws both.
                DataManager.DataAccess.GetData("GetVideos",
                    new List<Param>() {
                        { new Param("Session", DataManager.SessionId) }
                    },
                    GetVideosCompleted);
            }
            #endregion

            Content = g_Content;

            // Runs after Content is set. For the Videos tab it only refreshes the empty-state
            // label, because that tab is already shown.
            SwitchTab(intialTab);
        }

        /// <summary>
        /// Swaps the header colours and tab body visibility, and records a navigation activity,
        /// only when the requested tab was not already selected. Repeated taps on the active tab
        /// therefore record nothing. The empty-state label is refreshed in every case.
        /// </summary>
        private void SwitchTab(VideoTab TabToSwitchTo)
        {
            switch (TabToSwitchTo)
            {
                case VideoTab.Videos:
                    if (g_VideosBtn.BackgroundColor != Options.VideosSelectedTabBackground)
                    {
                        DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Videos - Videos Tab");

                        g_VideosBtn.BackgroundColor = Options.VideosSelectedTabBackground;
                        lbl_Videos.TextColor = Options.VideosSelectedTabText;
                        g_PlaylistsBtn.BackgroundColor = Options.VideosTabBackground;
                        lbl_Playlists.TextColor = Options.VideosTabText;
                        sv_Videos.IsVisible = true;
                        lv_Playlists.IsVisible = false;
                    }
                    break;
                case VideoTab.Playlists:
                    if (g_PlaylistsBtn.BackgroundColor != Options.VideosSelectedTabBackground)
                    {
                        DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Videos - Playlists Tab");

                        g_PlaylistsBtn.BackgroundColor = Options.VideosSelectedTabBackground;
                        lbl_Playlists.TextColor = Options.VideosSelectedTabText;
                        g_VideosBtn.BackgroundColor = Options.VideosTabBackground;
                        lbl_Videos.TextColor = Options.VideosTabText;
                        lv_Playlists.IsVisible = true;
                        sv_Videos.IsVisible = false;
                    }
                    break;
            }

            SetNoMessagesLabelVisibility();
        }

        /// <summary>
        /// Shows 'No items' when the Videos tab is selected and no non-thumbnail resource exists,
        /// or when the Playlists tab is selected and the playlist list is empty. A null list counts
        /// as not loaded, so the label stays hidden while the fetch is still running.
        /// </summary>
        private void SetNoMessagesLabelVisibility()
        {
            if ((DataManager.l_VideoItems != null && DataManager.l_VideoItems.Count(c => c.ResourceType != "Thumbnail") == 0 && g_VideosBtn.BackgroundColor == Options.VideosSelectedTabBackground) ||
                ((DataManager.l_Playlists != null && DataManager.l_Playlists.Count == 0 && g_PlaylistsBtn.BackgroundColor == Options.VideosSelectedTabBackground)))
                lbl_NoItems.IsVisible = true;
            else
                lbl_NoItems.IsVisible = false;
        }

        /// <summary>
        /// Callback of GetVideos. It stores every returned resource, thumbnails included, then
        /// requests the playlists with TypeId 5 and the user's MultiUserId. It touches no controls,
        /// so it does not switch to the main thread. A failure goes to the shared fault handler and
        /// ends the chain.
        /// </summary>
        private void GetVideosCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_VideoItems = DataManager.DataAccess.GetList<Resources>(result);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                    "Get_Generic_Permission",
                    new List<Param>() {
                        { new Param("TypeId", "int", 5) },
                        { new Param("MultiUserId", "int", DataManager.MultiUser.MultiUserId) }
                    },
                    GetPlaylistsCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        /// <summary>
        /// Callback of the playlist request. It stores the playlists, then draws both tabs and
        /// refreshes the empty-state label on the main thread, where controls may be changed.
        /// </summary>
        private void GetPlaylistsCompleted(IAsyncResult result)
        {
            try
            {
                DataManager.l_Playlists = DataManager.DataAccess.GetList<Playlist>(result, true);

                Device.BeginInvokeOnMainThread(() =>
                {
                    DrawPlaylists();
                    DrawVideosList();
                    SetNoMessagesLabelVisibility();
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Rebuilds the video list from DataManager.l_VideoItems using the current search text, and
        /// creates the search bar and grid on the first call only. It is called on load and on
        /// every search text change, and each call returns to the first page.
        /// </summary>
        private void DrawVideosList()
        {
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            #region "Set up Search Bar"
            // Built once, so later calls reuse the same search entry and its text survives
            // redraws.
            if (sl_Videos == null)
            {
                sl_Videos = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 5 };

                if (Device.OS == TargetPlatform.Windows)
                {
                    sl_Videos.Padding = new Thickness(20, 0, 0, 0);
                }

                Grid g_Search = new Grid() { Padding = new Thickness(10, 10, 10, 10), BackgroundColor = Options.VideosSearchBackground };

                e_SearchVids = new Entry()
                {
                    BackgroundColor = Options.VideosEntryBackground,
                    TextColor = Options.VideosSearchTextColour,
                    PlaceholderColor = Options.VideosSearchPlaceholderTextColour,
                    Placeholder = "Search",
                    VerticalOptions = LayoutOptions.Start,
                    Keyboard = Keyboard.Create(KeyboardFlags.None)
                };

                // Every keystroke logs a search activity with the current text and redraws from
                // page one.
                e_SearchVids.TextChanged += (sender, e) =>
                {
                    DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Videos - Search Text Changed - " + e_SearchVids.Text);

                    DrawVideosList();
                };

                g_Search.Children.Add(e_SearchVids, 0, 0);

                sl_Videos.Children.Add(g_Search);
            }
            #endregion

            #region "Set up Videos"
            i_CurrentPageIndex = 0;
            List<Resources> l_VidData = new List<Resources>();

            // Only non-thumbnail resources become tiles. The FileName ordering here is replaced by
            // the Description ordering applied below.
            foreach (Resources o in DataManager.l_VideoItems.Where(w => w.ResourceType != "Thumbnail").OrderBy(o => o.FileName))
            {
                l_VidData.Add(o);
            }
            // Search is a case-insensitive substring match on Description; for example, 'intro'
            // matches 'Intro to Setup'. On the first call the entry text is null, so every video
            // is kept.
            if (!string.IsNullOrWhiteSpace(e_SearchVids.Text))
            {
                l_CurrentHowToVids = l_VidData.Where(w => w.Description.ToLower().Contains(e_SearchVids.Text.ToLower())).OrderBy(o => o.Description).ToList();
            }
            else
            {
                l_CurrentHowToVids = l_VidData.OrderBy(o => o.Description).ToList();
            }

            // The grid is created once with two equal columns and attached, together with the
            // search bar, as the scroll view's content.
            if (g_Vids == null)
            {
                g_Vids = new Grid() { ColumnSpacing = 4, RowSpacing = 4, Padding = new Thickness(10, 0, 10, 10) };

                g_Vids.ColumnDefinitions.Add(new ColumnDefinition());
                g_Vids.ColumnDefinitions.Add(new ColumnDefinition());

                sl_Videos.Children.Add(g_Vids);

                sv_Videos.Content = sl_Videos;
            }
            #endregion

            AddHowToVids();
        }

        /// <summary>
        /// Fills the two-column grid with one page of tiles from l_CurrentHowToVids, plus Back and
        /// Next buttons. A page holds 30 tiles, or 20 on Android. Tiles fill left then right, and a
        /// row is added each time the left column comes round. With 5 videos, tiles land at (col 0,
        /// row 0), (1,0), (0,1), (1,1) and (0,2), and the buttons go in a fourth, auto-height row.
        /// </summary>
        private void AddHowToVids()
        {
            int gridPos = 0;

            // Cleared first because this method runs again on every page change and every search.
            g_Vids.Children.Clear();
            g_Vids.RowDefinitions.Clear();
            
            int rows = 30;

            if (Device.OS == TargetPlatform.Android)
            {
                rows = 20; 
            }
            

            // A search that matches nothing while videos exist shows 'No videos' in the grid. With
            // no videos at all the grid stays empty and the page's 'No items' label covers it.
            if (l_CurrentHowToVids.Count == 0 && DataManager.l_VideoItems.Count(c => c.ResourceType != "Thumbnail") > 0)
            {
                g_Vids.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(150) });

                Label lbl_Novideos = new Label() { Text = "No videos", TextColor = Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontSize = 14 };

                Grid.SetColumnSpan(lbl_Novideos, 2);

                g_Vids.Children.Add(lbl_Novideos);

                return;
            }

            // Skips the earlier pages and takes one page. On Android, page 1 covers items 21 to
            // 40.
            foreach (Resources Data in l_CurrentHowToVids.OrderBy(o => o.Description).Skip(rows * i_CurrentPageIndex).Take(rows))
            {
                if (gridPos == 0)
                {
                    g_Vids.RowDefinitions.Add(new RowDefinition());
                } 

                Grid g_Content = new Grid() { BackgroundColor = Options.LightGrey, HeightRequest = 200 };

                // The ClassId, 'R' plus the id, lets PopulateHowToVidGrid find the resource again
                // from the tile alone. Ids of zero or below get no ClassId.
                if (Data.ResourceId > 0)
                    g_Content.ClassId = "R" + Data.ResourceId.ToString();

                Grid.SetColumn(g_Content, gridPos);
                Grid.SetRow(g_Content, g_Vids.RowDefinitions.Count - 1);

                PopulateHowToVidGrid(g_Content, true, Data);
                g_Content.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // A running spinner means a request or download is in progress, so taps
                        // are ignored until a callback stops it.
                        if (!ai_Loading.IsRunning)
                        {

                            // Without the download option, a tap goes straight to playback.
                            if (!DataManager.Options.ShowDownloadButton)
                            {
                                if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                {
                                    OverlayController.ShowOverlay();
                                    OverlayController.ChangeOverlayText("Loading video...");
                                }
                                r_ClickedResource = Data;

                                // Marks the page busy until GetAzureStorageUrlVideoCompleted stops
                                // the spinner.
                                ai_Loading.IsRunning = true;
                                ai_Loading.IsVisible = true;

                                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Videos - ResourceId:" + Data.ResourceId.ToString());
                                

                                // The server-side name is the resource id, an underscore and the
                                // file name; for example, id 42 with 'intro.mp4' gives
                                // '42_intro.mp4'. The same name is built for Watch and for
                                // Download.
                                DataManager.DataAccess.GetData("GetAzureStorageUrl",
                                          new List<Param>() {
                            { new Param("Session", DataManager.SessionId) },
                            { new Param("ContainerName", "resources") },
                            { new Param("FileName", Convert.ToInt32(Data.ResourceId).ToString() + '_' + Data.FileName) }
                                          },
                                  GetAzureStorageUrlVideoCompleted);
                            }
                            else
                            {
                                // Lets the user choose between playing the video and saving it.
                                var action = await Application.Current.MainPage.DisplayActionSheet("What would you like to do?", "Cancel", null, "Download", "Watch");

                                switch (action)
                                {
                                    case "Cancel":
                                        // Cancel only hides an overlay that is showing. Nothing
                                        // was started, so the spinner is left untouched.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            if (OverlayController != null && OverlayController.IsOverlayVisible())
                                            {
                                                OverlayController.HideOverlay();
                                                OverlayController.ChangeOverlayText("Please Wait...");
                                            }
                                        });
                                        return;
                                    default:
                                        // Any result other than 'Cancel', 'Watch' or 'Download'
                                        // returns here without doing anything.
                                        if (action != "Watch" && action != "Download")
                                            return;

                                        r_ClickedResource = Data;

                                        // Set before either request so that further taps are
                                        // blocked and the callbacks can find the resource.
                                        ai_Loading.IsRunning = true;
                                        ai_Loading.IsVisible = true;

                                        DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Videos -" + action + "ResourceId:" + Data.ResourceId.ToString());
                                        // Watch shows the loading overlay and ends in
                                        // GetAzureStorageUrlVideoCompleted, which plays the video.
                                        if (action == "Watch")
                                        {
                                            if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                            {
                                                OverlayController.ShowOverlay();
                                                OverlayController.ChangeOverlayText("Loading video...");
                                            }
                                            DataManager.DataAccess.GetData("GetAzureStorageUrl",
                                              new List<Param>() {
                            { new Param("Session", DataManager.SessionId) },
                            { new Param("ContainerName", "resources") },
                            { new Param("FileName", Convert.ToInt32(Data.ResourceId).ToString() + '_' + Data.FileName) }
                                              },
                                      GetAzureStorageUrlVideoCompleted);
                                        }

                                        if (action == "Download")
                                        {
                                            // The download library asks for the target path
                                            // through this delegate. It reads filePath at that
                                            // moment, so it uses r_ClickedResource as it stands
                                            // then.
                                            CrossDownloadManager.Current.PathNameForDownloadedFile = new Func<IDownloadFile, string>(File =>
                              { return filePath; });

                                            // The overlay is shown through the main-thread queue,
                                            // so it may appear after the request below has been
                                            // sent.
                                            if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    OverlayController.ShowOverlay();
                                                    OverlayController.ChangeOverlayText("Preparing video for download...");
                                                });
                                            }
                                            // Completes in
                                            // AzureStorageUrlVideoRetrievedForDownload, which runs
                                            // the permission and overwrite checks before
                                            // downloading.
                                            DataManager.DataAccess.GetData("GetAzureStorageUrl",
                                              new List<Param>() {
                            { new Param("Session", DataManager.SessionId) },
                            { new Param("ContainerName", "resources") },
                            { new Param("FileName", Convert.ToInt32(Data.ResourceId).ToString() + '_' + Data.FileName) }
                                              },
                                      AzureStorageUrlVideoRetrievedForDownload);
                                        }
                                        break;
                                }
                            }
                        }
                    })
                });

                g_Vids.Children.Add(g_Content);

                // Moves to the next column and wraps to column 0 after the last, so with two
                // columns gridPos alternates 0, 1, 0, 1.
                if (gridPos == g_Vids.ColumnDefinitions.Count - 1)
                {
                    gridPos = 0;
                }
                else
                {
                    gridPos++;
                }
            }

            // Extra auto-height row for the paging buttons, added even when neither button is
            // shown.
            g_Vids.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            // Back sits in column 0 and appears on every page after the first.
            if (i_CurrentPageIndex > 0)
            {
                BackgroundButton btnBack = new BackgroundButton() { BackgroundColor = Options.Transparent, Text = "Back", TextColor = Options.DarkText, FontAttributes = FontAttributes.Bold, FontSize = 14, BorderWidth = 0 };

                btnBack.Clicked += (object sender, EventArgs e) =>
                {
                    i_CurrentPageIndex--;
                    AddHowToVids();
                    // Scrolls back towards the top of the list after the page changes.
                    sv_Videos.ScrollToAsync(0, 45, true);
                };

                Grid.SetRow(btnBack, g_Vids.RowDefinitions.Count - 1);

                g_Vids.Children.Add(btnBack);
            }

            // Next appears only while items remain beyond this page. With 45 videos on Android it
            // shows on pages 0 and 1 (45 > 20, 45 > 40) but not on page 2 (45 > 60 is false).
            if (l_CurrentHowToVids.Count > ((i_CurrentPageIndex + 1) * rows))
            {
                BackgroundButton btnNext = new BackgroundButton() { BackgroundColor = Options.Transparent, Text = "Next", TextColor = Options.DarkText, FontAttributes = FontAttributes.Bold, FontSize = 14, BorderWidth = 0 };

                btnNext.Clicked += (object sender, EventArgs e) =>
                {
                    i_CurrentPageIndex++;
                    AddHowToVids();
                    sv_Videos.ScrollToAsync(0, 45, true);
                };

                Grid.SetRow(btnNext, g_Vids.RowDefinitions.Count - 1);
                Grid.SetColumn(btnNext, 1);

                g_Vids.Children.Add(btnNext);
            }
        }

        /// <summary>
        /// Runs on the main thread after a download URL arrives. On Android it first makes sure
        /// storage permission is granted. It then checks whether the space-stripped file name
        /// already exists in the gallery folder: a new file downloads at once, and an existing one
        /// only after the user chooses to overwrite it.
        /// </summary>
        async void CheckFileExistsAndPromt(string url)
        {
            if (Device.RuntimePlatform == "Android")
            {
                //Checking if storage permission has been granted, if not it asks for them.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (status != PermissionStatus.Granted)
                {
                    // Explains the request first when the platform says a rationale should be
                    // shown.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await DisplayAlert("Need Access", "This app requires access to storage in order to download files", "OK");
                    }

                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                    // On refusal the overlay is hidden and the spinner is stopped.
                    if (results[Permission.Storage] != PermissionStatus.Granted)
                    {
                        await DisplayAlert("Storage Access Denied", "Operation cannot continue", "OK");
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                        return;
                    }
                }
            }

            // Uses the same space-stripped name as filePath, so the check looks at the file the
            // download would replace.
            var existanceCheck = await fileDownloadFolder.CheckExistsAsync(r_ClickedResource.FileName.Replace(" ", string.Empty));

            if (existanceCheck == ExistenceCheckResult.FileExists)
            {
                Device.BeginInvokeOnMainThread(async () =>
                 {
                     // 'Cancel' is the accept button here, so true means Cancel and false means
                     // Overwrite. The download starts only on false.
                     var response = await Application.Current.MainPage.DisplayAlert("File Exists", "A file with the same name already exists, would you like to overwrite it? ", "Cancel", "Overwrite");

                     if (!response)
                     {
                         DownloadRequested(url);
                     }
                     else
                     {

                         // On Cancel, the overlay is hidden, its text reset and the spinner
                         // stopped, so tiles accept taps again.
                         if (OverlayController != null && OverlayController.IsOverlayVisible())
                         {
                             OverlayController.HideOverlay();
                             OverlayController.ChangeOverlayText("Please Wait...");
                         }

                         ai_Loading.IsVisible = false;
                         ai_Loading.IsRunning = false;
                     }
                 });
            }
            else
            {
                DownloadRequested(url);
            }
        }

        /// <summary>
        /// Starts downloading the URL under the space-stripped file name on a new DownloadManager,
        /// which is stored in the field so OnBackButtonPressed can detach the handler.
        /// </summary>
        async void DownloadRequested(string url)
        {
            downloadManager = new DownloadManager();

            // Removing before adding keeps the handler subscribed only once on this instance.
            downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
            downloadManager.DownloadPropertyChangedEvent += HandleDownloadCallback;

            downloadManager.IntializeDownload(url, r_ClickedResource.FileName.Replace(" ", string.Empty));
        }

        /// <summary>
        /// Handles download events that carry a completion flag and a percentage. Until completion
        /// it shows the percentage on the overlay; on completion it hides the overlay, tells the
        /// user where the video was saved and stops the spinner. All of this runs on the main
        /// thread.
        /// </summary>
        [Obsolete]
        async void HandleDownloadCallback(object sender, DownloadEventArgs args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (args.Complete)
                {
                    OverlayController.HideOverlay();
                    OverlayController.ChangeOverlayText("Please Wait...");

                    // The message names Downloads on Android and the gallery on other platforms.
                    if (Device.RuntimePlatform == "Android")
                    {
                        await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
                    }
                    else
                    {
                        await DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
                    }

                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;

                }
                else
                {
                    // Shows the reported percentage followed by a percent sign until the download
                    // completes.
                    OverlayController.ChangeOverlayText(args.CurrentPercentage + "%");
                }
            });
        }

        /// <summary>
        /// Handles property changes on the download file passed as sender. A Status change to
        /// COMPLETED, CANCELED or FAILED hides the overlay, resets its text, stops the spinner and
        /// alerts the user; other statuses are ignored. Byte-count changes update the overlay with
        /// a percentage, and all UI work is queued on the main thread.
        /// </summary>
        async void HandleDownloadCallback(object sender, PropertyChangedEventArgs e)
        {
            var downloadFile = (IDownloadFile)sender;

            if (e.PropertyName == "Status")
            {
                switch (((IDownloadFile)sender).Status)
                {
                    case DownloadFileStatus.COMPLETED:
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            OverlayController.HideOverlay();
                            OverlayController.ChangeOverlayText("Please Wait...");

                            if (Device.RuntimePlatform == "Android")
                            {
                                await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
                            }
                            else
                            {
                                await DisplayAlert("Notice", "The video has successfully been saved to your gallery!", "Close");
                            }

                            ai_Loading.IsRunning = false;
                            ai_Loading.IsVisible = false;
                        });

                        break;
                    case DownloadFileStatus.CANCELED:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OverlayController.HideOverlay();
                            OverlayController.ChangeOverlayText("Please Wait...");

                            ai_Loading.IsRunning = false;
                            ai_Loading.IsVisible = false;
                           
                            Application.Current.MainPage.DisplayAlert("Download Canceled", "Operation was cancelled", "OK");
                        });

                        break;
                    case DownloadFileStatus.FAILED:
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            OverlayController.HideOverlay();
                            OverlayController.ChangeOverlayText("Please Wait...");

                            ai_Loading.IsRunning = false;
                            ai_Loading.IsVisible = false;
                          
                            // Appends the file's StatusDetails to the failure message.
                            Application.Current.MainPage.DisplayAlert("Download Failed", "An error has occured, more details below: " + downloadFile?.StatusDetails, "OK");
                        });

                        break;
                }
            }

            // A change to either counter recomputes the percentage from both.
            if (e.PropertyName == "TotalBytesWritten" || e.PropertyName == "TotalBytesExpected")
            {
                float totalBytes = ((IDownloadFile)sender).TotalBytesExpected;
                float totalWritten = ((IDownloadFile)sender).TotalBytesWritten;

                // An expected size of zero or less skips the update and avoids dividing by zero.
                // For example, 2,500,000 of 10,000,000 bytes gives 25, and the result is rounded
                // to a whole number.
                if (totalBytes > 0)
                {
                    var percentage = Math.Round((totalWritten / totalBytes) * 100);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        OverlayController.ChangeOverlayText(percentage + "%");
                    });

                }
            }
        }

        /// <summary>
        /// Callback of the download URL request. A non-null URL goes to CheckFileExistsAndPromt on
        /// the main thread. A failed request is passed to the shared fault handler, then the
        /// overlay and spinner are reset in the same way, so the page accepts taps again.
        /// </summary>
        async void AzureStorageUrlVideoRetrievedForDownload(IAsyncResult result)
        {
            try
            {
                string s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                // A null URL ends the download silently, with the overlay hidden and the spinner
                // stopped.
                if (s_Url != null)
                {
                    // Queued on the main thread because the check shows alerts and changes
                    // controls.
                    Device.BeginInvokeOnMainThread(() => CheckFileExistsAndPromt(s_Url));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                            OverlayController.ChangeOverlayText("Please Wait...");
                        }
                        ai_Loading.IsRunning = false;
                        ai_Loading.IsVisible = false;
                    });
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                    }
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Callback of the watch URL request. On the main thread it stops the spinner, plays the
        /// video for r_ClickedResource with the returned URL, then hides the overlay. A failure is
        /// passed to the shared fault handler, and the spinner and overlay are then reset.
        /// </summary>
        private void GetAzureStorageUrlVideoCompleted(IAsyncResult result)
        {
            try
            {
                string s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;

                    DataManager.PlayVideo(r_ClickedResource.Description, s_Url, Convert.ToInt32(r_ClickedResource.ResourceId), 0);
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                    if (OverlayController != null && OverlayController.IsOverlayVisible())
                    {
                        OverlayController.HideOverlay();
                        OverlayController.ChangeOverlayText("Please Wait...");
                    }
                });
            }
        }

        /// <summary>
        /// Layers a tile: a thumbnail filling the grid, a semi-transparent play icon in the centre,
        /// and a caption bar with the description at the bottom. With PopulateImageSources false,
        /// both images are created without a source. When Data is null it is found from the tile's
        /// ClassId; for example, 'R17' looks up resource 17 in l_CurrentHowToVids.
        /// </summary>
        private void PopulateHowToVidGrid(Grid VidGrid, bool PopulateImageSources, Resources Data = null)
        {
            if (Data == null && VidGrid.ClassId.StartsWith("R"))
            {
                Data = l_CurrentHowToVids.FirstOrDefault(f => f.ResourceId == int.Parse(VidGrid.ClassId.Substring(1)));
            }
            #region "Icon"
            Image image = new Image() { Opacity = 1, Aspect = Aspect.AspectFill };
            if (PopulateImageSources)
                image.Source = Data.ThumbnailUrl;

            VidGrid.Children.Add(image);
            #endregion

            #region "Play Icon"
            Image imgPlay = new Image() { Opacity = 0.8, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.AspectFit, WidthRequest = 30 };
            if (PopulateImageSources)
                imgPlay.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PlayIcon.png");

            // Bottom padding shifts the centred play icon upwards within the tile.
            Frame iconBackground = new Frame() { Content = imgPlay, Padding = new Thickness(0, 0, 0, 20), BackgroundColor = Options.Transparent, HasShadow = false };
           
            VidGrid.Children.Add(iconBackground);
            #endregion

            // EndAndExpand pins the caption bar to the bottom of the tile, over the thumbnail.
            Grid g_Label = new Grid() { Opacity = 1, BackgroundColor = Options.VideoTitleBackground, VerticalOptions = LayoutOptions.EndAndExpand, Padding = 4 };

            #region "Name"
            g_Label.Children.Add(new Label()
            {
                TextColor = Options.LightText,
                FontSize = 12,
                Text = Data.Description,
                HorizontalOptions = LayoutOptions.Center
            });

            VidGrid.Children.Add(g_Label);
            #endregion
        }

        /// <summary>
        /// Lists only top-level playlists, those with no Parent_Id: first those with a
        /// DisplayOrder, in ascending order, then the rest by title. For example, B (order 1) and A
        /// (order 2) come first, then unordered 'Alpha' before 'Zeta'. Each row takes the next
        /// alternating colour and, when a video resource matches its ThumbnailResourceId, that
        /// resource's thumbnail as its icon.
        /// </summary>
        private void DrawPlaylists()
        {
            List<Playlist> l_CurrentPlaylists = new List<Playlist>();

            foreach (Playlist pl in DataManager.l_Playlists.Where(c => c.DisplayOrder != null && c.Parent_Id == null).OrderBy(a => a.DisplayOrder))
            {
                l_CurrentPlaylists.Add(pl);
            }
            foreach (Playlist pl in DataManager.l_Playlists.Where(c => c.DisplayOrder == null && c.Parent_Id == null).OrderBy(b => b.Title))
            {
                l_CurrentPlaylists.Add(pl);
            }

            List<PlaylistListViewItem> ll_Playlists = new List<PlaylistListViewItem>();
            foreach (var pl in l_CurrentPlaylists)
            {
                PlaylistListViewItem plvi = new PlaylistListViewItem()
                {
                    BackgroundColour = AlternatingRowColour,
                    Title = pl.Title,
                    Id = pl.Id,
                    TextColour = Options.DarkText
                };

                // Rows also get a dark grey divider when the branding name matches this one value.
                if (Options.BrandingName == "Loungers")
                {
                    plvi.DividerColour = Options.DarkGrey;
                }

                var paylistIconResource = DataManager.l_VideoItems.FirstOrDefault(f => f.ResourceId == pl.ThumbnailResourceId);
                if (paylistIconResource != null)
                    plvi.IconUrl = paylistIconResource.ThumbnailUrl;

                ll_Playlists.Add(plvi);
            }

            lv_Playlists.ItemsSource = ll_Playlists;
        }

        /// <summary>
        /// Clears the selection so the same row can be tapped again, then opens the playlist.
        /// </summary>
        private void PlaylistItemClicked(object sender, ItemTappedEventArgs e)
        {
            Playlist pl = e.Item as Playlist;
            ((ListView)sender).SelectedItem = null;

            LoadPlaylist(pl);
        }

        /// <summary>
        /// True when any playlist in the list names this one as its parent. A null playlist, or a
        /// null or empty list, gives false.
        /// </summary>
        private bool HasPlaylistGotChildren(Playlist playlist, List<Playlist> playlists)
        {
            if (playlist == null || playlists == null || playlists?.Count == 0)
                return false;

            return playlists.Any(p => p.Parent_Id == playlist.Id);
        }

        /// <summary>
        /// A playlist with children opens a page given the DataManager, the playlist and its direct
        /// children. A playlist without children logs the selection, fetches its items and opens
        /// them on a new page once the call returns. A failed item fetch goes to the shared fault
        /// handler, and no page opens.
        /// </summary>
        private void LoadPlaylist(Playlist Playlist)
        {
            if (HasPlaylistGotChildren(Playlist, DataManager.l_Playlists))
            {
                Navigation.PushAsync(new VideosPlaylist(DataManager, Playlist, DataManager.l_Playlists.Where(p => p.Parent_Id == Playlist.Id).ToList()));
            }
            else
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Videos - Playlist Selected - PlaylistId:" + Playlist.Id.ToString());

                DataManager.DataAccess.CallProcedure(DataManager.SessionId,
                   "GetPlaylistItems",
                   new List<Param>() {
                            { new Param("PlaylistId", Playlist.Id) }
                   },
                   (IAsyncResult result) =>
                   {
                       try
                       {
                           List<GetPlaylistItemsResult> l_Items = DataManager.DataAccess.GetList<GetPlaylistItemsResult>(result, true);

                           // Navigation is queued on the main thread, where pages may be pushed.
                           Device.BeginInvokeOnMainThread(() =>
                           {
                               Navigation.PushAsync(new VideosPlaylistItems(DataManager, Playlist.Title, l_Items));
                           });
                       }
                       catch (Exception ex)
                       {
                           DataManager.GenericFaultHandling(ex);
                       }
                   });
            }
        }
        #endregion
    }
}

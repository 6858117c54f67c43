/*
 * Shows a playlist's videos as a two-column grid of tiles that can be filtered with a search box
 * and is paged 30 items at a time, or 20 on Android. Tapping a tile stores the item in
 * r_ClickedItem. A URL-type item plays at once; any other item triggers a storage-URL request
 * through DataManager.DataAccess.GetData. That request's callback either plays the video or, for a
 * download, checks storage permission and whether the file already exists before handing the URL
 * to a DownloadManager. The callbacks share r_ClickedItem, the overlay and ai_Loading, and they
 * move UI work onto the main thread with Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Plugin.DownloadManager;
using Plugin.Media;
using Plugin.DownloadManager.Abstractions;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using PCLStorage;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Passes false to the MenuContainerPage base constructor, and the constructor builds the whole
    /// view tree in code.
    /// </summary>
    public class VideosPlaylistItems : MenuContainerPage
    {
        /// <summary>
        /// Resolved from DependencyService on first read and cached. It can be null when no
        /// implementation is registered, which is why many callers check it before use.
        /// </summary>
        private ILoadingOverlayControl _overlayController;
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                if (_overlayController == null)
                {
                    _overlayController = DependencyService.Get<ILoadingOverlayControl>();
                }
                return _overlayController;
            }
        }

        /// <summary>
        /// Same lazy pattern as OverlayController. It is read only by fileDownloadFolder, to get
        /// the local gallery path.
        /// </summary>
        private Bravatec.Xamarin.Forms.IDevice _iDevice;
        public Bravatec.Xamarin.Forms.IDevice IDevice
        {
            get
            {
                if (_iDevice == null)
                {
                    _iDevice = DependencyService.Get<Bravatec.Xamarin.Forms.IDevice>();
                }
                return _iDevice;
            }
        }

        /// <summary>
        /// Looks the folder up again on every read and blocks on .Result to get it, so each access
        /// is a synchronous file-system call.
        /// </summary>
        private IFolder fileDownloadFolder
        {
            get
            {
                return FileSystem.Current.GetFolderFromPathAsync(IDevice.GetLocalGalleryPath()).Result;
            }
        }

        /// <summary>
        /// Builds the download target as the gallery folder plus the clicked item's file name with
        /// spaces removed, so "My Clip.mp4" becomes "MyClip.mp4". It reads r_ClickedItem, so it is
        /// valid only after a tile has been tapped.
        /// </summary>
        private string filePath
        {
            get
            {
                return System.IO.Path.Combine(fileDownloadFolder.Path, r_ClickedItem.ResourceFileName.Replace(" ", String.Empty));
            }
        }

        DataManager DataManager;

        ScrollView sv_Videos;
        Grid g_Vids;
        /// <summary>
        /// Zero-based page within l_CurrentHowToVids. DrawVideosList resets it to 0 and the Back
        /// and Next buttons move it.
        /// </summary>
        int i_CurrentPageIndex = 0;
        Entry e_SearchVids;
        StackLayout sl_Videos;
        /// <summary>
        /// The filtered and sorted subset of l_Items that the paging works over.
        /// </summary>
        List<GetPlaylistItemsResult> l_CurrentHowToVids = new List<GetPlaylistItemsResult>();
        /// <summary>
        /// The full playlist given to the constructor; this class only reads it.
        /// </summary>
        List<GetPlaylistItemsResult> l_Items;
        /// <summary>
        /// The last tapped item. The GetData callbacks receive only the async result, so they read
        /// the item from here.
        /// </summary>
        GetPlaylistItemsResult r_ClickedItem;
        /// <summary>
        /// Also serves as a busy flag: while IsRunning is true, taps on tiles are ignored.
        /// </summary>
        ActivityIndicator ai_Loading;

        /// <summary>
        /// Created on the first download and reused for later ones.
        /// </summary>
        DownloadManager downloadManager;

        /// <summary>
        /// Builds the page as a grid whose single cell holds the scroll view, which contains the
        /// search entry above the video grid, and a centered activity indicator on top of it. It
        /// then draws the first page of results.
        /// </summary>
        public VideosPlaylistItems(DataManager dataManager, string PlaylistTitle, List<GetPlaylistItemsResult> Items) : base(false)
        {
            DataManager = dataManager;
            // The background image is replaced only when the options supply one; the background
            // colour is always set.
            if (DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = DataManager.Options.BackgroundImage;
            }
            this.BackgroundColor = DataManager.Options.PageBackground;

            this.Title = PlaylistTitle;
            l_Items = Items;

            Grid g_Main = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 1
            };

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            sv_Videos = new ScrollView
            {
                BackgroundColor = DataManager.Options.Transparent
                , Padding = 10
                , VerticalOptions = LayoutOptions.StartAndExpand
            };
            g_Vids = new Grid
            {
                ColumnSpacing = 4,
                RowSpacing = 4
            };
            // Two equal star-sized columns. AddHowToVids wraps back to column 0 after the last
            // column definition, so the number of columns added here sets how many tiles fit in a
            // row.
            g_Vids.ColumnDefinitions.Add(new ColumnDefinition());
            g_Vids.ColumnDefinitions.Add(new ColumnDefinition());

            sl_Videos = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10
            };

            e_SearchVids = new Entry
            {
                Placeholder = "Search"
                , BackgroundColor = DataManager.Options.SearchBar
                , TextColor = DataManager.Options.DarkText
                , VerticalOptions = LayoutOptions.Start
                , Keyboard = Keyboard.Create(default(KeyboardFlags))
            };
            // Every text change logs a search activity containing the current text and redraws
            // from the first page.
            e_SearchVids.TextChanged += (object sender, TextChangedEventArgs e) =>
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, String.Format("{0}", "Videos - Playlist Page - " + e_SearchVids.Text));
                DrawVideosList();
            };

            sl_Videos.Children.Add(e_SearchVids);
            sl_Videos.Children.Add(g_Vids);

            sv_Videos.Content = sl_Videos;
            g_Main.Children.Add(sv_Videos);

            ai_Loading = new ActivityIndicator
            {
                IsVisible = false,
                IsRunning = false,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            // The indicator goes into the same cell as the scroll view, so it overlays the list
            // while a tap is being processed.
            g_Main.Children.Add(ai_Loading);
            this.Content = g_Main;

            DrawVideosList();
        }

        /// <summary>
        /// Keeps the items whose Title contains the search text, ignoring case, then orders them by
        /// DisplayOrder. An empty or whitespace-only search becomes "", and Contains("") is true,
        /// so every item matches.
        /// </summary>
        private void DrawVideosList()
        {
            i_CurrentPageIndex = 0;

            string s_SearchText = !String.IsNullOrWhiteSpace(e_SearchVids.Text) ? e_SearchVids.Text : "";

            l_CurrentHowToVids = l_Items.Where(w =>
                w.Title.ToLower().Contains(s_SearchText.ToLower())
                ).OrderBy(o => o.DisplayOrder).ToList();
            AddHowToVids();
        }

        /// <summary>
        /// Rebuilds the grid for the current page. It clears all children and rows, adds one row
        /// per pair of tiles, and finishes with a star-sized row that holds the Back and Next
        /// buttons.
        /// </summary>
        private void AddHowToVids()
        {
            int i_Column = 0;
            g_Vids.Children.Clear();
            g_Vids.RowDefinitions.Clear();
            // Page size example: with 45 matches on Android, page 0 shows items 0–19, page 1 shows
            // 20–39 and page 2 shows 40–44.
            int i_Take = 30;
            if (Device.OS == TargetPlatform.Android)
            {
                i_Take = 20;
            }

            // With no matches, the grid gets a single 200-unit row with a label spanning both
            // columns, and the method returns before any paging buttons are added.
            if (l_CurrentHowToVids.Count == 0)
            {
                g_Vids.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(200, GridUnitType.Absolute)
                });

                Label l_NoVids = new Label
                {
                    Text = "No videos"
                    , TextColor = DataManager.Options.DarkText
                    , HorizontalOptions = LayoutOptions.Center
                    , VerticalOptions = LayoutOptions.Center
                    , FontSize = 14
                };
                Grid.SetColumnSpan(l_NoVids, 2);
                g_Vids.Children.Add(l_NoVids);
                return;
            }

            // On iOS, page 1 skips the first 30 items and takes the next 30.
            foreach (GetPlaylistItemsResult dr in l_CurrentHowToVids.Skip(i_Take * i_CurrentPageIndex).Take(i_Take))
            {
                // A new row starts whenever the column wraps to 0, so the k-th tile on a page
                // lands in row k/2, column k%2.
                if (i_Column == 0)
                {
                    g_Vids.RowDefinitions.Add(new RowDefinition());
                }
                var VideoGrid = new Grid
                {
                    BackgroundColor = DataManager.Options.LightGrey
                    ,
                    HeightRequest = 120
                };
                // ClassId records the item's source: "R" plus ResourceId takes priority, otherwise
                // "U" plus UserUploadId. When neither id is positive, ClassId stays unset.
                // PopulateHowToVidGrid decodes this value when it is called without data.
                if (dr.ResourceId > 0)
                {
                    VideoGrid.ClassId = "R" + dr.ResourceId.ToString();
                }
                else if (dr.UserUploadId > 0)
                {
                    VideoGrid.ClassId = "U" + dr.UserUploadId.ToString();
                }

                Grid.SetColumn(VideoGrid, i_Column);
                Grid.SetRow(VideoGrid, g_Vids.RowDefinitions.Count - 1);
                // The item is passed in directly, so PopulateHowToVidGrid does not need the
                // ClassId lookup here.
                PopulateHowToVidGrid(VideoGrid, true, dr);

                VideoGrid.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async (x) =>
                    {
                        // Every path that finishes handling a tap must set IsRunning back to
                        // false, or every later tap is ignored.
                        if (!ai_Loading.IsRunning)
                        {
                            r_ClickedItem = dr;
                            ai_Loading.IsRunning = true;
                            ai_Loading.IsVisible = true;

                            var s_FileName = Convert.ToInt32(dr.ResourceId).ToString() + "_" + dr.ResourceFileName;
                            string s_Container = "resources";
                            if (dr.UserUploadId > 0)
                            {
                                s_FileName = dr.UserUploadId + "." + dr.UserUploadFileType;
                                s_Container = "useruploads";
                            }
                            // URL-type resources skip the storage lookup entirely.
                            // ResourceFileName is handed straight to PlayVideo as the source, and
                            // the busy state is cleared immediately.
                            if(!String.IsNullOrWhiteSpace(dr.ResourceType) && dr.ResourceType.ToLower() == "url")
                            {
                                DataManager.PlayVideo(dr.Title, dr.ResourceFileName, dr.ResourceId, 0);
                                ai_Loading.IsRunning = false;
                                ai_Loading.IsVisible = false;
                                if(OverlayController != null && OverlayController.IsOverlayVisible())
                                {
                                    OverlayController.HideOverlay();
                                    OverlayController.ChangeOverlayText("Please Wait...");
                                }
                                return;
                            }
                            // When downloads are not offered, a tap always goes straight to
                            // playback through GetAzureStorageUrlVideoCompleted.
                            if (!DataManager.Options.ShowDownloadButton)
                            {
                                if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                {
                                    OverlayController.ShowOverlay();
                                    OverlayController.ChangeOverlayText("Loading video...");
                                }
                                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, String.Format("{0}", "Videos - Play ResourceId:" + dr.ResourceId.ToString()));
                                DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
                                {
                                    new Param("Session", DataManager.SessionId),
                                    new Param("ContainerName", s_Container),
                                    new Param("FileName", s_FileName)
                                }, GetAzureStorageUrlVideoCompleted);
                            }
                            else
                            {
                                // The action sheet returns the text of the button the user chose.
                                var action = await Application.Current.MainPage.DisplayActionSheet("What would you like to do?", "Cancel", null, new String[] { "Download", "Watch" });
                                // Neither branch below runs for answers other than "Watch" or
                                // "Download", but the activity record below is still written with
                                // the answer text.
                                if (action != "Watch" && action != "Download")
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                        {
                                            OverlayController.HideOverlay();
                                            OverlayController.ChangeOverlayText("Please Wait...");
                                            ai_Loading.IsRunning = false;
                                            ai_Loading.IsVisible = false;
                                        }
                                    });
                                }
                                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, String.Format("{0}", "Videos -" + action + "ResourceId:" + dr.ResourceId.ToString()));
                                if (action == "Watch")
                                {
                                    if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                    {
                                        OverlayController.ShowOverlay();
                                        OverlayController.ChangeOverlayText("Loading video...");
                                    }
                                    DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
                                    {
                                        new Param("Session", DataManager.SessionId),
                                        new Param("ContainerName", s_Container),
                                        new Param("FileName", s_FileName)
                                    }, GetAzureStorageUrlVideoCompleted);
                                }
                                if (action == "Download")
                                {
                                    // Points the download plugin's file-naming callback at
                                    // filePath, so the saved location is computed from
                                    // r_ClickedItem. This is set before the URL is requested.
                                    CrossDownloadManager.Current.PathNameForDownloadedFile = File => filePath;
                                    if (OverlayController != null && !OverlayController.IsOverlayVisible())
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            OverlayController.ShowOverlay();
                                            OverlayController.ChangeOverlayText("Preparing video for download...");
                                        });

                                    }
                                    // Uses a different callback from Watch, one that continues to
                                    // the permission and existing-file checks instead of playback.
                                    DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
                                    {
                                        new Param("Session", DataManager.SessionId),
                                        new Param("ContainerName", s_Container),
                                        new Param("FileName", s_FileName)
                                    }, AzureStorageUrlVideoRetrievedForDownload);


                                }
                            }
                        }
                    })
                });

                g_Vids.Children.Add(VideoGrid);
                // After the last column the next tile wraps to column 0, which makes the loop
                // start a new row.
                if (i_Column == g_Vids.ColumnDefinitions.Count - 1)
                {
                    i_Column = 0;
                }
                else
                {
                    i_Column++;
                }
            }


            // A trailing star-sized row for the paging buttons, added even when neither button
            // ends up being shown.
            g_Vids.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            // Back appears only after the first page and sits in column 0 of the trailing row.
            if (i_CurrentPageIndex > 0)
            {
                Button b_CurrentPageIndex = new Button
                {
                    Text = "Back"
                    ,
                    TextColor = DataManager.Options.DarkText
                    , FontAttributes = FontAttributes.Bold
                    , BackgroundColor = DataManager.Options.Transparent
                    ,
                    FontSize = 14
                    ,
                    BorderWidth = 0
                };

                b_CurrentPageIndex.Clicked += (object sender, EventArgs e) =>
                {
                    i_CurrentPageIndex--;
                    AddHowToVids();
                    // After going back, the view scrolls to 45 units from the top; the scroll is
                    // not awaited. Next does not scroll.
                    sv_Videos.ScrollToAsync(0, 45, true);
                };

                Grid.SetRow(b_CurrentPageIndex, g_Vids.RowDefinitions.Count - 1);
                g_Vids.Children.Add(b_CurrentPageIndex);
            }
            // Next appears only when items remain beyond the current page. With 45 items on
            // Android, page 1 shows Next because 45 > 40, while page 2 does not because 45 > 60 is
            // false.
            if (l_CurrentHowToVids.Count > ((i_CurrentPageIndex + 1) * i_Take))
            {
                Button b_NextIndex = new Button
                {
                    Text = "Next"
                    ,
                    TextColor = DataManager.Options.DarkText
                    , FontAttributes = FontAttributes.Bold
                    , BackgroundColor = DataManager.Options.Transparent
                    ,
                    FontSize = 14
                    ,
                    BorderWidth = 0
                };

                b_NextIndex.Clicked += (object sender, EventArgs e) =>
                {
                    i_CurrentPageIndex++;
                    AddHowToVids();
                };
                Grid.SetRow(b_NextIndex, g_Vids.RowDefinitions.Count - 1);
                Grid.SetColumn(b_NextIndex, 1);
                g_Vids.Children.Add(b_NextIndex);
            }
        }

        /// <summary>
        /// Handles the URL request made for a download. A non-null URL moves on to
        /// CheckFileExistsAndPromt on the main thread. A null URL, or any exception while reading
        /// the result, hides the overlay and stops the indicator so taps work again; an exception
        /// is first passed to GenericFaultHandling.
        /// </summary>
        async void AzureStorageUrlVideoRetrievedForDownload(IAsyncResult result)
        {
            try
            {
                string s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                if (s_Url != null)
                {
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
        /// Creates the DownloadManager lazily. It removes the handler before adding it so that
        /// repeated downloads attach it only once, then starts the download with the item's file
        /// name with spaces removed. The HandleDownloadCallback overload that binds here is the one
        /// matching the event's delegate type.
        /// </summary>
        async void DownloadRequested(string url)
        {
            if (downloadManager == null)
            {
                downloadManager = new DownloadManager();
            }
            downloadManager.DownloadPropertyChangedEvent -= HandleDownloadCallback;
            downloadManager.DownloadPropertyChangedEvent += HandleDownloadCallback;
            downloadManager.IntializeDownload(url, r_ClickedItem.ResourceFileName.Replace(" ", String.Empty));
        }

        /// <summary>
        /// Handles progress reported through DownloadEventArgs on the main thread. On completion it
        /// hides the overlay, shows a platform-specific success message and clears the busy state
        /// only after that alert is closed. Before completion it shows CurrentPercentage followed
        /// by "%" in the overlay.
        /// </summary>
        private async void HandleDownloadCallback(object sender, DownloadEventArgs args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (args.Complete)
                {
                    OverlayController.HideOverlay();
                    OverlayController.ChangeOverlayText("Please Wait...");
                    if (Device.RuntimePlatform == "Android")
                    {
                        await DisplayAlert("Notice", "The video has successfully been saved to your Downloads!", "Close");
                    }
                    else
                    {
                        await DisplayAlert("Notice", "The video has successfully been saved to your Gallery!", "Close");
                    }
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                }
                else
                {
                    OverlayController.ChangeOverlayText(args.CurrentPercentage + "%");
                }
            });
        }
        /// <summary>
        /// Handles property-change notifications from an IDownloadFile. A Status change routes
        /// COMPLETED to FileDownloadComplete, CANCELED to DownloadCanceled and FAILED to an alert
        /// that includes StatusDetails; other statuses are ignored. Byte-count changes refresh the
        /// percentage shown in the overlay.
        /// </summary>
        private async void HandleDownloadCallback(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Status")
            {
                switch ((sender as IDownloadFile).Status)
                {
                    case DownloadFileStatus.COMPLETED:
                        Device.BeginInvokeOnMainThread(FileDownloadComplete);
                        break;
                    case DownloadFileStatus.CANCELED:
                        {
                            Device.BeginInvokeOnMainThread(DownloadCanceled);
                            break;
                        }
                    case DownloadFileStatus.FAILED:
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                OverlayController.HideOverlay();
                                OverlayController.ChangeOverlayText("Please Wait...");
                                ai_Loading.IsRunning = false;
                                ai_Loading.IsVisible = false;
                                Application.Current.MainPage.DisplayAlert("Download Failed", "An error has occured, more details below: " + (sender as IDownloadFile)?.StatusDetails, "OK");
                            });
                            break;
                        }
                    default: break;
                }

            }

            if (e.PropertyName == "TotalBytesWritten" || e.PropertyName == "TotalBytesExpected")
            {
                var Expected = (sender as IDownloadFile).TotalBytesExpected;
                var Written = (sender as IDownloadFile).TotalBytesWritten;


                // Skips the progress update until the expected total is known, which also avoids
                // dividing by zero.
                if (Expected > 0)
                {
                    int percentage = (int)Math.Round((float)(Written / Expected) * 100);
                    Device.BeginInvokeOnMainThread(() => {
                        OverlayController.ChangeOverlayText(percentage + "%");
                    });
                }
            }
        }

        /// <summary>
        /// On Android it first checks storage permission. If the plugin says a rationale should be
        /// shown, it shows one, then requests the permission. A denial shows an alert, clears the
        /// busy state and stops. It then checks the gallery folder for "&lt;name without
        /// spaces&gt;.mp4" and downloads straight away if that file is absent.
        /// </summary>
        async void CheckFileExistsAndPromt(string url)
        {
            if (Device.RuntimePlatform == "Android")
            {
                var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if (storageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                    {
                        await DisplayAlert("Need Access", "This app requires access to storage in order to download files", "OK");
                    }

                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    if (results[Plugin.Permissions.Abstractions.Permission.Storage] != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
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

            if (await fileDownloadFolder.CheckExistsAsync(r_ClickedItem.ResourceFileName.Replace(" ", String.Empty) + ".mp4") == ExistenceCheckResult.FileExists)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // DisplayAlert returns true for the accept button, which here is labelled
                    // "Cancel", and false for "Overwrite". So !overwrite means the user chose
                    // Overwrite and the download goes ahead, while Cancel clears the busy state.
                    var overwrite = await Application.Current.MainPage.DisplayAlert("File Exists", "A file with the same name already exists, would you like to overwrite it? ", "Cancel", "Overwrite");
                    if (!overwrite)
                    {
                        DownloadRequested(url);
                    }
                    else
                    {
                        if (OverlayController != null && OverlayController.IsOverlayVisible())
                        {
                            OverlayController.HideOverlay();
                            OverlayController.ChangeOverlayText("Please Wait...");
                        }
                        ai_Loading.IsVisible = false;
                        ai_Loading.IsRunning = false;
                        return;
                    }
                });
                    

            }
            else
            {
                DownloadRequested(url);
            }

        }

        /// <summary>
        /// Handles the URL request made for playback. It reads the URL from the result, then on the
        /// main thread stops the indicator, plays the video with r_ClickedItem's title and ids, and
        /// hides the overlay. A failure while reading the result goes to GenericFaultHandling and
        /// resets the same state.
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
                    DataManager.PlayVideo(r_ClickedItem.Title, s_Url, Convert.ToInt32(r_ClickedItem.ResourceId), r_ClickedItem.UserUploadId);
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
        /// Fills a tile with three children layered in one grid cell: a thumbnail, a play icon
        /// inside a transparent frame, and a title strip. When Data is null it recovers the item
        /// from ClassId by its prefix and the integer after it, searching only l_CurrentHowToVids.
        /// When PopulateImageSources is false, both images are left without a source.
        /// </summary>
        private void PopulateHowToVidGrid(Grid VidGrid, bool PopulateImageSources, GetPlaylistItemsResult Data = null)
        {
            if (Data == null)
            {
                if (VidGrid.ClassId.StartsWith("R"))
                {
                    Data = l_CurrentHowToVids.FirstOrDefault(f => f.ResourceId == int.Parse(VidGrid.ClassId.Substring(1)));
                }
                else if (VidGrid.ClassId.StartsWith("U"))
                {
                    Data = l_CurrentHowToVids.FirstOrDefault(f => f.UserUploadId > 0 && f.UserUploadId == int.Parse(VidGrid.ClassId.Substring(1)));
                }
            }

            var VidImage = new Image { Aspect = Aspect.AspectFill, Opacity = 1 };

            if (PopulateImageSources)
            {
                // Only resources that have a ThumbnailResourceId get a thumbnail, and its URL
                // comes from the matching DataManager.l_VideoItems entry. Otherwise the image
                // stays empty and the tile's grey background shows through.
                if (Data.ResourceId > 0 && Data.ThumbnailResourceId != null)
                {
                    var videoItem = DataManager.l_VideoItems.FirstOrDefault(f => f.ResourceId == Data.ResourceId);
                    if (videoItem != null)
                    {
                        VidImage.Source = videoItem.ThumbnailUrl;
                    }
                }
            }
            VidGrid.Children.Add(VidImage);

            var VidOverlay = new Image
            {
                Opacity = 0.8
                ,
                HorizontalOptions = LayoutOptions.Center
                ,
                VerticalOptions = LayoutOptions.Center
                ,
                Aspect = Aspect.AspectFit
                ,
                WidthRequest = 30
            };

            if (PopulateImageSources)
            {
                // Loads the play icon as an embedded resource from the assembly, by its manifest
                // name.
                VidOverlay.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PlayIcon.png");
            }

            // The 20-unit bottom padding shifts the centered icon upward, clear of the title
            // strip.
            Frame f_VidOverlay = new Frame
            {
                Content = VidOverlay
                ,
                Padding = new Thickness(0, 0, 0, 20)
                ,
                BackgroundColor = DataManager.Options.Transparent
                ,
                HasShadow = false
            };
            VidGrid.Children.Add(f_VidOverlay);

            // EndAndExpand pins the title strip to the bottom of the tile, over the thumbnail.
            Grid g_VidTitleSection = new Grid
            {
                Opacity = 1
                ,
                BackgroundColor = DataManager.Options.VideoTitleBackground
                ,
                VerticalOptions = LayoutOptions.EndAndExpand
                ,
                Padding = 4
            };

            g_VidTitleSection.Children.Add(new Label
            {
                TextColor = DataManager.Options.LightText,
                FontSize = 12,
                Text = Data.Title,
                HorizontalOptions = LayoutOptions.Center
            });

            VidGrid.Children.Add(g_VidTitleSection);
        }


        /// <summary>
        /// Runs on the main thread when the download status becomes CANCELED. It clears the overlay
        /// and busy state before showing an alert, which is not awaited.
        /// </summary>
        void DownloadCanceled()
        {
            OverlayController.HideOverlay();
            OverlayController.ChangeOverlayText("Please Wait...");
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            Application.Current.MainPage.DisplayAlert("Download Canceled", "Operation was cancelled", "OK");
        }

        /// <summary>
        /// Runs on the main thread when the download status becomes COMPLETED. The indicator is
        /// cleared only after the user closes the alert, so taps stay ignored until then.
        /// </summary>
        async void FileDownloadComplete()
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
        }
    }
}

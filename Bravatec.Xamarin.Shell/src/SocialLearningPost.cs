/*
 * Builds a page where the user fills in a title, description, category and tags, optionally
 * attaches one image or video, and posts the item to the server. Categories are requested when the
 * page is built and loaded into the picker when the reply arrives. Choosing media reads the whole
 * file into a byte list. Posting then runs a chain of asynchronous calls: StartUserUpload returns
 * an upload id, each UploadFilePart reply triggers the next 45 KB chunk, and EndUserUpload
 * finishes once the list is empty. Each completion callback hands UI work to the main thread, and
 * on failure it hides the overlay, restores sleep mode and closes the page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System.IO;
using System.Collections.Generic;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Holds the form controls plus the upload state shared by the callbacks: the remaining bytes,
    /// the chunk counter, the server upload id and the file extension.
    /// </summary>
    public class SocialLearningPost : MenuContainerPage
    {
        /// <summary>
        /// Looks up the loading overlay service on first use and caches it in _overlayController,
        /// so later calls reuse the same instance.
        /// </summary>
        public ILoadingOverlayControl OverlayController { get { return _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>()); } }
        private ILoadingOverlayControl _overlayController;
        private DataManager DataManager;
        /// <summary>
        /// Page that owns the list of posts; RefreshData is called on it after a successful upload
        /// so the new item shows up.
        /// </summary>
        SocialLearning p_ParentPage;

        //--------------------------------------

        Entry e_Title, e_Tags;
        Editor e_Description;

        //--------------------------------------

        Button btn_Upload, btn_Select_Image, btn_Select_Video;

        /// <summary>
        /// Filled by EndGetScreensBackground in the same sorted order as l_Categories, so a picker
        /// index minus CategoryRowOffset() is an index into that list.
        /// </summary>
        Bravatec.Xamarin.Forms.PickerExtended p_Category;

        //--------------------------------------

        public static int SelectedItem;

        //--------------------------------------

        Label lbl_Status;

        //--------------------------------------

        List<Bravatec.Xamarin.Forms.CategoryString> l_Categories = new List<Bravatec.Xamarin.Forms.CategoryString>();

        //--------------------------------------

        //For uploading media
        List<byte> l_BytesToUpload = new List<byte>();
        /// <summary>
        /// A chunk is 1024 * 45 = 46080 bytes, which is 61440 characters once Base64 encoded.
        /// i_CurrentChunkNo is incremented before each send, so the first chunk goes out as number
        /// 1. i_UploadId is the id returned by StartUserUpload.
        /// </summary>
        int i_CurrentChunkNo = 0, i_TotalBytesToUpload = 0, i_UploadChunkSize = (1024 * 45), i_UploadId = 0;
        /// <summary>
        /// Stays "text" when no media is attached, so a description-only post is started with
        /// FileType "text".
        /// </summary>
        string s_UploadFileExtension = "text";

        //--------------------------------------

        public SocialLearningPost(DataManager dataManager, SocialLearning ParentPage)
        : base(false)
        {
            // The DataManager field must be assigned first, because the rest of the constructor
            // reads its Options.
            this.DataManager = dataManager;
            p_ParentPage = ParentPage;

            Title = "Post Item";
            BackgroundColor = DataManager.Options.PageBackground;
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            // The background image is only replaced when the options supply one.
            if (DataManager.Options.BackgroundImage != null) BackgroundImage = DataManager.Options.BackgroundImage;

            double i_Spacer = 12d;

            StackLayout stack = new StackLayout() { Padding = 10, Spacing = 1 };

            stack.Children.Add(new Label() { Text = dataManager.Options.SocialPostItemText, TextColor = DataManager.Options.DarkText, FontSize = 14 });
            // Spacer boxes are painted in the page background colour, so they only add vertical
            // gaps of i_Spacer units.
            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });

            stack.Children.Add(new Label() { Text = "Title...", TextColor = DataManager.Options.DarkText, FontSize = 12 });
            stack.Children.Add(e_Title = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Title", PlaceholderColor = DataManager.Options.PlaceholderTextColour });
            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });

            stack.Children.Add(new Label() { Text = "Description...", TextColor = DataManager.Options.DarkText, FontSize = 12 });
            // Multi-line editor for the description. Validation accepts an empty description only
            // when media is attached.
            stack.Children.Add(e_Description = new Editor() { HeightRequest = 75, TextColor = DataManager.Options.DarkText, BackgroundColor = DataManager.Options.iOSEditorBackground });
            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });

            stack.Children.Add(new Label() { Text = "Category...", TextColor = DataManager.Options.DarkText, FontSize = 12 });
            // Only on iOS and Android does the picker get a Title and placeholder colour. Only on
            // those platforms is a "-- Please Select --" row added later, which CategoryRowOffset
            // accounts for.
            if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
            {
                p_Category = new PickerExtended() { Title = "Category", BackgroundColor = DataManager.Options.iOSEditorBackground, PlaceholderTextColor = DataManager.Options.PlaceholderTextColour, TextColor = dataManager.Options.DarkText };
            }
            else {
                p_Category = new PickerExtended() { BackgroundColor = DataManager.Options.iOSEditorBackground, TextColor = dataManager.Options.DarkText };
            }
            stack.Children.Add(p_Category);

            // Starts the category request without waiting for it. The picker stays empty until
            // EndGetScreensBackground runs, and a post attempted before then fails the category
            // check in FormIsValid.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploadCategories", new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId)
            }, new AsyncCallback(EndGetScreensBackground));

            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });

            stack.Children.Add(new Label() { Text = "Tags (keywords, separated by commas e.g. 'bar,beer,serve')...", TextColor = DataManager.Options.DarkText, FontSize = 12 });
            // KeyboardFlags.None turns off capitalisation, spellcheck and suggestions, so
            // comma-separated keywords are typed as entered.
            stack.Children.Add(e_Tags = new Entry() { BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Tags", PlaceholderColor = DataManager.Options.PlaceholderTextColour, Keyboard = Keyboard.Create(KeyboardFlags.None) });
            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });

            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });

            // Two equal-width star columns hold the Select Image and Select Video buttons side by
            // side.
            Grid grid = new Grid()
            {
                Padding = 0,
                ColumnSpacing = 5,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = (new GridLength(1, GridUnitType.Star)) },
                    new ColumnDefinition { Width = (new GridLength(1, GridUnitType.Star)) }
                }
            };
                        
            btn_Select_Image = new BackgroundButton()
            {
                Text = "Select Image",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.LargeTextSize - 2,
                FontAttributes = FontAttributes.Bold,
                FontFamily = DataManager.Options.TextFamily,
                BorderRadius = DataManager.Options.MainButtonBorders
            };

            // This handler and the video one use lbl_Status and btn_Upload, which are only created
            // further down in the constructor. That works because the handlers run on a click,
            // after construction has finished.
            btn_Select_Image.Clicked += async delegate
            {
                IEnumerable<string> p_Inputs = new[] { "Gallery", "Take photo" };

                // DisplayActionSheet returns the text of the tapped option. Tapping "Close"
                // matches neither case, so control goes straight to the enable/disable check
                // below.
                switch (await DisplayActionSheet("Image input method", "Close", null, p_Inputs.ToArray()))
                {
                    case "Gallery":
                        {
                            // The media plugin must be initialised before its capability flags
                            // such as IsPickPhotoSupported are read.
                            await CrossMedia.Current.Initialize();

                            if (!CrossMedia.Current.IsPickPhotoSupported)
                            {
                                await DisplayAlert("Notice", "Photo picking is not supported on your device.", "Close");
                                return;
                            }

                            // The picked photo is resized and compressed by the plugin, using the
                            // custom size and a compression quality of 50, before its bytes are
                            // read.
                            MediaFile file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions()
                            {
                                PhotoSize = PhotoSize.Custom,
                                CustomPhotoSize = 400,
                                CompressionQuality = 50
                            });

                            // A null file means no photo was chosen. The early return also skips
                            // the button-state check at the end of the handler.
                            if (file == null)
                            {
                                await DisplayAlert("Please select an image", "", "OK");
                                return;
                            }

                            using (System.IO.MemoryStream memStream = new MemoryStream())
                            {
                                // Copies the whole file into memory, because the upload later
                                // sends slices of this byte list.
                                file.GetStream().CopyTo(memStream);

                                // Keeps the picked file's extension, with "jpg" passed to
                                // FileExtention. Any dot is stripped before the value reaches the
                                // server, so either form works.
                                s_UploadFileExtension = file.Path.FileExtention("jpg");
                                // Replaces any bytes chosen earlier, so only the latest selection
                                // is uploaded.
                                l_BytesToUpload = memStream.ToArray().ToList();

                                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Social Learning - Post Item - Image Selected");

                                // This exact text is compared at the end of the handler to decide
                                // whether to lock both select buttons.
                                lbl_Status.Text = "Image Selected";
                                lbl_Status.IsVisible = true;

                                btn_Upload.IsVisible = true;
                                file.Dispose();

                                // SelectedItem is static and shared by every instance of the page:
                                // 1 marks an image and 2 a video. The success handler only treats
                                // 2 specially.
                                SelectedItem = 1;
                            }
                            break;
                        }

                    case "Take photo":
                        {
                            await CrossMedia.Current.Initialize();

                            // Needs both a camera and photo-capture support; otherwise the handler
                            // reports the error and stops.
                            if (!(CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported))
                            {
                                await DisplayAlert("Error", "Cannot access device camera", "Close");
                                return;
                            }

                            // The permission is checked first. A request is made only when it is
                            // not already granted, and the capture is abandoned if it is still
                            // denied afterwards.
                            PermissionStatus i_Permission = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                            if (i_Permission != PermissionStatus.Granted)
                            {
                                // When the platform says a rationale should be shown, the notice
                                // appears before the system permission prompt.
                                if ((await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera)))
                                {
                                    await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                                }

                                Dictionary<Permission, PermissionStatus> i_RequestPermission = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });

                                // RequestPermissionsAsync returns a status per permission asked
                                // for; only Camera was requested, so only that entry is read.
                                PermissionStatus i_Status = i_RequestPermission[Permission.Camera];

                                if (i_Status != PermissionStatus.Granted)
                                {
                                    await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                                    return;
                                }
                            }

                            // Captured photos get a unique GUID-based .jpg name in the "social"
                            // directory and are also saved to the album.
                            StoreCameraMediaOptions storeCameraMediaOptions = new StoreCameraMediaOptions
                            {
                                Directory = "social",
                                Name = Guid.NewGuid().ToString() + ".jpg",
                                SaveToAlbum = true,
                                CompressionQuality = 50,
                                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                                DefaultCamera = CameraDevice.Rear,
                                AllowCropping = false
                            };

                            MediaFile file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(storeCameraMediaOptions);

                            // A null file means the capture was cancelled. The handler returns
                            // silently, without an alert and without the button-state check.
                            if (file == null) return;

                            using (System.IO.MemoryStream memStream = new MemoryStream())
                            {
                                file.GetStream().CopyTo(memStream);

                                // Camera captures are always named .jpg above, so the extension is
                                // set directly instead of being read from the path.
                                s_UploadFileExtension = "jpg";
                                l_BytesToUpload = memStream.ToArray().ToList();

                                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Social Learning - Post Item - Image Selected");

                                lbl_Status.Text = "Image Selected";
                                lbl_Status.IsVisible = true;

                                btn_Upload.IsVisible = true;
                                file.Dispose();

                                SelectedItem = 1;
                            }
                            break;
                        }
                }

                // Once an image is held, both select buttons are disabled, so the user cannot
                // replace the attachment or attach a video as well. Any other status text leaves
                // both enabled.
                if (lbl_Status.Text == "Image Selected" )
                {
                    btn_Select_Video.IsEnabled = false; btn_Select_Image.IsEnabled = false;
                }
                else
                {
                    btn_Select_Video.IsEnabled = true; btn_Select_Image.IsEnabled = true;
                }

            };

            btn_Select_Video = new BackgroundButton()
            {
                Text = "Select Video",
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.LargeTextSize - 2,
                FontAttributes = FontAttributes.Bold,
                FontFamily = DataManager.Options.TextFamily,
                BorderRadius = DataManager.Options.MainButtonBorders
            };

            // Mirrors the image handler for video: pick from the gallery or record, read the bytes
            // into memory, set the extension and mark SelectedItem as 2.
            btn_Select_Video.Clicked += async delegate
            {
                IEnumerable<string> p_Inputs = new[] { "Gallery", "Take video" };

                switch (await DisplayActionSheet("Image input method", "Close", null, p_Inputs.ToArray()))
                {
                    case "Gallery":
                        {
                            await CrossMedia.Current.Initialize();

                            if (!CrossMedia.Current.IsPickVideoSupported)
                            {
                                await DisplayAlert("Notice", "Video picking is not supported on your device.", "Close");
                                return;
                            }

                            // Video picking passes no options, so the file is read as the plugin
                            // returns it.
                            MediaFile file = await Plugin.Media.CrossMedia.Current.PickVideoAsync();

                            if (file == null)
                            {
                                await DisplayAlert("Please select a video", "", "OK");
                                return;
                            }

                            using (System.IO.MemoryStream memStream = new MemoryStream())
                            {
                                file.GetStream().CopyTo(memStream);
                                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Social Learning - Post Item - Video Selected");

                                // Keeps the picked video's extension, with "mp4" passed to
                                // FileExtention.
                                s_UploadFileExtension = file.Path.FileExtention("mp4");
                                l_BytesToUpload = memStream.ToArray().ToList();

                                lbl_Status.Text = "Video Selected";
                                lbl_Status.IsVisible = true;

                                btn_Upload.IsVisible = true;
                                file.Dispose();

                                SelectedItem = 2;
                            }
                            break;
                        }
                    case "Take video":
                        {
                            await CrossMedia.Current.Initialize();

                            if (!(CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakeVideoSupported))
                            {
                                await DisplayAlert("Error", "Cannot access device camera", "Close");
                                return;
                            }

                            // The camera permission is checked, explained, requested and
                            // re-checked exactly as in the photo branch.
                            var WriteExternalStorage = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                            if (WriteExternalStorage != PermissionStatus.Granted)
                            {
                                if ((await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera)))
                                {
                                    await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                                }

                                var Request = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera });
                                var permissionStatus = Request[Permission.Camera];

                                if (permissionStatus != PermissionStatus.Granted)
                                {
                                    await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                                    return;
                                }
                            }

                            // Recorded video gets a unique GUID-based .mp4 name in the "social"
                            // directory at medium quality and is saved to the album.
                            StoreVideoOptions storeVideoOptions = new StoreVideoOptions
                            {
                                Directory = "social",
                                Name = Guid.NewGuid().ToString() + ".mp4",
                                SaveToAlbum = true,
                                Quality = VideoQuality.Medium,
                                DefaultCamera = CameraDevice.Rear,
                                CompressionQuality = 50
                            };

                            MediaFile file = await Plugin.Media.CrossMedia.Current.TakeVideoAsync(storeVideoOptions);

                            if (file == null) return;

                            using (System.IO.MemoryStream memStream = new MemoryStream())
                            {
                                file.GetStream().CopyTo(memStream);
                                s_UploadFileExtension = "mp4";
                                l_BytesToUpload = memStream.ToArray().ToList();
                                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Social Learning - Post Item - Video Selected");

                                lbl_Status.Text = "Video Selected";
                                lbl_Status.IsVisible = true;

                                btn_Upload.IsVisible = true;
                                file.Dispose();

                                SelectedItem = 2;
                            }
                            break;
                        }
                }

                // Same locking rule as the image handler, keyed on "Video Selected".
                if (lbl_Status.Text == "Video Selected")
                {
                    btn_Select_Video.IsEnabled = false; btn_Select_Image.IsEnabled = false;
                }
                else
                {
                    btn_Select_Video.IsEnabled = true; btn_Select_Image.IsEnabled = true;
                }
            };

            // Image goes in the left column and video in the right, each spanning one column.
            Grid.SetColumn(btn_Select_Image, 0); Grid.SetColumnSpan(btn_Select_Image, 1);
            Grid.SetColumn(btn_Select_Video, 1); Grid.SetColumnSpan(btn_Select_Video, 1);

            grid.Children.Add(btn_Select_Image);
            grid.Children.Add(btn_Select_Video);

            stack.Children.Add(grid);
            
            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });
            // Starts with no text. The select handlers and the upload progress both write to it,
            // and UploadNextChunk copies its text into the overlay.
            stack.Children.Add(lbl_Status = new Label() { IsVisible = true, TextColor = DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
            stack.Children.Add(new BoxView() { BackgroundColor = DataManager.Options.PageBackground, HeightRequest = i_Spacer });

            // In the sample app view the button is created disabled, so posting is impossible.
            stack.Children.Add(btn_Upload = new BackgroundButton()
            {
                IsEnabled = dataManager.Options.SampleAppView ? false : true,
                Text = "Post Item",
                IsVisible = true,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = DataManager.Options.MainButtonBorders
            });

            btn_Upload.Clicked += BtnUpload_Clicked;

            // The form sits in a ScrollView so it stays reachable when the keyboard or a small
            // screen cuts it off.
            Content = new ScrollView() { Content = stack };
        }

        /// <summary>
        /// Checks are made in order and the first failure shows its alert and returns false. The
        /// alerts are not awaited, so the method returns while the alert is still on screen.
        /// </summary>
        bool FormIsValid(bool ShowMessages)
        {
            // A title is always required.
            if (String.IsNullOrWhiteSpace(e_Title.Text))
            {
                DisplayAlert("Please enter a title", "", "OK"); return false;
            }
            else if (p_Category.SelectedIndex < CategoryRowOffset())
            {
                DisplayAlert("Please select a category", "", "OK"); return false;
            }
            else if (l_BytesToUpload == null || l_BytesToUpload.Count == 0)
            {
                if (String.IsNullOrWhiteSpace(e_Description.Text))
                {
                    DisplayAlert("Please attach a media item or write a description", "", "OK"); return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Callback for GetUserUploadCategories, invoked when the reply arrives. The result is read
        /// here, and every change to fields and the picker is marshalled to the main thread.
        /// </summary>
        void EndGetScreensBackground(IAsyncResult result)
        {
            try
            {
                // Any failure reading the list is caught below and shown as an error alert. The
                // picker then stays empty.
                var l_Loaded = DataManager.DataAccess.GetList<CategoryString>(result, true, null);
                Device.BeginInvokeOnMainThread(() => {

                    l_Categories = l_Loaded;
                    // Sorted by Category so that list indices line up with the picker rows added
                    // below in the same order.
                    l_Categories = l_Categories.OrderBy(o => o.Category).ToList();

                    if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android)
                    {
                        // The placeholder row shifts every category down by one on these
                        // platforms, matching CategoryRowOffset().
                        p_Category.Items.Add("-- Please Select --");
                    }

                    foreach (CategoryString c in l_Categories.OrderBy(o => o.Category))
                    {
                        p_Category.Items.Add(c.Category);
                    }
                });
            }
            catch (Exception e) { Device.BeginInvokeOnMainThread(() => { DisplayAlert("Error", e.Message, "OK"); }); }
        }

        /// <summary>
        /// Callback for StartUserUpload. A positive value is the server's upload id and starts the
        /// chunk loop; zero or a negative value counts as failure.
        /// </summary>
        void StartUserUploadCompleted(IAsyncResult result)
        {
            try
            {
                var b_Sucsess = DataManager.DataAccess.GetObject<IntResult>(result);

                if (b_Sucsess.Value > 0)
                {
                    i_UploadId = b_Sucsess.Value;
                    // The counter is reset so the first chunk of this upload is sent as number 1.
                    i_CurrentChunkNo = 0;

                    UploadNextChunk();
                }
                else
                {
                    // On failure the overlay is hidden, sleep mode restored, the page closed and
                    // the error shown.
                    Device.BeginInvokeOnMainThread(() => { RestoreAfterUpload(); Navigation.PopAsync(); DisplayAlert("Error", "Error starting upload", "OK"); });
                }
            }
            catch (Exception e)
            {
                Device.BeginInvokeOnMainThread(() => { RestoreAfterUpload(); Navigation.PopAsync(); DisplayAlert("Error", e.Message, "OK"); });
            }
        }

        /// <summary>
        /// Callback for each UploadFilePart. Only the exact reply "Success" sends the next chunk.
        /// Any other text, a blank reply or an exception ends the upload and closes the page.
        /// </summary>
        void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var b_Sucsess = DataManager.DataAccess.GetObject<StringResult>(result);

                if (!String.IsNullOrWhiteSpace(b_Sucsess.Value))
                {
                    if (b_Sucsess.Value == "Success")
                    {
                        // Called on the callback's thread rather than the main thread.
                        // UploadNextChunk only touches UI inside BeginInvokeOnMainThread.
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => { RestoreAfterUpload(); Navigation.PopAsync(); DisplayAlert("Oops", "The file has failed to upload. Please try again", "OK"); });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { RestoreAfterUpload(); Navigation.PopAsync(); DisplayAlert("Upload Failed", "Unknown Error", "OK"); });
                }
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() => { RestoreAfterUpload(); Navigation.PopAsync(); DisplayAlert("Upload Failed", "The file has failed to upload. Please try again", "OK"); });
            }
        }

        /// <summary>
        /// Sends the next slice of l_BytesToUpload. Once the list is empty it sends EndUserUpload
        /// instead. Each reply re-enters here through UploadFilePartCompleted, so the chunks go out
        /// one at a time and in order.
        /// </summary>
        void UploadNextChunk()
        {
       
            if (l_BytesToUpload.Count > 0)
            {
                // Takes up to 46080 bytes. The last chunk may be shorter, for example 100000 bytes
                // go out as 46080, 46080 and 7840.
                byte[] ChunkBytesToUpload = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();
                // Removing exactly the number of bytes taken makes the list shrink to zero, which
                // is what ends the loop.
                l_BytesToUpload.RemoveRange(0, ChunkBytesToUpload.Length); //remove this iteration of bytes

                i_CurrentChunkNo++;

                // Each call carries the session, upload id, dot-free extension, container
                // "social", chunk number and the Base64 chunk.
                DataManager.DataAccess.GetData("UploadFilePart", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId),
                    new Param("Extension", s_UploadFileExtension.Replace(".","")),
                    new Param("Container", "social"),
                    new Param("ChunkNo", i_CurrentChunkNo),
                    new Param("BytesBase64String", Convert.ToBase64String(ChunkBytesToUpload)),
                }, new AsyncCallback(UploadFilePartCompleted));
            }
            else
            {
                // With no bytes left, the upload is closed and EndUserUploadCompleted decides the
                // outcome. A post with no media reaches this at once, since the list is already
                // empty.
                DataManager.DataAccess.GetData("EndUserUpload", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId)
                }, new AsyncCallback(EndUserUploadCompleted));
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Progress is bytes sent over the total, rounded. For 100000 bytes, 53920
                    // remaining gives 46%, 7840 gives 92% and 0 gives 100%. With a total of 0 the
                    // division yields NaN, Convert.ToInt32 throws, and the empty catch leaves the
                    // label unchanged.
                    int i_Percentage = Convert.ToInt32(Math.Round(Convert.ToDouble(i_TotalBytesToUpload - l_BytesToUpload.Count) / Convert.ToDouble(i_TotalBytesToUpload) * 100, 0));
                    lbl_Status.Text = "Uploading... " + i_Percentage.ToString() + "%";

                    // The overlay mirrors the label, so the progress shows while the overlay
                    // covers the form.
                    OverlayController.ChangeOverlayText(lbl_Status.Text);
                }
                catch { }
            });

        }

        /// <summary>
        /// A false result hides the overlay, closes the page and reports the failure. Only true
        /// refreshes the parent list.
        /// </summary>
        void EndUserUploadCompleted(IAsyncResult result)
        {
            try
            {
                // Only an exact true is treated as success.
                if (DataManager.DataAccess.GetObject<BoolResult>(result).Value == true)
                {
                    Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            // Hiding, refreshing and closing share one try. If any of them throws,
                            // the catch still hides the overlay, and the code after it still runs.
                            try { 
                                OverlayController.HideOverlay();
                                p_ParentPage.RefreshData();
                                Navigation.PopAsync();

                             } catch (System.Exception) { OverlayController.HideOverlay(); }

                            // Sleep mode is switched back on outside the try, so it is restored
                            // even when the refresh or close throws.
                            DependencyService.Get<ISettingsManager>().SetSleepMode(true);
                            
                            string alertMessage = "Your post has been submitted for approval.";

                            // Videos get an extra note about processing time. SelectedItem is
                            // reset to 0 only on this path.
                            if (SelectedItem == 2) //Video
                            {
                                alertMessage += "\n\nYour video will be available once it is processed; this may take a few minutes.";
                                SelectedItem = 0;
                            }

                            DisplayAlert("Upload Complete", alertMessage, "OK");
                        }
                        );
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => { RestoreAfterUpload(); Navigation.PopAsync(); DisplayAlert("Upload Failed", "The file has failed to upload. Please try again", "OK"); });
                }
            }
            catch (Exception e) { Device.BeginInvokeOnMainThread(() => { RestoreAfterUpload(); Navigation.PopAsync(); DisplayAlert("Error", e.Message, "OK"); }); }
        }

        // Hides the overlay and restores the sleep mode switched off by BtnUpload_Clicked.
        private void RestoreAfterUpload()
        {
            OverlayController.HideOverlay();
            DependencyService.Get<ISettingsManager>().SetSleepMode(true);
        }

        // Number of placeholder rows at the top of the category picker.
        private int CategoryRowOffset()
        {
            // For example, on Android a picker row of 2 gives l_Categories[1], while on other
            // platforms row 2 gives l_Categories[2].
            return (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Android) ? 1 : 0;
        }

        /// <summary>
        /// Runs only when the form is valid. It locks the form, shows the overlay and starts the
        /// StartUserUpload → UploadFilePart → EndUserUpload chain.
        /// </summary>
        void BtnUpload_Clicked(object sender, EventArgs e)
        {
            if (FormIsValid(true))
            {
                // Device sleep is switched off for the duration of the upload. RestoreAfterUpload
                // or the success handler switch it back on.
                DependencyService.Get<ISettingsManager>().SetSleepMode(false);

                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Social Learning - Post Item - Begin Upload");
                // The select buttons and inputs are disabled so the attachment and fields cannot
                // change mid-upload. The completion handlers close the page rather than
                // re-enabling them.
                btn_Select_Image.IsEnabled = false; btn_Select_Video.IsEnabled = false; 

                OverlayController.ShowOverlay(); OverlayController.ChangeOverlayText("Uploading Post");
                btn_Upload.IsEnabled = false; e_Title.IsEnabled = false; e_Description.IsEnabled = false;

                // The total is captured before any chunk is removed, so it stays the fixed
                // denominator for the progress percentage.
                i_TotalBytesToUpload = l_BytesToUpload.Count;

                // Blank descriptions and tags are sent as empty strings. The category is looked up
                // by subtracting the placeholder offset from the picker index, and the extension
                // is sent without dots.
                DataManager.DataAccess.GetData("StartUserUpload", new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Title", "NVarchar", e_Title.Text),
                    new Param("Description", "NVarchar", !String.IsNullOrWhiteSpace(e_Description.Text) ? e_Description.Text : ""),
                    new Param("Category", l_Categories[p_Category.SelectedIndex - CategoryRowOffset()].Category),
                    new Param("Tags", "NVarchar", !String.IsNullOrWhiteSpace(e_Tags.Text) ? e_Tags.Text : ""),
                    new Param("FileType", s_UploadFileExtension.Replace(".",""))
                }, new AsyncCallback(StartUserUploadCompleted));
            }
        }


    }
}

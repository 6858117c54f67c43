/*
 * Builds a page for composing a Text, Image or Video news item, validates it and publishes it.
 * Publishing calls the CreateNews procedure with headline, caption, recipient id lists and, for
 * Text, the content as Run/LineBreak markup, then keeps the returned news id and recipient count.
 * Text items finish there. Image and Video items then send the selected bytes in chunks, each sent
 * only after the server answers "Success" for the previous one, and end with EndNewsUpload.
 * Recipient chips in a horizontal strip mirror the recipient list through the add, remove and
 * clear methods. Server callbacks move UI work onto the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using Xamarin.Forms;
using System.Runtime.InteropServices;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// News Create Item (UI)
    /// </summary>
    public class NewsCreateItem : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        #region Class Variables

        /// <summary>
        /// Supplied by the caller; its DataAccess, session id, options and configuration drive
        /// every server call and every style on this page.
        /// </summary>
        private DataManager DataManager;
        /// <summary>
        /// Optional parent feed; PublishComplete refreshes it when it is present.
        /// </summary>
        private NewsPage np_ParentNewsPage;
        /// <summary>
        /// Parent type-selection page; PublishComplete calls its Pop after popping this page.
        /// </summary>
        private NewsCreate nc_ParentNewsCreatePage;

        /// <summary>
        /// Horizontal row of recipient chips, one Grid per recipient, whose ClassId "Type-Id" is
        /// how RemoveRecipient finds it.
        /// </summary>
        private StackLayout sl_Recipients;
        /// <summary>
        /// Wraps the chip row; hidden while no chip exists and shown by AddRecipient.
        /// </summary>
        private ScrollView sv_RecipientsScroller;
        private Button btn_SelectRecipients;
        /// <summary>
        /// Its enabled state also serves as the submitting flag: recipient chips ignore taps while
        /// it is disabled.
        /// </summary>
        private Button btn_Publish;

        /// <summary>
        /// btn_SelectImage and btn_SelectVideo are created only for their own news type and stay
        /// null otherwise, hence the null checks in ToggleForm.
        /// </summary>
        private Button btn_SelectImage;
        private Button btn_SelectVideo;
        /// <summary>
        /// Created for every type but shown only after media is chosen; which reset handler its
        /// Clicked event runs depends on the news type.
        /// </summary>
        private Button btn_RemoveMedia;

        private Entry e_Title;
        private Entry e_Caption;
        /// <summary>
        /// Created only for Text items; null for other types.
        /// </summary>
        private Editor e_Content;
        /// <summary>
        /// Created only for Image and Video items; shows the selection state and, during upload,
        /// the percentage sent.
        /// </summary>
        private Label lbl_MediaStatus;

        /// <summary>
        /// Recipients chosen so far. Each has a Type such as "User", "Position", "Site",
        /// "Division", "Role" or "MyStaff" and an Id, which btn_Publish_Tapped groups into
        /// comma-separated lists.
        /// </summary>
        private List<Recipient> l_Recipients = new List<Recipient>();

        /// <summary>
        /// Whole media file held in memory. The pickers replace it, the remove handlers reset it to
        /// empty, and UploadNextChunk removes bytes from the front as each chunk is sent, so its
        /// Count is also the number of bytes still to send.
        /// </summary>
        private List<Byte> l_BytesToUpload = new List<Byte>();
        /// <summary>
        /// Extension sent with the upload calls. The media handlers set it to "jpg", "mp4" or the
        /// value derived from the picked image path; "text" remains until media is first chosen.
        /// </summary>
        private string s_UploadFileExtension = "text";
        /// <summary>
        /// Bytes per chunk: 46080 is 45 × 1024. A 100,000-byte file goes out as 46080, 46080 and
        /// 7840 bytes in three UploadFilePart calls before EndNewsUpload.
        /// </summary>
        private int i_UploadChunkSize = 46080;
        /// <summary>
        /// Reset to 0 before an upload starts and incremented before each send, so chunks are
        /// numbered from 1.
        /// </summary>
        private int i_CurrentChunkNo = 0;
        /// <summary>
        /// Snapshot of the byte count taken when the upload starts, used as the denominator of the
        /// progress percentage.
        /// </summary>
        private int i_TotalBytesToUpload = 0;
        /// <summary>
        /// Id returned by CreateNews; every chunk and the final EndNewsUpload call carry it.
        /// </summary>
        private int i_NewsId = 0;
        /// <summary>
        /// Count returned by CreateNews; PublishComplete words its message from it.
        /// </summary>
        private int i_TotalRecipients = 0;

        /// <summary>
        /// Expected to be "Text", "Image" or "Video". Any other value builds no content or media
        /// controls and skips the type checks in FormIsValid.
        /// </summary>
        private string s_NewsType = "";

       #endregion

#region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataManager">Data Manager</param>
        /// <param name="ParentNewsPage">Parent news page</param>
        /// <param name="NewsType">News type: Text, Photo, etc.</param>
        public NewsCreateItem (DataManager dataManager, NewsPage ParentNewsPage, NewsCreate ParentNewsCreatePage, string NewsType) : base (false) 
        {
            // Store reference to data manager
            this.DataManager = dataManager;

            // Store reference to parent news page ui
            this.np_ParentNewsPage = ParentNewsPage;
            this.nc_ParentNewsCreatePage = ParentNewsCreatePage;

            // Access data
            this.DataManager.DataAccess = new Bravatec.Xamarin.Forms.DataAccess ();

            // Store the news type selected
            this.s_NewsType = NewsType;

            // Header image
            if(this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = DataManager.Options.BackgroundImage;
            }

            // Set title
            this.Title = "New " + NewsType + " Item";
            this.BackgroundColor = this.DataManager.Options.PageBackground;

            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // Build ui items
            StackLayout sl_Main = new StackLayout () { Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 5 };

            // The chip row is fixed at 25 units high inside a 30-unit horizontal scroller, so many
            // recipients scroll sideways instead of wrapping.
            this.sl_Recipients = new StackLayout() { HeightRequest = 25, Orientation = StackOrientation.Horizontal, Padding = new Thickness(0,2), Spacing = 2, };
            // Starts hidden because there are no recipients yet; AddRecipient makes it visible,
            // and RemoveRecipient and ClearRecipients hide it again when the list empties.
            this.sv_RecipientsScroller = new ScrollView() { IsVisible = false, HeightRequest = 30, Orientation = ScrollOrientation.Horizontal, Padding = 0, Content = sl_Recipients };
            sl_Main.Children.Add(sv_RecipientsScroller);

            // Recipients
            this.btn_SelectRecipients = new Bravatec.Xamarin.Forms.BackgroundButton () { Text = "Select Recipients", FontFamily = this.DataManager.Options.TextFamily, BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, FontSize = this.DataManager.Options.LargeTextSize, BorderRadius = this.DataManager.Options.MainButtonBorders, FontAttributes = FontAttributes.Bold };
            // The button is always created and wired, even when the check below keeps it off the
            // page, so ToggleForm can use it without a null check.
            this.btn_SelectRecipients.Clicked += btn_SelectRecipients_Tapped;

            // Make sure the user has permissions to post to other roles, sites, etc - if not, they can only post to MyStaff
            if (DataManager.MultiUser.GenericConfigMultiLevel.Where(c => c.Generic_Configuration_Key_Id == 659 && c.Value == "1").Count() == 0)
            {
                // The same configuration test (key 659 with value "1") appears in FormIsValid and
                // in the Global parameter of CreateNews. When that entry exists, this button is
                // left out, an empty recipient list is accepted and Global is sent as 1.
                sl_Main.Children.Add(btn_SelectRecipients);
            }

            sl_Main.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });
            sl_Main.Children.Add(new Label { Text = "Headline", FontSize = this.DataManager.Options.SmallTextSize, TextColor = this.DataManager.Options.DarkText });

            this.e_Title = new Entry { PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = this.DataManager.Options.SearchBar, TextColor = this.DataManager.Options.DarkText, Placeholder = "Headline" };
            sl_Main.Children.Add(e_Title);

            sl_Main.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            // Remove button
            this.btn_RemoveMedia = new Bravatec.Xamarin.Forms.BackgroundButton () {IsVisible = false, IsEnabled = false, Text = "Remove attachment", FontFamily = this.DataManager.Options.TextFamily, BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, FontSize = this.DataManager.Options.LargeTextSize, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders };
            // Added for every type but starts hidden and disabled; it is wired only in the Image
            // and Video branches, so for Text items it never appears.
            sl_Main.Children.Add(btn_RemoveMedia);
            
            // Load UI based on NewsType
            switch (s_NewsType)
            {
                // Text items get a multi-line editor whose text btn_Publish_Tapped converts to
                // markup.
                case "Text":
                    sl_Main.Children.Add(new Label { Text = "Content", FontSize = this.DataManager.Options.SmallTextSize, TextColor = this.DataManager.Options.DarkText });

                    this.e_Content = new Editor { HeightRequest = 120, TextColor = this.DataManager.Options.DarkText };
                    e_Content.BackgroundColor = this.DataManager.Options.iOSEditorBackground;
                    sl_Main.Children.Add(e_Content);

                    break;
                // The Image and Video branches differ only in which select button and which reset
                // handler they wire; both share the remove button and the status label.
                case "Image":
                    this.btn_SelectImage = new Bravatec.Xamarin.Forms.BackgroundButton () { Text = "Select Image", FontFamily = this.DataManager.Options.TextFamily, BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, FontSize = this.DataManager.Options.LargeTextSize, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders };
                    this.btn_SelectImage.Clicked += btn_SelectImage_Tapped;
                    this.btn_RemoveMedia.Clicked += btn_RemoveMedia_Tapped;
                    sl_Main.Children.Add(btn_SelectImage);

                    this.lbl_MediaStatus = new Label { IsVisible = false, TextColor = this.DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Center };
                    sl_Main.Children.Add(this.lbl_MediaStatus);

                    break;
                case "Video":
                    this.btn_SelectVideo = new Bravatec.Xamarin.Forms.BackgroundButton () { Text = "Select Video", FontFamily = this.DataManager.Options.TextFamily, BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, FontSize = this.DataManager.Options.LargeTextSize, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders };
                    this.btn_SelectVideo.Clicked += btn_SelectVideo_Tapped;
                    // The video reset handler restores btn_SelectVideo; the image handler here
                    // would touch btn_SelectImage, which is null for Video items.
                    this.btn_RemoveMedia.Clicked += btn_RemoveMedia_Tapped_2;
                    sl_Main.Children.Add(btn_SelectVideo);

                    this.lbl_MediaStatus = new Label { IsVisible = false, TextColor = this.DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Center };
                    sl_Main.Children.Add(this.lbl_MediaStatus);

                    break;
            }
            
            sl_Main.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });
            sl_Main.Children.Add(new Label() { Text = "Caption (optional)", FontSize = this.DataManager.Options.SmallTextSize, TextColor = this.DataManager.Options.DarkText });

            this.e_Caption = new Entry { PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = this.DataManager.Options.SearchBar, TextColor = this.DataManager.Options.DarkText, Placeholder = "Caption" };
            sl_Main.Children.Add(e_Caption);

            sl_Main.Children.Add(new BoxView { HeightRequest = 5, BackgroundColor = DataManager.Options.Transparent });

            this.btn_Publish = new Bravatec.Xamarin.Forms.BackgroundButton () { Text = "Publish", FontFamily = this.DataManager.Options.TextFamily, BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, FontSize = this.DataManager.Options.LargeTextSize, FontAttributes = FontAttributes.Bold, BorderRadius = this.DataManager.Options.MainButtonBorders };
            this.btn_Publish.Clicked += btn_Publish_Tapped;
            sl_Main.Children.Add(btn_Publish);

            // The whole form sits in a vertical ScrollView, so the editor and buttons can be
            // scrolled to on short screens.
            this.Content = new ScrollView () { Content = sl_Main, Padding = 0 };
        }

        /// <summary>
        /// Toggle enabled/disable states of form elements
        /// </summary>
        /// <param name="Enabled">Enable or disable form?</param>
        private void ToggleForm(bool Enabled)
        {
            // Called with false while a publish is in flight and with true when validation or
            // CreateNews fails; disabling btn_Publish also blocks chip removal in AddRecipient.
            btn_Publish.IsEnabled = Enabled;
            btn_SelectRecipients.IsEnabled = Enabled;

            // These controls exist only for some news types, so each is checked for null before
            // use.
            if (btn_RemoveMedia != null) { btn_RemoveMedia.IsEnabled = Enabled; }
            if (btn_SelectImage != null) { btn_SelectImage.IsEnabled = Enabled; }
            if (btn_SelectVideo != null) { btn_SelectVideo.IsEnabled = Enabled; }

            e_Title.IsEnabled = Enabled;
            e_Caption.IsEnabled = Enabled;
            if (e_Content != null) { e_Content.IsEnabled = Enabled; }
        }

#endregion

#region Upload Routines

        /// <summary>
        /// Progressively uploads a media file in chunks
        /// </summary>
        private void UploadNextChunk()
        {
            // if there's more data left, upload it
            if (this.l_BytesToUpload.Count > 0)
            {
                // Get next chunk
                byte[] ToSend = this.l_BytesToUpload.Take(this.i_UploadChunkSize).ToArray();
                // Take copies up to i_UploadChunkSize bytes from the front, and RemoveRange drops
                // exactly that many. The last chunk may therefore be shorter, and the list reaches
                // empty after it.
                this.l_BytesToUpload.RemoveRange(0, ToSend.Length);

                // Upload next chunk
                this.i_CurrentChunkNo++;
                // Only one chunk is in flight at a time: UploadFilePartCompleted calls this method
                // again only after a "Success" reply. Dots are stripped from the extension here,
                // while EndNewsUpload receives it unchanged. The bytes travel as a Base64 string.
                DataManager.DataAccess.GetData("UploadFilePart", new List<Param> { new Param("Session", DataManager.SessionId), new Param("Id", this.i_NewsId), new Param("Extension", s_UploadFileExtension.Replace(".", "")), new Param("Container", "newsmedia"), new Param("ChunkNo", this.i_CurrentChunkNo), new Param("BytesBase64String", Convert.ToBase64String(ToSend)) }, UploadFilePartCompleted);
            }
            else
            {
                // No more data to upload; tell server the file is complete
                DataManager.DataAccess.GetData("EndNewsUpload", new List<Param> { new Param("Session", DataManager.SessionId), new Param("Id", this.i_NewsId), new Param("FileExtension", this.s_UploadFileExtension) }, EndNewsUploadCompleted);
            }

            // Update progress
            Device.BeginInvokeOnMainThread(() =>
            {
                // Runs after either branch and reads the remaining count when the main thread
                // executes it. Example: 100,000 total with 53,920 left gives 46,080 / 100,000 =
                // 46.08, rounded to "Uploading... 46%"; once the list is empty it reads 100%. The
                // empty catch swallows any failure, such as the NaN from a zero total, which
                // Convert.ToInt32 rejects.
                try
                {
                    double d_CurrentUpload = Convert.ToInt32(Math.Round(((Convert.ToDouble(i_TotalBytesToUpload - l_BytesToUpload.Count) / Convert.ToDouble(i_TotalBytesToUpload)) * 100.0), 0));
                    lbl_MediaStatus.Text = "Uploading... " + d_CurrentUpload.ToString() + "%";
                }
                catch { }
            });
        }

        /// <summary>
        /// Indicates a file part has finished sending
        /// </summary>
        /// <param name="result">Result</param>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            // Any exception while reading the reply ends the upload like a failure reply: the page
            // is popped and the full exception text is shown.
            try
            {
                // Returns a string: if blank there was an error
                StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);

                // A blank value or any value other than "Success" stops the chain, and no further
                // chunks are sent.
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    // Only the exact string "Success" continues; any other non-blank text is shown
                    // to the user as the failure reason.
                    if (sr.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.PopAsync();
                            DisplayAlert("Upload Failed", sr.Value, "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }

            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                    DisplayAlert("Upload Failed", ex.ToString(), "OK");
                });
            }

        }

        /// <summary>
        /// All parts of the file have been uploaded and user is returning news id with file extension
        /// </summary>
        /// <param name="result"></param>
        private void EndNewsUploadCompleted(IAsyncResult result)
        {
            try
            {
                // The reply is read as a BoolResult; true finishes the publish through
                // PublishComplete, which also restores sleep mode.
                if (DataManager.DataAccess.GetObject<Bravatec.Xamarin.Forms.BoolResult>(result).Value)
                {
                    PublishComplete();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Sleep mode was turned off before the upload began, so this failure path
                        // turns it back on before closing the page.
                        DependencyService.Get<ISettingsManager>().SetSleepMode(true);
                        Navigation.PopAsync();
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                // This path shows only the exception message, whereas the chunk callback shows the
                // full exception text.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopAsync();
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }

#endregion

#region Processors

        /// <summary>
        /// Form has finished publishing and uploading any media that was attached
        /// </summary>
        private void PublishComplete()
        {
            // Reached from the CreateNews callback for Text items and from EndNewsUploadCompleted
            // for media items. Everything runs on the main thread because it touches the parent
            // pages, alerts and navigation.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Close the UI after the user presses ok
                // NOTE: -By the time the user presses OK the video may be finished encoding-it depends on its length.

                try
                {
                    // Any exception in the refresh, the alert or navigation is swallowed by the
                    // empty catch, and sleep mode is still restored after it.
                    if (np_ParentNewsPage != null)
                    {
                        np_ParentNewsPage.RefreshNews();
                    }

                    string sMessage = "";
                    // Examples: 0 recipients gives "News published to the news feed.", 1 gives
                    // "News published to 1 recipient." and 3 gives "News published to 3
                    // recipients."
                    if (i_TotalRecipients == 0) { sMessage = "News published to the news feed."; } else { sMessage = "News published to " + i_TotalRecipients.ToString() + " recipient" + (i_TotalRecipients == 1 ? "" : "s") + "."; }
                    if (s_NewsType == "Video") { sMessage += "\n\nYour video will be available once it is processed; this may take a few minutes."; }

                    await DisplayAlert("News Published", sMessage, "OK");
                    await Navigation.PopAsync();

                    // Pop two pages - the current create news page (1) and the news type selection page (1) because the create news page is instantiated after
                    nc_ParentNewsCreatePage.Pop();
                }
                catch (Exception) { }

                // Restore sleep mode on tablets
                DependencyService.Get<ISettingsManager>().SetSleepMode(true);
            });
        }

        /// <summary>
        /// Perform validation of the form and return whether the form can be sent to the server
        /// </summary>
        /// <param name="ShowMessages">Whether to show message dialog windows</param>
        private bool FormIsValid(bool ShowMessages)
        {
            // Checks run in a fixed order and stop at the first failure: recipients, then
            // headline, then the type-specific content or media. An empty recipient list fails
            // only when the configuration entry (key 659, value "1") is absent.
            if (l_Recipients.Count == 0)
            {
                // is the single recipient being sent flag enabled?
                if (this.DataManager.MultiUser.GenericConfigMultiLevel.Where(c => c.Generic_Configuration_Key_Id == 659 && c.Value == "1").Count() == 0)
                {
                    // no recipient so prompt to add
                    this.Navigation.PushAsync(new RecipientPicker(DataManager, this, l_Recipients));
                    // Neither the picker push nor the alert is awaited; validation returns false
                    // at once.
                    this.DisplayAlert("No Recipient", "Please select one or more recipients", "OK");
                    return false;
                }
            }

            // A headline of only whitespace counts as missing.
            if (string.IsNullOrWhiteSpace(e_Title.Text))
            {
                this.DisplayAlert("No Headline", "Please enter a headline", "OK");
                return false;
            }

            switch (this.s_NewsType)
            {
                case "Text":
                    // e_Content is non-null here because only Text items reach this case.
                    if (string.IsNullOrWhiteSpace(e_Content.Text))
                    {
                        this.DisplayAlert("No Content", "Please enter some content", "OK");
                        return false;
                    }
                    break;
                case "Image":
                    // For media items, validity means bytes are currently held. A removed
                    // attachment resets the list to empty and fails this check again.
                    if (this.l_BytesToUpload.Count == 0)
                    {
                        this.DisplayAlert("No Image Selected", "Please select an image", "OK");
                        return false;
                    }
                    break;
                case "Video":
                    if (this.l_BytesToUpload.Count == 0)
                    {
                        this.DisplayAlert("No Video Selected", "Please select a video", "OK");
                        return false;
                    }
                    break;
            }

            // An unrecognised news type reaches this point with only the recipient and headline
            // checks applied.
            return true;
        }

        /// <summary>
        /// Clears all selected recipients
        /// </summary>
        internal void ClearRecipients()
        {
            // Clears the stored list and the chips together so the two stay in step, then hides
            // the empty strip.
            this.l_Recipients.Clear();
            this.sl_Recipients.Children.Clear();
            this.sv_RecipientsScroller.IsVisible = false;
        }

        /// <summary>
        /// Adds a recipient
        /// </summary>
        internal void AddRecipient(Recipient RecipientInfo)
        {
            // Store recipient
            this.l_Recipients.Add(RecipientInfo);

            // Add ui to stack
            Grid g_Holder = new Grid { Padding = 0, ColumnSpacing = 0, ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id.ToString() };
            // Column 0 stretches to hold the description; column 1 is fixed at 25 units wide and
            // holds the "X".
            g_Holder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g_Holder.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Absolute) });

            // Children added without a column land in column 0; the two BoxViews colour the
            // description cell and the remove cell.
            g_Holder.Children.Add(new BoxView {BackgroundColor = DataManager.Options.TabBackground});
            g_Holder.Children.Add(new BoxView { BackgroundColor = DataManager.Options.SelectedTabBackground }, 1, 0);
            g_Holder.Children.Add(new Frame {Content = new Label {Text = RecipientInfo.Description, FontSize = 12, TextColor = DataManager.Options.TabText, VerticalOptions = LayoutOptions.Center}, Padding = new Thickness(3, 0), BackgroundColor = DataManager.Options.Transparent, HasShadow = false });
            g_Holder.Children.Add(new Label { Text = "X", FontAttributes = FontAttributes.Bold, FontSize = 12, TextColor = DataManager.Options.SelectedTabText, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center}, 1, 0);

            // Added last, this transparent BoxView lies over the "X" in column 1 and receives the
            // taps. It carries the same "Type-Id" ClassId as the chip Grid, for example
            // "Position-12".
            BoxView bv_RemoveBtnHit = new BoxView { ClassId = RecipientInfo.Type + "-" + RecipientInfo.Id.ToString(), BackgroundColor = DataManager.Options.Transparent };
            g_Holder.Children.Add(bv_RemoveBtnHit, 1, 0);
            bv_RemoveBtnHit.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command((sender) =>
            {
                // don't allow removal if we're submitting
                if (btn_Publish.IsEnabled == false) { return; }

                // The ClassId is split at its first hyphen: "Position-12" gives Type "Position"
                // and Id 12, and "User--5" gives "User" and -5. int.Parse throws on a non-numeric
                // remainder.
                string s_ClassId = bv_RemoveBtnHit.ClassId;
                string s_Type = s_ClassId.Substring(0, s_ClassId.IndexOf("-"));
                int i_Id = int.Parse(s_ClassId.Substring(s_Type.Length + 1));

                // A new Recipient with only Id and Type is enough, because RemoveRecipient matches
                // on those two fields.
                this.RemoveRecipient(new Recipient() { Id = i_Id, Type = s_Type });
            })});

            // Adding the same Type and Id twice stores two entries and two chips, and each
            // RemoveRecipient call removes only the first match of each.
            this.sl_Recipients.Children.Add(g_Holder);

            this.sv_RecipientsScroller.IsVisible = true;
        }

        /// <summary>
        /// Removes a recipient
        /// </summary>
        /// <param name="RecipientInfo">Recipient item to remove</param>
        internal void RemoveRecipient(Recipient RecipientInfo)
        {
            // Remove recipient from stored list
            Recipient r = l_Recipients.FirstOrDefault(f => f.Id == RecipientInfo.Id && f.Type == RecipientInfo.Type);
            // The list and the chip row are updated separately, and each tolerates a missing
            // match, so removing an absent recipient changes nothing.
            if (r != null) { this.l_Recipients.Remove(r); }

            // Remove ui from stack
            Grid g_Notification = this.sl_Recipients.Children.Cast<Grid>().FirstOrDefault(f => f.ClassId == RecipientInfo.Type + "-" + RecipientInfo.Id.ToString());
            // Cast<Grid> relies on AddRecipient adding only Grid children to this row. Chips are
            // matched by the same "Type-Id" string used when they were built.
            if (g_Notification != null) { this.sl_Recipients.Children.Remove(g_Notification); }

            // Hide list if it's empty
            if (this.sl_Recipients.Children.Count == 0) { this.sv_RecipientsScroller.IsVisible = false; }
        }

#endregion

#region Button Events

        /// <summary>
        /// Show recipient picker
        /// </summary>
        private void btn_SelectRecipients_Tapped(object sender, EventArgs e)
        {
            // The picker receives this page and the same recipient list object, not a copy; the
            // push is not awaited.
            this.Navigation.PushAsync(new RecipientPicker(DataManager, this, l_Recipients));
        }

        /// <summary>
        /// Show popup menu to select an image
        /// </summary>
        private async void btn_SelectImage_Tapped(object sender, EventArgs e)
        {
            string[] s_Choices = {"Take photo", "Gallery"};
            if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone)
            {
                // No photo input option
                s_Choices = new string[] {"Gallery"};
            }
            // Tapping "Close" or dismissing the sheet yields a value that matches neither case, so
            // nothing changes.
            string action = await DisplayActionSheet("Image input method", "Close", null, s_Choices);

            switch (action)
            {
                // Show image gallery
                case "Gallery":
                    // The media plugin is initialised before each use. A failed capability check
                    // ends the handler without touching any existing selection.
                    await Plugin.Media.CrossMedia.Current.Initialize();
                    if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported){
                            await DisplayAlert("Notice", "Photo picking is not supported on your device.", "Close");
                        return;
                    }

                    // A medium-size image at compression quality 50 is requested from the picker;
                    // a null result means nothing was chosen.
                    var ImageFile = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions
                    {
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                        CompressionQuality = 50
                    });

                    if (ImageFile != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The whole stream is copied into memory and then into the byte list,
                            // replacing any previous selection. That list is what FormIsValid
                            // checks and what the upload later consumes.
                            ImageFile.GetStream().CopyTo(ms);

                            // The extension comes from the picked file's path, with "jpg" passed
                            // as the helper's second argument.
                            s_UploadFileExtension = Bravatec.Xamarin.Forms.StringExtentions.FileExtention(ImageFile.Path, "jpg");
                            this.l_BytesToUpload = ms.ToArray().ToList();

                            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News Add - Image Selected");
                            lbl_MediaStatus.Text = "Image Selected";
                            lbl_MediaStatus.IsVisible = true;
                            // Select is hidden and Remove shown, so only one attachment is held at
                            // a time.
                            btn_SelectImage.IsVisible = false;
                            btn_SelectImage.IsEnabled = false;
                            btn_RemoveMedia.IsVisible = true;
                            btn_RemoveMedia.IsEnabled = true;

                            // The picked file is disposed only after its bytes are copied.
                            ImageFile.Dispose();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Please select an image", "", "OK");
                    }
                    break;
                // Allow taking a photo
                case "Take photo":
                    await Plugin.Media.CrossMedia.Current.Initialize();

                    // Both camera availability and photo capture support must hold.
                    if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("Error", "Cannot access device camera", "Close");
                        return;
                    }

                    // Permission flow: read the camera status. If it is not granted, show the
                    // notice when the plugin says a rationale is due, then request the permission
                    // and re-read the result. A status still not granted after that stops the
                    // handler.
                    var Permission = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    if (Permission != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera))
                        {
                            await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                        }

                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        Permission = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    }

                    if (Permission != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                        return;
                    }

                    // Captured photos get a fresh GUID name in a "news" directory, are also saved
                    // to the album, and use the rear camera by default.
                    Plugin.Media.Abstractions.StoreCameraMediaOptions Options = new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        Directory = "news",
                        Name = Guid.NewGuid() + ".jpg",
                        SaveToAlbum = true,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                        AllowCropping = false
                    };

                    var Photo = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(Options);

                    // A null result, such as a cancelled capture, leaves the current selection
                    // unchanged and shows nothing.
                    if (Photo != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            Photo.GetStream().CopyTo(ms);

                            // Camera output is always labelled "jpg" for the upload.
                            s_UploadFileExtension = "jpg";
                            l_BytesToUpload = ms.ToArray().ToList();

                            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News Add - Image Selected");
                            lbl_MediaStatus.Text = "Image Selected";
                            lbl_MediaStatus.IsVisible = true;
                            btn_SelectImage.IsVisible = false;
                            btn_SelectImage.IsEnabled = false;
                            btn_RemoveMedia.IsVisible = true;
                            btn_RemoveMedia.IsEnabled = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Remove selected image
        /// </summary>
        private async void btn_RemoveMedia_Tapped(object sender, EventArgs e)
        {
            // Wired only for Image items. After confirmation the byte list is replaced with an
            // empty one, so FormIsValid rejects publishing until another image is chosen; Cancel
            // keeps everything.
            if (await DisplayAlert("Notice", "Are you sure you want to remove this attachment?", "Yes", "Cancel"))
            {
                l_BytesToUpload = new List<Byte>();
                btn_SelectImage.IsVisible = true;
                btn_SelectImage.IsEnabled = true;
                btn_RemoveMedia.IsVisible = false;
                btn_RemoveMedia.IsEnabled = false;
                lbl_MediaStatus.IsVisible = false;
                lbl_MediaStatus.IsEnabled = false;
            }
        }

        /// <summary>
        /// Show popup menu to select a video
        /// </summary>
        private async void btn_SelectVideo_Tapped(object sender, EventArgs e)
        {
            // Same flow as the image handler but with video calls; on Windows and WinPhone only
            // "Gallery" is offered.
            string[] s_Choices = { "Take video", "Gallery" };
            if (Device.OS == TargetPlatform.Windows || Device.OS == TargetPlatform.WinPhone)
            {
                // No video input option
                s_Choices = new string[] { "Gallery" };
            }
            string action = await DisplayActionSheet("Video input method", "Close", null, s_Choices);

            switch (action)
            {
                // Show video gallery
                case "Gallery":
                    await Plugin.Media.CrossMedia.Current.Initialize();
                    if (!Plugin.Media.CrossMedia.Current.IsPickVideoSupported){
                            await DisplayAlert("Notice", "Video picking is not supported on your device.", "Close");
                        return;
                    }

                    // Gallery videos are picked with no size or quality options, and the whole
                    // file is read into memory.
                    var VideoFile = await Plugin.Media.CrossMedia.Current.PickVideoAsync();
                    if (VideoFile != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            VideoFile.GetStream().CopyTo(ms);

                            // Every video, picked or recorded, is labelled "mp4" for the upload.
                            s_UploadFileExtension = "mp4";
                            this.l_BytesToUpload = ms.ToArray().ToList();

                            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News Add - Video Selected");
                            lbl_MediaStatus.Text = "Video Selected";
                            lbl_MediaStatus.IsVisible = true;
                            btn_SelectVideo.IsVisible = false;
                            btn_SelectVideo.IsEnabled = false;
                            btn_RemoveMedia.IsVisible = true;
                            btn_RemoveMedia.IsEnabled = true;

                            VideoFile.Dispose();
                        }
                    }
                    else
                    {
                        await DisplayAlert("Please select a video", "", "OK");
                    }
                    break;
                // Allow taking a video
                case "Take video":
                    await Plugin.Media.CrossMedia.Current.Initialize();

                    // Needs both an available camera and video capture support.
                    if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakeVideoSupported)
                    {
                        await DisplayAlert("Error", "Cannot access device camera", "Close");
                        return;
                    }

                    // Same camera permission flow as the photo branch: check, optional notice,
                    // request, then stop if still not granted.
                    var Permission = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    if (Permission != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera))
                        {
                            await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                        }

                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        Permission = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    }

                    if (Permission != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        await DisplayAlert("Notice", "This app requires access to your camera. Please allow this permission in your settings.", "OK");
                        return;
                    }

                    // Recorded video uses medium quality, a GUID file name in "news", album saving
                    // and the rear camera.
                    Plugin.Media.Abstractions.StoreVideoOptions Options = new Plugin.Media.Abstractions.StoreVideoOptions
                    {
                        Directory = "news",
                        Name = Guid.NewGuid() + ".mp4",
                        SaveToAlbum = true,
                        Quality = Plugin.Media.Abstractions.VideoQuality.Medium,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                    };

                    var Video = await Plugin.Media.CrossMedia.Current.TakeVideoAsync(Options);
                    if (Video != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            Video.GetStream().CopyTo(ms);

                            s_UploadFileExtension = "mp4";
                            l_BytesToUpload = ms.ToArray().ToList();

                            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News Add - Video Selected");
                            lbl_MediaStatus.Text = "Video Selected";
                            lbl_MediaStatus.IsVisible = true;
                            btn_SelectVideo.IsVisible = false;
                            btn_SelectVideo.IsEnabled = false;
                            btn_RemoveMedia.IsVisible = true;
                            btn_RemoveMedia.IsEnabled = true;

                            Video.Dispose();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Remove selected video
        /// </summary>
        private async void btn_RemoveMedia_Tapped_2(object sender, EventArgs e)
        {
            // Video counterpart of the image reset; it restores btn_SelectVideo instead and
            // likewise empties the byte list.
            if (await DisplayAlert("Notice", "Are you sure you want to remove this attachment?", "Yes", "Cancel"))
            {
                l_BytesToUpload = new List<Byte>();
                btn_SelectVideo.IsVisible = true;
                btn_SelectVideo.IsEnabled = true;
                btn_RemoveMedia.IsVisible = false;
                btn_RemoveMedia.IsEnabled = false;
                lbl_MediaStatus.IsVisible = false;
                lbl_MediaStatus.IsEnabled = false;
            }
        }

        /// <summary>
        /// Publish news
        /// </summary>
        private void btn_Publish_Tapped(object sender, EventArgs e)
        {
            // Record Activity
            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - Create Item - Publish Button");

            // Form must be valid to send
            if (!FormIsValid(true)) { ToggleForm(true); return; } // Turn form back on for editing
            // Once validation passes, the form stays disabled for the whole publish, which also
            // makes chip removal ignore taps.
            btn_RemoveMedia.IsEnabled = false;
            ToggleForm(false);

            // Convert content to html-flavoured text if it's a text news
            string sHTMLFormattedNewsContent = "";
            // CreateNews receives Active and the recipients grouped by Type into comma-separated
            // id strings. Users 4 and 9 give ToMultiUserIds "4,9", and a type with no entries
            // gives "". SendToAllDescendants is the count of "MyStaff" entries with Id 0, and
            // Global is 1 when the configuration entry tested in the constructor exists.
            int i_Active = 0;
            if (s_NewsType == "Text")
            {
                // Active = 1 if content is uploaded - in this case no additional by-bytes upload required
                i_Active = 1;

                // Format text
                foreach (string s in e_Content.Text.Split(new string[] {"\n"}, StringSplitOptions.None))
                {
                    // Each line of the content becomes a Run followed by a LineBreak: "Hi\nBye"
                    // becomes "<Run>Hi</Run><LineBreak /><Run>Bye</Run><LineBreak />". For media
                    // items the content stays "".
                    sHTMLFormattedNewsContent = sHTMLFormattedNewsContent + "<Run>" + s + "</Run>" + "<LineBreak />";
                }
            }

            // Create base of news item and get id in return
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "CreateNews", new List<Param> { new Param("MultiId", DataManager.MultiUser.MultiId), new Param("CreateId", DataManager.MultiUser.MultiUserId), new Param("NewsTitle", "NVarchar", e_Title.Text), new Param("NewsType", s_NewsType), new Param("NewsContent", "NVarchar", sHTMLFormattedNewsContent), new Param("Caption", "NVarchar", (!string.IsNullOrWhiteSpace(e_Caption.Text) ? e_Caption.Text : "")), new Param("Active", i_Active), new Param("AllowComments", 1), new Param("ToMultiUserIds", string.Join(",", l_Recipients.Where(w => w.Type == "User").Select(s => s.Id.ToString()))), new Param("ToPositionIds", string.Join(",", l_Recipients.Where(w => w.Type == "Position").Select(s => s.Id.ToString()))), new Param("ToSiteIds", string.Join(",", l_Recipients.Where(w => w.Type == "Site").Select(s => s.Id.ToString()))), new Param("ToDivisionIds", string.Join(",", l_Recipients.Where(w => w.Type == "Division").Select(s => s.Id.ToString()))), new Param("ToRoleIds", string.Join(",", l_Recipients.Where(w => w.Type == "Role").Select(s => s.Id.ToString()))), new Param("SendToAllDescendants", l_Recipients.Count(c => c.Type == "MyStaff" && c.Id == 0)), new Param("Global", (this.DataManager.MultiUser.GenericConfigMultiLevel.Where(c => c.Generic_Configuration_Key_Id == 659 && c.Value == "1").Count() > 0 ? 1 : 0))}, delegate(IAsyncResult result)
            {
                // Runs when CreateNews answers. Any exception while reading the result re-enables
                // the form and shows the message, and no upload starts.
                try
                {
                    List<Bravatec.Xamarin.Forms.CreateNewsResult> lCreateNewsResult = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.CreateNewsResult>(result);
                    // Only a result with exactly one row moves on to completion or upload. Any
                    // other count re-enables the form and shows an error.
                    if (lCreateNewsResult.Count == 1)
                    {
                        // Both values are stored before PublishComplete or the upload runs, since
                        // both read them.
                        i_NewsId = lCreateNewsResult[0].NewsId;
                        i_TotalRecipients = lCreateNewsResult[0].TotalRecipients;

                        if (s_NewsType == "Text")
                        {
                            // No further uploads required
                            PublishComplete();
                        }
                        else
                        {
                            // For media items, sleep mode is turned off and the counters are reset
                            // on the main thread before the first chunk is sent;
                            // UploadFilePartCompleted drives the rest.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                               // Prevent sleep mode on tablets
                               DependencyService.Get<ISettingsManager>().SetSleepMode(false);

                               // Start upload process
                               i_CurrentChunkNo = 0;
                               // The total is taken from the byte count just before sending
                               // starts, so progress is measured against this upload only.
                               i_TotalBytesToUpload = l_BytesToUpload.Count;
                               UploadNextChunk();
                            });
                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The form is re-enabled so the user can edit it and publish again.
                            ToggleForm(true);
                            DisplayAlert("Error", "Unknown Error", "OK");
                        });
                    }
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>{
                        ToggleForm(true);
                        DisplayAlert("Error", ex.Message, "OK");
                    });
                }
            });
        }

#endregion

}
}

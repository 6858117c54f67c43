/*
 * Lists the social learning items posted in the user's company and opens one on tap. RefreshData
 * asks the service for the items of the current MultiId. The reply is stored in l_Items and drawn
 * on the main thread, after which an item named by a push notification opens once. DrawItems
 * filters l_Items by the search box on each keystroke without asking the service again, and turns
 * each match into a row through NewRow. OpenItem shows a text item at once, or asks for a storage
 * URL for an image or video, then shows it in a web view or plays it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Social learning: the items the company's users have posted, searchable, each opening its
    /// text, image or video; "Post Item" opens the page that posts a new one.
    /// </summary>
    public class SocialLearning : MenuContainerPage
    {
        #region Fields

        private DataManager DataManager;
        private Entry e_Search;
        private ListView lv_Items;
        private ActivityIndicator ai_Loading;
        private Label lbl_NoItems;
        /// <summary>
        /// The last reply's items, unfiltered; DrawItems filters and sorts them on each draw, so
        /// typing never needs a new read.
        /// </summary>
        private List<SocialWithReadFlag> l_Items = new List<SocialWithReadFlag>();
        /// <summary>
        /// Id of an item to open after the next read; set to 0 once that read is handled.
        /// </summary>
        private int i_UserUploadIdToLoad;
        private Color c_AlternatingRowColour;

        #endregion

        #region Properties

        /// <summary>
        /// Each read flips between the two row colours, so read it once per row.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                c_AlternatingRowColour = c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1 ? DataManager.Options.AlternatingRowBackground2 : DataManager.Options.AlternatingRowBackground1;
                return c_AlternatingRowColour;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page and reads the items. A push notification passes the id of the item
        /// that was submitted (UserUploadIdSubmitted) or approved (UserUploadIdApproved); that
        /// item opens once the items are read. The menu passes 0 for both.
        /// </summary>
        public SocialLearning(DataManager dataManager, int UserUploadIdSubmitted, int UserUploadIdApproved) : base(false)
        {
            DataManager = dataManager;
            // A submitted id wins when above zero, else the approved id is used: (7, 42) gives 7,
            // (0, 42) gives 42.
            i_UserUploadIdToLoad = UserUploadIdSubmitted > 0 ? UserUploadIdSubmitted : UserUploadIdApproved;

            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Social Learning") ? DataManager.Options.PageTitles["Social Learning"] : "Social Learning";
            BackgroundColor = DataManager.Options.PageBackground;
            // The background image is set only when the options give one.
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            Grid g_Body = new Grid { Padding = 0, RowSpacing = 0 };
            // Rows are the search bar (auto), the list (star) and the Post Item button (auto); the
            // spinner and the no-items label sit over the list in the middle row.
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            e_Search = new Entry { PlaceholderColor = DataManager.Options.PlaceholderTextColour, BackgroundColor = DataManager.Options.SearchBar, TextColor = DataManager.Options.DarkText, Placeholder = "Search", VerticalOptions = LayoutOptions.Center, Keyboard = Keyboard.Create(KeyboardFlags.None) };
            e_Search.TextChanged += (sender, e) =>
            {
                // Every change, including clearing the box, is logged and redraws from the items
                // already read.
                DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Social Learning - Search Text Changed - " + e_Search.Text);
                DrawItems();
            };
            g_Body.Children.Add(new Frame { BackgroundColor = DataManager.Options.SearchBackground, Padding = 5, HasShadow = false, Content = e_Search }, 0, 0);

            lv_Items = new ListView { BackgroundColor = DataManager.Options.PageBackground, RowHeight = Device.RuntimePlatform == Device.Android ? 53 : 43, SeparatorVisibility = SeparatorVisibility.None };
            lv_Items.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIcon));
            lv_Items.ItemTapped += ItemClicked;
            g_Body.Children.Add(lv_Items, 0, 1);

            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(ai_Loading, 0, 1);

            lbl_NoItems = new Label { IsVisible = false, Text = "No items", FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(lbl_NoItems, 0, 1);

            Button btn_Post = new BackgroundButton { Text = "Post Item", FontFamily = DataManager.Options.TextFamily, FontSize = DataManager.Options.LargeTextSize, BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = DataManager.Options.MainButtonBorders };
            btn_Post.Clicked += (sender, e) =>
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Social Learning - Post Item Button");
                // The post page is handed this page, whose public RefreshData reads the items
                // again.
                Navigation.PushAsync(new SocialLearningPost(DataManager, this));
            };
            g_Body.Children.Add(new Frame { HasShadow = false, BackgroundColor = DataManager.Options.Transparent, Padding = 3, Content = btn_Post }, 0, 2);

            Content = g_Body;

            // The first read starts only once every control that RefreshData and DrawItems touch
            // exists.
            RefreshData();
        }

        #endregion

        #region Data

        /// <summary>
        /// Reads the items again and redraws the list (after a post, for one).
        /// </summary>
        public void RefreshData()
        {
            // The spinner shows and the no-items label hides until DrawItems runs with the reply.
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoItems.IsVisible = false;

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserUploads", new List<Param>
            {
                new Param("MultiId", DataManager.MultiUser.MultiId)
            }, GetUserUploadsCompleted);
        }

        private void GetUserUploadsCompleted(IAsyncResult result)
        {
            try
            {
                // Runs off the main thread; the views are only touched in the main-thread block
                // below.
                l_Items = DataManager.DataAccess.GetList<SocialWithReadFlag>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Drawn first, so the list is already filled behind the page that the opened
                    // item pushes.
                    DrawItems();

                    // Cleared first, so a refresh does not open the item again.
                    SocialWithReadFlag s_ToLoad = l_Items.FirstOrDefault(f => f.UserUploadId == i_UserUploadIdToLoad);
                    i_UserUploadIdToLoad = 0;
                    if (s_ToLoad != null)
                    {
                        // Opened from a fresh row built from the stored item, so it opens even
                        // when the current search hides it from the list.
                        OpenItem(NewRow(s_ToLoad));
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Lists the items, newest first, whose title, description or author holds the search text.
        /// </summary>
        private void DrawItems()
        {
            // A null search text counts as empty, and an empty text matches every item, since
            // every string contains it.
            string s_SearchText = e_Search.Text == null ? "" : e_Search.Text.ToLower();
            // Set to Background2 so the first read flips it, giving the first row Background1, the
            // second Background2, and so on, on every redraw.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            List<SocialLearningListViewItem> l_Rows = new List<SocialLearningListViewItem>();
            // Matching is case-insensitive on both sides; a null title, description or author
            // counts as empty. Matches are sorted newest first by UploadEndDate.
            foreach (SocialWithReadFlag s in l_Items.Where(w => (w.TitleToDisplay ?? "").ToLower().Contains(s_SearchText) || (w.Description ?? "").ToLower().Contains(s_SearchText) || (w.Author ?? "").ToLower().Contains(s_SearchText)).OrderByDescending(o => o.UploadEndDate))
            {
                SocialLearningListViewItem slvi = NewRow(s);
                slvi.BackgroundColour = AlternatingRowColour;
                l_Rows.Add(slvi);
            }

            lv_Items.ItemsSource = l_Rows;
            // With no match the label shows over the empty list; the spinner is hidden either way,
            // as this also runs after each read.
            lbl_NoItems.IsVisible = l_Rows.Count == 0;
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
        }

        private SocialLearningListViewItem NewRow(SocialWithReadFlag s)
        {
            // Title and description are decoded here, so both the list and the opened item show
            // decoded text; the author is copied as it is.
            return new SocialLearningListViewItem(DataManager.Options)
            {
                UserUploadId = s.UserUploadId,
                TitleToDisplay = s.TitleToDisplay.DecodeEncodedNonAsciiCharacters(),
                Description = s.Description.DecodeEncodedNonAsciiCharacters(),
                Author = s.Author,
                FileType = s.FileType,
                UploadEndDate = s.UploadEndDate,
                TextColour = DataManager.Options.DarkText,
                DividerColour = DataManager.Options.DarkGrey
            };
        }

        #endregion

        #region Events

        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            // A null tap is ignored; clearing the selection lets the same item be tapped again.
            if (e.Item == null) return;
            ((ListView)sender).SelectedItem = null;

            OpenItem((SocialLearningListViewItem)e.Item);
        }

        /// <summary>
        /// A text item shows its description; an image or video is fetched from the "social"
        /// store, where it is kept as "UserUploadId.FileType", and shown or played.
        /// </summary>
        private void OpenItem(SocialLearningListViewItem item)
        {
            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Social Learning - Item Selected - UserUploadId:" + item.UserUploadId);

            // The type is lower-cased, and a missing type counts as text.
            string s_FileType = (item.FileType ?? "").ToLower();
            if (s_FileType == "" || s_FileType == "text")
            {
                Navigation.PushAsync(new ContentPage
                {
                    Title = item.TitleText,
                    BackgroundColor = DataManager.Options.PageBackground,
                    Content = new ScrollView { Content = ItemText(item) }
                });
                return;
            }

            // For example, UserUploadId 42 with FileType JPG gives 42.jpg.
            string s_FileName = item.UserUploadId + "." + s_FileType;
            // The URL is asked for with the session id as a parameter, and the reply is handled
            // off the main thread.
            DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("ContainerName", "social"),
                new Param("FileName", s_FileName)
            }, result =>
            {
                try
                {
                    string s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                    // Video is judged from the extension of the built file name. A video goes to
                    // PlayVideo with the URL; any other file shows in a full-screen web view with
                    // the item text beneath it.
                    if (s_FileName.GetFileType() == FileType.Video)
                    {
                        DataManager.PlayVideo(item.TitleText, s_Url, 0, item.UserUploadId);
                        return;
                    }

                    // The page is built and pushed on the main thread, since the reply arrives
                    // elsewhere.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Grid g_Item = new Grid { RowSpacing = 0 };
                        // The web view takes the spare height and the text only its own height
                        // below it.
                        g_Item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                        g_Item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        g_Item.Children.Add(new MyWebViewFullScreen { BackgroundColor = DataManager.Options.PageBackground, Source = s_Url }, 0, 0);
                        g_Item.Children.Add(ItemText(item), 0, 1);
                        Navigation.PushAsync(new ContentPage { Title = item.TitleText, BackgroundColor = DataManager.Options.PageBackground, Content = g_Item });
                    });
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        /// <summary>
        /// The item's date and author over its description.
        /// </summary>
        private View ItemText(SocialLearningListViewItem item)
        {
            // Shared by the text page and the image page, so both show the same text block.
            return new StackLayout
            {
                Padding = 10,
                Children =
                {
                    new Label { Text = item.DescriptionText, FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkGrey },
                    new Label { Text = item.Description, FontSize = DataManager.Options.PrimaryTextSize, TextColor = DataManager.Options.DarkText }
                }
            };
        }

        #endregion
    }
}

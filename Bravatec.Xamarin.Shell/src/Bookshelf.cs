using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The bookshelf: the user's resource categories and, inside a category, its resources. A
    /// category opens another bookshelf page; a resource is opened through its ResourceManager.
    /// </summary>
    public class Bookshelf : MenuContainerPage
    {
        #region Fields

        private DataManager DataManager;
        private int i_CategoryId;
        private bool b_ShowResources;
        private List<ResourceCategories> l_Categories;
        private List<Resources> l_Resources = new List<Resources>();
        private Entry e_Search;
        private ListView lv_Items;
        private ActivityIndicator ai_Loading;
        private Label lbl_NoItems;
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
                c_AlternatingRowColour = c_AlternatingRowColour == Options.AlternatingRowBackground1 ? Options.AlternatingRowBackground2 : Options.AlternatingRowBackground1;
                return c_AlternatingRowColour;
            }
        }

        Options _options;
        /// <summary>
        /// The options given to the constructor, or the DataManager's when none were given.
        /// </summary>
        Options Options
        {
            get { return _options ?? DataManager.Options; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page of category CategoryId (0 for the top level, titled CategoryTitle or,
        /// when that is null, by the options). ShowResources lists the category's own resources
        /// under its sub-categories; at the top level Options.AllowBookshelfItemsInRoot does.
        /// Categories are the user's resource categories (null: they are read from the service);
        /// optionsOverride, when given, is used in place of the DataManager's options.
        /// </summary>
        public Bookshelf(DataManager dataManager, int CategoryId, string CategoryTitle, bool ShowResources, List<ResourceCategories> Categories, Options optionsOverride) : base(false)
        {
            DataManager = dataManager;
            _options = optionsOverride;
            i_CategoryId = CategoryId;
            l_Categories = Categories;
            b_ShowResources = ShowResources || (CategoryId == 0 && Options.AllowBookshelfItemsInRoot);

            if (CategoryTitle != null)
                Title = CategoryTitle;
            else if (Options.BookshelfTitle != null)
                Title = Options.BookshelfTitle;
            else
                Title = Options.PageTitles != null && Options.PageTitles.Keys.Contains("Bookshelf") ? Options.PageTitles["Bookshelf"] : "Bookshelf";

            BackgroundColor = Options.PageBackground;
            if (Options.BackgroundImage != null)
            {
                BackgroundImage = Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, Options.ShowNavBarMenu);

            Grid g_Body = new Grid { Padding = 0, RowSpacing = 0 };
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_Body.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            e_Search = new Entry
            {
                BackgroundColor = Options.BookshelfEntryBackground,
                TextColor = Options.BookshelfSearchTextColour,
                PlaceholderColor = Options.BookshelfSearchPlaceholderTextColour,
                IsEnabled = false,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None)
            };
            // The search stays off until the first draw, when the items are there to search.
            e_Search.TextChanged += (sender, e) =>
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.Search, "Bookshelf - Search Text Changed - " + e_Search.Text);
                DrawItems();
            };
            g_Body.Children.Add(new Frame { BackgroundColor = Options.BookshelfSearchBackground, Padding = 10, Content = e_Search, HasShadow = false }, 0, 0);

            lv_Items = new ListView { BackgroundColor = Options.PageBackground, RowHeight = Device.RuntimePlatform == Device.Android ? 53 : 43, SeparatorVisibility = SeparatorVisibility.None };
            lv_Items.ItemTemplate = new DataTemplate(typeof(ListViewRowWithIcon));
            lv_Items.ItemTapped += ItemClicked;
            g_Body.Children.Add(lv_Items, 0, 1);

            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(ai_Loading, 0, 1);

            lbl_NoItems = new Label { IsVisible = false, Text = "No items", FontSize = 14, TextColor = Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            g_Body.Children.Add(lbl_NoItems, 0, 1);

            Content = g_Body;

            // The categories are read once, by the top page, and handed on to the category pages.
            if (l_Categories == null)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "sp_MultiUsers_ResourceCategory", new List<Param>
                {
                    new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                    new Param("ExcludeEmptyCategories", 1)
                }, GetCategoriesCompleted);
            }
            else
            {
                LoadResources();
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Gives a resource type as the rows show it, e.g. "mp4" as "Video" and "pdf" as "PDF
        /// Document"; a type not listed is shown as it is.
        /// </summary>
        public static string GetResourceTypeDescription(string ResourceType)
        {
            switch ((ResourceType ?? "").ToLower())
            {
                case "category":
                    return "Category";
                case "mp4":
                case "mov":
                case "wmv":
                case "video":
                    return "Video";
                case "url":
                    return "Web Link";
                case "pdf":
                    return "PDF Document";
                case "doc":
                case "docx":
                    return "Word Document";
                case "xls":
                case "xlsx":
                    return "Excel Spreadsheet";
                case "ppt":
                case "pptx":
                    return "PowerPoint Presentation";
                case "jpg":
                case "jpeg":
                case "png":
                case "gif":
                case "bmp":
                    return "Image";
                default:
                    return ResourceType;
            }
        }

        private void GetCategoriesCompleted(IAsyncResult result)
        {
            try
            {
                l_Categories = DataManager.DataAccess.GetList<ResourceCategories>(result);
                LoadResources();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Reads the category's resources when the page lists them, then draws the page.
        /// </summary>
        private void LoadResources()
        {
            if (!b_ShowResources)
            {
                Device.BeginInvokeOnMainThread(DrawItems);
                return;
            }

            DataManager.DataAccess.GetData("GetResourcesByCategory", new List<Param>
            {
                new Param("Session", DataManager.SessionId),
                new Param("CategoryId", i_CategoryId)
            }, result =>
            {
                try
                {
                    // Sub-categories come from the category list, so the category rows among the
                    // resources are left out.
                    l_Resources = DataManager.DataAccess.GetList<Resources>(result).Where(w => w.ResourceType != "Category").ToList();
                    Device.BeginInvokeOnMainThread(DrawItems);
                }
                catch (Exception ex)
                {
                    DataManager.GenericFaultHandling(ex);
                }
            });
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Lists the sub-categories, then the resources, whose description holds the search text.
        /// </summary>
        private void DrawItems()
        {
            string s_SearchText = e_Search.Text == null ? "" : e_Search.Text.ToLower();
            c_AlternatingRowColour = Options.AlternatingRowBackground2;

            List<BookshelfListViewItem> l_Items = new List<BookshelfListViewItem>();
            foreach (ResourceCategories rc in l_Categories.Where(w => w.ParentCategoryId == i_CategoryId).OrderBy(o => o.Description))
            {
                l_Items.Add(new BookshelfListViewItem { ResourceCategoryId = rc.ResourceCategoryId, Description = rc.Description, ResourceType = "Category" });
            }
            foreach (Resources r in l_Resources.OrderBy(o => o.Description))
            {
                l_Items.Add(new BookshelfListViewItem { ResourceId = r.ResourceId, ResourceCategoryId = r.ResourceCategoryId, Description = r.Description, FileName = r.FileName, ResourceType = r.ResourceType, ThumbnailUrl = r.ThumbnailUrl, IconUrl = r.ThumbnailUrl });
            }

            l_Items = l_Items.Where(w => (w.Description ?? "").ToLower().Contains(s_SearchText)).ToList();
            foreach (BookshelfListViewItem item in l_Items)
            {
                item.TextColour = Options.DarkText;
                item.BackgroundColour = AlternatingRowColour;
                item.DividerColour = Options.DarkGrey;
            }

            lv_Items.ItemsSource = l_Items;
            lbl_NoItems.IsVisible = l_Items.Count == 0;
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            e_Search.IsEnabled = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// A category opens its own bookshelf page; a resource is opened by its manager, with the
        /// loader shown until it reports back.
        /// </summary>
        private void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;
            ((ListView)sender).SelectedItem = null;

            BookshelfListViewItem item = (BookshelfListViewItem)e.Item;
            if (item.ResourceType == "Category")
            {
                DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Bookshelf - Category Selected - CategoryId:" + item.ResourceCategoryId);
                Navigation.PushAsync(new Bookshelf(DataManager, item.ResourceCategoryId, item.Description, true, l_Categories, _options));
                return;
            }

            DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "Bookshelf - Resource Selected - ResourceId:" + item.ResourceId);
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;

            ResourceManager rm_Resource = ResourceManager.GetManager(item.ResourceId);
            // Unsubscribing first keeps repeated taps from stacking handlers.
            rm_Resource.ResourceOpened -= OnResourceOpened;
            rm_Resource.ResourceOpened += OnResourceOpened;
            rm_Resource.PrepareOpen();
        }

        private void OnResourceOpened(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ai_Loading.IsRunning = false;
                ai_Loading.IsVisible = false;
            });
        }

        #endregion
    }
}

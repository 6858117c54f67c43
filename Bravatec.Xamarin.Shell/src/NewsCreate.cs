using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Asks which kind of news item to create (text, image or video) and opens the page that
    /// creates it.
    /// </summary>
    public class NewsCreate : MenuContainerPage
    {
        #region Fields

        private DataManager DataManager;
        private NewsPage np_ParentNewsPage;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the chooser; the item created is published to the news of ParentNewsPage.
        /// </summary>
        public NewsCreate(DataManager dataManager, NewsPage ParentNewsPage) : base(false)
        {
            DataManager = dataManager;
            np_ParentNewsPage = ParentNewsPage;

            Title = "Add News Item";
            BackgroundColor = DataManager.Options.PageBackground;
            if (DataManager.Options.BackgroundImage != null)
            {
                BackgroundImage = DataManager.Options.BackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            StackLayout sl_Main = new StackLayout { Orientation = StackOrientation.Vertical, Padding = 15, Spacing = 10 };
            sl_Main.Children.Add(new Label { Text = "What kind of news item would you like to add?", FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.DarkText });

            // The type is the text NewsCreateItem switches on: "Text", "Image" or "Video".
            foreach (string s_NewsType in new[] { "Text", "Image", "Video" })
            {
                Button btn_NewsType = new BackgroundButton { Text = s_NewsType, FontFamily = DataManager.Options.TextFamily, BackgroundColor = DataManager.Options.AddNewsBackground, TextColor = DataManager.Options.ButtonText, FontSize = DataManager.Options.LargeTextSize, FontAttributes = FontAttributes.Bold, BorderRadius = DataManager.Options.MainButtonBorders };
                btn_NewsType.Clicked += (sender, e) =>
                {
                    DataManager.RecordActivity((int)DataManager.ActivityTypes.ButtonNavigation, "News - Add " + s_NewsType + " Item Button");
                    Navigation.PushAsync(new NewsCreateItem(DataManager, np_ParentNewsPage, this, s_NewsType));
                };
                sl_Main.Children.Add(btn_NewsType);
            }

            Content = new ScrollView { Content = sl_Main, Padding = 0 };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes the chooser; the item page calls it once its item is published and it has
        /// closed itself.
        /// </summary>
        public void Pop()
        {
            Navigation.PopAsync();
        }

        #endregion
    }
}

/*
 * Builds a profile page for one user and fills it from a chain of asynchronous data requests. The
 * constructor lays out a grid with a search button, a header holding the picture and name,
 * optional message and stats buttons, a public/private toggle and an info area, then starts the
 * chain. Each completion callback stores its result in a field and issues the next request. The
 * last callback queues DrawPage on the main thread and starts the course requests that end in
 * DrawValidProducts. The edit button switches editors on and off and saves the biography as a
 * configuration row, and tapping the picture reads a photo into memory and uploads it in base64
 * chunks, one request per reply. Fields such as MultiUser, config and fileUpload are shared across
 * these callbacks, so each step relies on earlier steps having filled them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using FFImageLoading.Forms;
using Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
    using ImageCircle = Bravatec.Xamarin.Forms.ImageCircle;
    /// <summary>
    /// The user profile page, with toggle tabs.
    /// </summary>

    public class UserProfile : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Fixed height of the header row that holds the picture, edit button and name. It also
        /// caps the picture size: 325 - 60 = 265 when the page is built, and 325 - 100 = 225
        /// whenever the picture container raises a property change.
        /// </summary>
        static readonly int ProfileTopHeight = 325;

        /// <summary>
        /// Shared source of the options, session id, signed-in user and data access object. Every
        /// request, colour and visibility choice on this page reads from it.
        /// </summary>
        private DataManager DataManager;

        /// <summary>
        /// Id of the user whose profile is shown. The constructor falls back to the signed-in
        /// user's id when none is passed, so it always has a value.
        /// </summary>
        private int ProfileId { get; set; }
        //Profile setting start
        private ScrollView sv_info;
        /// <summary>
        /// Content of the public tab. DrawPage fills it with location, site and age when their
        /// options are on, then the biography, and email and telephone when their options are on.
        /// </summary>
        private StackLayout sl_Public;
        /// <summary>
        /// Content of the private tab, hidden until its tab is tapped. It receives the
        /// change-password button, any email or telephone not shown publicly, and the passed
        /// courses list from DrawValidProducts.
        /// </summary>
        private StackLayout sl_Private;
        private Label name;
        private Label jobDescription;
        /// <summary>
        /// Texts of the two toggle tabs. SetUserDisplay replaces their 'My'-prefixed or
        /// blank-prefixed text with the viewed user's first name.
        /// </summary>
        private Label profileBoxLabel;
        private Label privateBoxLabel;

        /// <summary>
        /// Shown as the biography until GetBioCompleted finds a stored value. After an edit it
        /// holds the trimmed editor text, which UpdateBio encodes before saving.
        /// </summary>
        private string _profileBio = "Not set";

        private string ProfileBio
        {
            get
            {
                return _profileBio;
            }

            set
            {
                _profileBio = value;
            }
        }

        private Grid imageGrid;
        private Grid profilePictureContainer;
        private Grid toggleGrid;
        private Grid mainGrid;
        private ActivityIndicator imageLoader;
        private ActivityIndicator pictureLoader;
        /// <summary>
        /// Created hidden and disabled. TryUserOrAdminFeatures shows and enables it only when the
        /// viewer owns the profile or is an admin.
        /// </summary>
        private Button editButton;
        /// <summary>
        /// Only created by TryAddMessageButton, so it stays null whenever the message row is not
        /// shown.
        /// </summary>
        private Button statsButton;
        private bool hasSearchBar;
        /// <summary>
        /// Set when chunk upload begins and cleared by every failure or finish path of the upload
        /// callbacks. ChangeProfilePictureTapEvent ignores taps while it is set.
        /// </summary>
        private bool isUploading;
        /// <summary>
        /// False while viewing and true while the editors are enabled. EditButtonClick reads the
        /// old value throughout and flips it only at the end.
        /// </summary>
        private bool editMode;
        /// <summary>
        /// Set after the course list has been appended, so DrawValidProducts never adds it to the
        /// private tab a second time.
        /// </summary>
        private bool hasDrawnProducts;
        /// <summary>
        /// True only when the caller asked for it and the profile is not the signed-in user's own.
        /// It decides whether the extra button row exists and how GetRow maps rows.
        /// </summary>
        private bool hasMessageButton;
        /// <summary>
        /// Cross icons laid over the picture in edit mode. The Win variant is used on Windows and
        /// the other one elsewhere. Both share the tap handler that starts an upload.
        /// </summary>
        private CachedImage changeProfilePictureWin;
        private CachedImage changeProfilePicture;
        /// <summary>
        /// Starts with the bundled placeholder image. DrawPage or a finished upload later replaces
        /// its source.
        /// </summary>
        private ImageCircle profilePicture;
        /// <summary>
        /// Edit overlay drawn over the picture. It is visible only in edit mode, and tapping it
        /// also starts an upload.
        /// </summary>
        private CachedImage imageOverlay;
        private BoxView changeProfilePictureBox;
        private BoxView privateBoxView;
        private BoxView pictureLoaderBackground;
        /// <summary>
        /// State of the current upload: bytes left, extension, upload id and chunk counter. A new
        /// instance is created on each camera or gallery choice, and UploadNextChunk drains it.
        /// </summary>
        private FileUpload fileUpload;

        /// <summary>
        /// The profile user's record, taken from the first GetMultiUser row. Most later requests
        /// and DrawPage read its id and names, so they depend on that first call returning at least
        /// one row.
        /// </summary>
        private Forms.MultiUser MultiUser { get; set; }
        /// <summary>
        /// Id of the stored profile picture. DrawPage fetches a storage URL only when it is
        /// positive, and the start of an upload overwrites it with the new row id.
        /// </summary>
        private int ProfilePictureId { get; set; }

        /// <summary>
        /// Audit rows for the profile user. DrawPage takes the newest PositionId change with a
        /// non-blank description as the job description shown under the name.
        /// </summary>
        private List<Forms.GetAuditTrailProfileSummaryResult> AuditTrailProfileSummary { get; set; }

        //Product passed
        private List<Forms.ProductsUsed> _productsUsed = new List<Forms.ProductsUsed>();

        /// <summary>
        /// Catalogue entries with icon URL and title. DrawValidProducts looks each passed course up
        /// here by the pair of product id and custom course id.
        /// </summary>
        private List<Forms.ProductsUsed> ProductsUsed
        {
            get
            {
                return _productsUsed;
            }

            set
            {
                _productsUsed = value;
            }
        }

        private List<Forms.ValidProduct> _validProducts = new List<Forms.ValidProduct>();

        /// <summary>
        /// Courses of the profile user, gathered from the product request and then the custom
        /// course request and merged in that order. Product entries carry CustomCourseId 0 and
        /// custom course entries carry ProductId 0.
        /// </summary>
        private List<Forms.ValidProduct> ValidProducts
        {
            get
            {
                return _validProducts;
            }

            set
            {
                _validProducts = value;
            }
        }

        /// <summary>
        /// Spinner placed over the info stacks while the data chain runs. DrawPage hides it once
        /// the fields are added.
        /// </summary>
        private ActivityIndicator userInfoActivityIndicator;

        /// <summary>
        /// Users below the signed-in user in the hierarchy. DrawPage checks whether the profile
        /// user is among them to grant hierarchy access.
        /// </summary>
        private List<Bravatec.Xamarin.Forms.Descendant> Descendants;
        private List<Editor> EditableInfo = new List<Editor>(); //List used to enable and disable user profile editability

        /// <summary>
        /// First site row for the profile user, or null when none came back. DrawPage then falls
        /// back to the configured no-site text.
        /// </summary>
        private Forms.SiteInformation _siteInfo;
        /// <summary>
        /// Page that opened this one. When it is a StatsIndividual page, both stats buttons pop
        /// back to it instead of pushing another stats page.
        /// </summary>
        private object _parentPage;
        private Forms.Position userPosition;
        private int MaxChar = 100;

        /// <summary>
        /// Builds the whole layout synchronously and then starts the data chain with GetMultiUser.
        /// All user-specific content is added later by the callbacks and DrawPage. A null profileId
        /// means the signed-in user's own profile.
        /// </summary>
        public UserProfile(DataManager dataManager, int? profileId = null, bool hasSearchBar = true, bool hasMessageButton = true, object parentPage = null) : base(false)
        {
            this.DataManager = dataManager;

            if (this.DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = this.DataManager.Options.BackgroundImage;
            }

            _parentPage = parentPage;
            this.hasSearchBar = hasSearchBar;
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons); // Hide navbar buttons
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu); // Show or hide navbar menu

            // A missing id selects the signed-in user. That in turn makes the comparison below
            // turn the message button off.
            if (!profileId.HasValue)
            {
                profileId = this.DataManager.MultiUser.MultiUserId;
            }
            //If this is not current user's profile then remove the button 
            this.hasMessageButton = hasMessageButton && profileId != this.DataManager.MultiUser.MultiUserId;

            ProfileId = profileId.Value;

            // For another user the title starts with a space, e.g. ' User Profile', until
            // SetUserDisplay replaces it with the first name. The owner's page reads 'My User
            // Profile'.
            string profileString = profileId == this.DataManager.MultiUser.MultiUserId ? "My" : "";
            this.Title = profileString + " User Profile";

            #region Create layout
            //The main grid 
            mainGrid = new Grid()
            {
                BackgroundColor = dataManager.Options.PageBackground,
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            if (hasSearchBar) //If user cannot see other profiles then remove the search bar and dont add it to the grid
            {
                //Row one is the searchbar
                mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(50, GridUnitType.Auto) });
            }

            //Row two is profile display
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(ProfileTopHeight, GridUnitType.Absolute) });

            //Row three which is the toggle Userprofile or Private button
            if (this.hasMessageButton || dataManager.Options.ShowStatsButtonUserProfile)
            {
                // Auto-sized row for the message and stats buttons. Without it, GetRow moves the
                // info row up by one.
                mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            }

            //Background Color look here
            if (dataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = dataManager.Options.BackgroundImage;
            }

            //Row four toggle content 
            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            //Only 1 Column
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            //Profile searchbar
            Button bar = new Button()
            {
                Text = "Search User Profiles",
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                BorderRadius = 0,
                Margin = 5,
                FontSize = this.DataManager.Options.PrimaryTextSize,
                TextColor = this.DataManager.Options.ButtonText
            };

            // In sample app view the search button stays visible but cannot be pressed.
            if (dataManager.Options.SampleAppView)
            {
                bar.IsEnabled = false;
            }

            // Pressing the button opens a recipient picker from which another profile can be
            // chosen; see SearchBarFocus.
            bar.Clicked += SearchBarFocus;

            if (hasSearchBar)
            {
                mainGrid.Children.Add(bar, 0, 0);
            }

            // Grid
            imageGrid = new Grid() { BackgroundColor = this.DataManager.Options.UserProfileBackgroundColor };

            // Three columns in a 1:2:1 ratio put the picture in the wide middle column and the
            // edit button to its right. The third, auto-sized row holds the name and job
            // description across all three columns.
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            imageGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            imageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            imageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            imageGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            var editGrid = new Grid();
            // Fixed square cell for the edit button, 75 units on Android and Windows and 65
            // elsewhere, aligned to the top right of its cell.
            editGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.Windows ? 75 : 65, GridUnitType.Absolute) });
            editGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.Windows ? 75 : 65, GridUnitType.Absolute) });
            editGrid.VerticalOptions = LayoutOptions.Start;
            editGrid.HorizontalOptions = LayoutOptions.End;

            // Button
            editButton = new Button()
            {
                Text = "Edit",
                TextColor = this.DataManager.Options.EditButtonTextColor,
                FontSize = 12,

                HeightRequest = Device.OS == TargetPlatform.iOS ? 50 : 60,
                WidthRequest = Device.OS == TargetPlatform.iOS ? 50 : 60,
                BorderRadius = Device.OS == TargetPlatform.iOS ? 25 : 30,
                BorderWidth = 1,
                BorderColor = this.DataManager.Options.EditButtonBorderColor,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 15, 15, 0),
                IsVisible = false,
                IsEnabled = false
            };

            // On Windows the button shrinks to 25 units with no margin and a transparent border.
            // Further down it is placed straight into the image grid cell rather than inside the
            // edit grid.
            if (Device.OS == TargetPlatform.Windows)
            {
                editButton.Margin = new Thickness(0, 0, 0, 0);
                editButton.HeightRequest = 25;
                editButton.VerticalOptions = LayoutOptions.Start;
                editButton.BorderColor = Color.Transparent;
                editButton.WidthRequest = 25;
            }

            // Toggles edit mode and, on leaving it, saves a changed biography; see
            // EditButtonClick.
            editButton.Clicked += EditButtonClick;

            //information grid - only include the edit button on the client's app
            if(!dataManager.Options.SampleAppView)
            {
                editGrid.Children.Add(editButton);
            }

            // StackLayout
            StackLayout stackLayout = new StackLayout() { Orientation = StackOrientation.Vertical };

            name = new Label() { Text = " ", TextColor = Color.White, Margin = new Thickness(10, 0), FontAttributes = FontAttributes.Bold };

            jobDescription = new Label() { Text = " ", TextColor = Color.White, Margin = new Thickness(10, 0, 10, 10), FontSize = 15 };

            // One specific branding name switches the header texts and the edit button from white
            // to black.
            if (this.DataManager.Options.BrandingName == "Loungers")
            {
                editButton.BorderColor = Color.Black;
                editButton.TextColor = Color.Black;
                jobDescription.TextColor = Color.Black;
                name.TextColor = Color.Black;
            }

            stackLayout.Children.Add(name);
            stackLayout.Children.Add(jobDescription);

            //ProfilePictureContainer
            imageLoader = new ActivityIndicator()
            {
                Color = Color.Black
            };

            profilePictureContainer = new Grid()
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 12.5, 0, 0)
            };

            // Created hidden. EditButtonClick adds it to the picture container or removes it from
            // there as edit mode changes.
            changeProfilePicture = new CachedImage()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png"),
                DownsampleToViewSize = true,
                IsVisible = false
            };

            changeProfilePictureWin = new CachedImage()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Cross.png"),

                IsVisible = false,
                DownsampleToViewSize = true
            };

            // Transparent box that EditButtonClick lays over the picture in edit mode, so a tap
            // anywhere on it starts an upload.
            changeProfilePictureBox = new BoxView()
            {
                BackgroundColor = Color.Transparent
            };

            //Tapping any of the change picture views starts the upload
            TapGestureRecognizer changePictureTap = new TapGestureRecognizer();
            changePictureTap.Tapped += ChangeProfilePictureTapEvent;
            changeProfilePicture.GestureRecognizers.Add(changePictureTap);
            changeProfilePictureWin.GestureRecognizers.Add(changePictureTap);
            changeProfilePictureBox.GestureRecognizers.Add(changePictureTap);

            // The spinner only holds this cell briefly. It is removed again once the picture
            // container takes the middle column.
            imageGrid.Children.Add(imageLoader, 1, 0);
            // Windows puts the bare edit button in the top-right cell, and other platforms use the
            // fixed-size edit grid.
            imageGrid.Children.Add(Device.OS != TargetPlatform.Windows ? (View)editGrid : editButton, 2, 0);
            imageGrid.Children.Add(stackLayout, 0, 2);

            //Profile picture size depends on the width of the page
            double imageSize = Application.Current.MainPage.Width / 2 - 10;
            // Half the page width minus 10, capped at 265. A 400-wide page gives 190, and a
            // 700-wide page gives 340, which the cap reduces to 265.
            imageSize = imageSize > ProfileTopHeight - 60 ? ProfileTopHeight - 60 : imageSize;

            profilePicture = new ImageCircle()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                ClassId = "unchanged",
                BorderColor = Color.White,
                BorderWidth = 2,
                WidthRequest = imageSize,
                HeightRequest = imageSize,
                DownsampleToViewSize = true
            };

            imageOverlay = new CachedImage()
            {
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.Edit@2x.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                WidthRequest = imageSize,
                HeightRequest = imageSize,
                IsVisible = false,
                DownsampleToViewSize = true
            };

            imageOverlay.GestureRecognizers.Add(changePictureTap);

            // Recomputed on every property change of the container, this time with a cap of 225. A
            // 700-wide page then gets 225 instead of 265. Only the picture is resized here; the
            // overlay keeps the size it was built with.
            profilePictureContainer.PropertyChanged += (sender, e) =>
            {
                imageSize = Application.Current.MainPage.Width / 2 - 10;
                imageSize = imageSize > ProfileTopHeight - 100 ? ProfileTopHeight - 100 : imageSize;
                profilePicture.WidthRequest = imageSize;
                profilePicture.HeightRequest = imageSize;
            };

            //Upload indicator
            pictureLoader = new ActivityIndicator()
            {
                Color = Color.Black,
                IsRunning = false,
                IsEnabled = false,
                Opacity = 0,
                IsVisible = true,
                HeightRequest = 30,
                WidthRequest = 30
            };

            // White backing behind the upload spinner. It is only added outside Android and starts
            // fully transparent.
            pictureLoaderBackground = new BoxView()
            {
                Color = Color.White,
                IsVisible = true,
                Opacity = 0,
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // All these views share one cell and stack in the order they are added. The backing
            // therefore sits above the spinner until TogglePictureUploadIndicator raises the
            // spinner.
            profilePictureContainer.Children.Add(profilePicture, 0, 0);
            profilePictureContainer.Children.Add(imageOverlay, 0, 0);
            profilePictureContainer.Children.Add(pictureLoader, 0, 0);

            if (Device.OS != TargetPlatform.Android)
            {
                profilePictureContainer.Children.Add(pictureLoaderBackground, 0, 0);
            }

            // The picture container replaces the spinner in the middle column and spans both star
            // rows. Lowering the container and raising the edit button keeps the button on top
            // where the two overlap.
            imageGrid.Children.Remove(imageLoader);
            imageGrid.Children.Add(profilePictureContainer, 1, 0);
            Grid.SetRowSpan(profilePictureContainer, 2);
            imageGrid.LowerChild(profilePictureContainer);
            imageGrid.RaiseChild(editButton);
            Grid.SetColumnSpan(stackLayout, 3);
            Grid.SetRowSpan(imageLoader, 2);

            // GetRow turns logical row 1 into the real row index for the current search bar and
            // button settings. With no search bar, the header lands in row 0.
            mainGrid.Children.Add(imageGrid, 0, GetRow(1));

            //Toggle between profile and private info
            Grid toggleContainer = new Grid()
            {
                BackgroundColor = this.DataManager.Options.NavBarBackground,
                Margin = 5,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = 0
            };

            toggleContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            toggleContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // The grid's background shows through its 1.5 padding as a thin border around the
            // tabs.
            toggleGrid = new Grid()
            {
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = 0,
                Padding = 1.5,
                VerticalOptions = LayoutOptions.Center
            };

            toggleContainer.Children.Add(toggleGrid);

            toggleGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            toggleGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            BoxView profileBoxView = new BoxView() { BackgroundColor = this.DataManager.Options.ButtonBackground };

            profileBoxLabel = new Label()
            {
                TextColor = this.DataManager.Options.ButtonText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = profileString + " Profile"
            };

            // Created here but only added to the toggle grid by TryUserOrAdminFeatures. Viewers
            // without admin status never see a private tab.
            privateBoxView = new BoxView() { BackgroundColor = this.DataManager.Options.ButtonText };

            privateBoxLabel = new Label()
            {
                TextColor = this.DataManager.Options.ButtonBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = profileString + " Private Info"
            };

            TapGestureRecognizer profileTap = new TapGestureRecognizer();
            // The tapped tab gets the button background with button-text coloured text, and the
            // other tab gets the inverse. Only the matching content stack is made visible.
            profileTap.Tapped += (sender, e) =>
            {
                sl_Public.IsVisible = true;
                sl_Private.IsVisible = false;
                profileBoxView.BackgroundColor = this.DataManager.Options.ButtonBackground;
                profileBoxLabel.TextColor = this.DataManager.Options.ButtonText;
                privateBoxView.BackgroundColor = this.DataManager.Options.ButtonText;
                privateBoxLabel.TextColor = this.DataManager.Options.ButtonBackground;
            };

            //Stats button for the current user's own profile
            Button ownStatsButton = new Button()
            {
                Text = "Stats",
                TextColor = dataManager.Options.ButtonText,
                BackgroundColor = dataManager.Options.ButtonBackground,
                BorderRadius = 0,
                Margin = new Thickness(5, 5, 5, 0)
            };

            // If this page was opened from a stats page, it pops back to that page instead of
            // stacking a new stats page on top.
            ownStatsButton.Clicked += (sender, e) =>
            {
                if (_parentPage != null && (_parentPage is StatsIndividual))
                {
                    Navigation.PopAsync();
                    return;
                }

                Navigation.PushAsync(new StatsIndividual(dataManager, this, ProfileId, MultiUser.Firstname + " " + MultiUser.Surname));
            };

            // The own-stats button only appears on the signed-in user's profile. It uses logical
            // row 3, which GetRow maps to 2 when there is no message button.
            if (dataManager.Options.ShowStatsButtonUserProfile)
            {
                if (ProfileId == dataManager.MultiUser.MultiUserId)
                {
                    mainGrid.Children.Add(ownStatsButton, 0, GetRow(3));
                }
            }

            profileBoxView.GestureRecognizers.Add(profileTap);
            profileBoxLabel.GestureRecognizers.Add(profileTap);

            TapGestureRecognizer privateTap = new TapGestureRecognizer();
            privateTap.Tapped += (sender, e) =>
            {
                sl_Private.IsVisible = true;
                sl_Public.IsVisible = false;
                privateBoxView.BackgroundColor = this.DataManager.Options.ButtonBackground;
                privateBoxLabel.TextColor = this.DataManager.Options.ButtonText;
                profileBoxView.BackgroundColor = this.DataManager.Options.ButtonText;
                profileBoxLabel.TextColor = this.DataManager.Options.ButtonBackground;
            };

            privateBoxView.GestureRecognizers.Add(privateTap);
            privateBoxLabel.GestureRecognizers.Add(privateTap);

            toggleGrid.Children.Add(profileBoxView, 0, 0);
            toggleGrid.Children.Add(profileBoxLabel, 0, 0);

            // The toggle row is left out whenever the stats button option is on. In that case only
            // the public stack, visible by default, can be seen.
            if (!dataManager.Options.ShowStatsButtonUserProfile)
            {
                mainGrid.Children.Add(toggleContainer, 0, GetRow(2));
            }

            //User information
            Grid infoGrid = new Grid()
            {
                Padding = new Thickness(10, 5, 10, 10)
            };

            infoGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            sl_Public = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                BackgroundColor = this.DataManager.Options.PageBackground
            };

            sl_Private = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                BackgroundColor = this.DataManager.Options.PageBackground
            };

            userInfoActivityIndicator = new ActivityIndicator()
            {
                Color = Color.FromHex("333333"),
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                WidthRequest = 30
            };

            // Both stacks share one cell, and the tabs switch between them by visibility. The
            // spinner is raised above them until DrawPage hides it.
            infoGrid.Children.Add(sl_Public, 0, 0);
            infoGrid.Children.Add(sl_Private, 0, 0);
            sl_Private.IsVisible = false;
            infoGrid.Children.Add(userInfoActivityIndicator, 0, 0);
            infoGrid.RaiseChild(userInfoActivityIndicator);

            mainGrid.Children.Add(infoGrid, 0, GetRow(4));

            // The scroll view lets the info stacks grow past the screen height as DrawPage and
            // DrawValidProducts add rows.
            this.Content = new ScrollView()
            {
                Content = mainGrid,
                IsClippedToBounds = true
            };
            #endregion

            // Starts the request chain. Each completion stores its result and issues the next
            // request, and the chain ends in BeginDraw.
            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetMultiUser", new List<Forms.Param>()
            {
                new Forms.Param ("MultiUserId", ProfileId)
            }, GetMultiUserCompleted);
        }

        /// <summary>
        /// Gets the row position depending on whether or not the search bar and message button are shown.
        /// </summary>
        /// <returns>The row.</returns>
        /// <param name="originalPosition">Original position.</param>
        private int GetRow(int originalPosition)
        {
            // Maps the logical rows 1–4 (search bar, profile, buttons, info) to the real row
            // index. With a message button, logical rows 2 and 3 trade places. Without one, row 4
            // moves up to 3, and row 3 becomes 2 only when the stats button is shown. The other early
            // returns skip the search-bar shift below, so any change to the row definitions in the
            // constructor must be matched here.
            if (hasMessageButton && originalPosition == 2)
            {
                // With a search bar and a message button, the rows are: profile 1, message and
                // stats 2, toggle 3, info 4. Without the search bar each one is one lower: 0, 1,
                // 2, 3.
                return hasSearchBar ? 3 : 2;
            }

            if (hasMessageButton && originalPosition == 3)
            {
                return hasSearchBar ? 2 : 1;
            }

            if (!hasMessageButton && originalPosition == 3 && this.DataManager.Options.ShowStatsButtonUserProfile) //If statsbutton is shown
            {
                return 2;
            }

            if (!hasMessageButton && originalPosition == 4)
            {
                return 3;
            }

            // Example with the search bar and neither the message button nor the stats option:
            // profile stays 1, the toggle stays 2 and, from the check above, info becomes 3.
            return !hasSearchBar
                 ? originalPosition - 1
                 : originalPosition;
        }

        /// <summary>
        /// Replaces the default wording with the viewed user's first name in the title and both tab
        /// labels. Names longer than four characters shrink the tab text to size 12: a five-letter
        /// name shrinks it, a four-letter one does not.
        /// </summary>
        private void SetUserDisplay(string name)
        {
            if (name.Length > 4)
            {
                profileBoxLabel.FontSize = 12;
                privateBoxLabel.FontSize = 12;
            }

            this.Title = name + "'s User Profile";
            profileBoxLabel.Text = name + "'s Profile";
            privateBoxLabel.Text = name + "'s Private Info";
        }

        #region Async Callbacks
        /// <summary>
        /// Takes the first returned user row as MultiUser and asks for that user's picture id. With
        /// an empty list the chain stops here and DrawPage never runs. An exception goes to the
        /// shared fault handler and also ends the chain.
        /// </summary>
        private void GetMultiUserCompleted(IAsyncResult result)
        {
            try
            {
                List<Forms.MultiUser> multiUserList = DataManager.DataAccess.GetList<Forms.MultiUser>(result, true);
                if (multiUserList.Count >= 1)
                {
                    MultiUser = multiUserList[0];

                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserProfilePicId", new List<Forms.Param>()
                {
                    new Forms.Param ("MultiUserId", MultiUser.MultiUserId)
                }, GetUserProfilePicIdCompleted);
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// A missing picture id leaves ProfilePictureId at 0, which DrawPage treats as no picture.
        /// The chain continues either way, with the audit summary request.
        /// </summary>
        private void GetUserProfilePicIdCompleted(IAsyncResult result)
        {
            try
            {
                List<Forms.IdObj> ids = DataManager.DataAccess.GetList<Forms.IdObj>(result, true);

                if (ids.Count > 0)
                {
                    ProfilePictureId = ids[0].Id;
                }

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuditTrailProfileSummary", new List<Forms.Param>()
                {
                    new Forms.Param("MultiId", MultiUser.MultiId),
                    new Forms.Param ("MultiUserId", MultiUser.MultiUserId)
                }, GetAuditTrailProfileSummaryCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Stores the audit rows used for the job description, then asks for the profile user's
        /// site.
        /// </summary>
        private void GetAuditTrailProfileSummaryCompleted(IAsyncResult result)
        {
            try
            {
                AuditTrailProfileSummary = DataManager.DataAccess.GetList<Forms.GetAuditTrailProfileSummaryResult>(result, true);

                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSiteMulti", new List<Forms.Param>()
                {
                    new Forms.Param("MultiUserId", MultiUser.MultiUserId)
                }, GetSiteInfoCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// A null or empty site list leaves _siteInfo null, and the chain moves on to the biography
        /// request.
        /// </summary>
        private void GetSiteInfoCompleted(IAsyncResult result)
        {
            try
            {
                var siteInfo = DataManager.DataAccess.GetList<Forms.SiteInformation>(result, true);

                if (siteInfo != null && siteInfo.Count > 0)
                {
                    _siteInfo = siteInfo.FirstOrDefault();
                }

                // The profile bio (config key 221)
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new List<Forms.Param>()
                {
                    new Forms.Param("Parent_Id", MultiUser.MultiUserId),
                    new Forms.Param("Table_Id", 2),
                    new Forms.Param("Key_Id", 221)
                }, GetBioCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private List<Forms.Generic_Configuration> config;

        /// <summary>
        /// When several rows come back, the last one supplies the bio. UpdateBio later updates that
        /// same last row, which is why the list is kept in config.
        /// </summary>
        private void GetBioCompleted(IAsyncResult result)
        {
            try
            {
                config = DataManager.DataAccess.GetList<Forms.Generic_Configuration>(result, true);

                if (config != null && config.Count > 0)
                {
                    ProfileBio = config.LastOrDefault().Value;
                }

                // Descendants are requested for the signed-in user, not the profile user. The
                // check in DrawPage therefore asks whether the profile user is below the viewer.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetDescendants", new List<Forms.Param>()
                {
                    new Forms.Param ("MultiId", DataManager.MultiUser.MultiId),
                    new Forms.Param ("MultiUserId", DataManager.MultiUser.MultiUserId)
                }, GetDescendantsCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }


        /// <summary>
        /// Last step of the chain: stores the list and starts drawing.
        /// </summary>
        private void GetDescendantsCompleted(IAsyncResult result)
        {
            Descendants = DataManager.DataAccess.GetList<Forms.Descendant>(result, true);


            BeginDraw();
        }
        #endregion

        #region Draw Products passed
        /// <summary>
        /// DrawPage is queued on the main thread before the course requests start.
        /// DrawValidProducts is queued only after several more replies, so its rows come after
        /// DrawPage's items in the private stack.
        /// </summary>
        private void BeginDraw()
        {
            //Draw information
            Device.BeginInvokeOnMainThread(DrawPage);

            //Draw completed products
            GetProductsUsed();
        }

        /// <summary>
        /// Fetches catalogue entries keyed only by the session. It runs whatever the stats option
        /// says, but its results are only used when the valid course requests follow.
        /// </summary>
        private void GetProductsUsed()
        {
            DataManager.DataAccess.GetData("GetProductsUsed", new List<Forms.Param>()
            {
                new Forms.Param ("Session", DataManager.SessionId)
            }, GetProductsUsedCompleted);
        }

        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                ProductsUsed = DataManager.DataAccess.GetList<Forms.ProductsUsed>(result, true);

                GetValidProducts();
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// When the stats option is off the chain ends here, and no passed courses are drawn.
        /// </summary>
        private void GetValidProducts()
        {
            if (!DataManager.Options.ShowStatsOnProfilePage)
            {
                return;
            }

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserValidProducts", new List<Forms.Param>()
            {
                new Forms.Param ("MultiUserId", MultiUser.MultiUserId)
            }, GetValidProductsCompleted);
        }

        private void GetValidProductsCompleted(IAsyncResult result)
        {
            try
            {
                List<Forms.MultiUsersValidUsers_Employees_View> validProducts = DataManager.DataAccess.GetList<Forms.MultiUsersValidUsers_Employees_View>(result, true);

                foreach (Forms.MultiUsersValidUsers_Employees_View validProduct in validProducts)
                {
                    // Each product keeps CustomCourseId 0 so it can be matched by the pair of ids.
                    // Percentages are rounded to whole numbers with the default to-even rule and
                    // parsed back to int: 66.6 becomes 67 and 12.5 becomes 12.
                    ValidProducts.Add(new Forms.ValidProduct()
                    {
                        ProductId = validProduct.ProductId,
                        CustomCourseId = 0,
                        CurrentStatus = validProduct.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(validProduct.PercentageComplete).ToString())
                    });
                }

                // Custom courses are requested only after the products have been added, so they
                // are appended after them in ValidProducts.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUsersValidCustomCourses", new List<Forms.Param>()
                {
                    new Forms.Param ("MultiUserId", MultiUser.MultiUserId)
                }, GetValidCustomCoursesComplete);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        private void GetValidCustomCoursesComplete(IAsyncResult result)
        {
            try
            {
                List<Forms.MultiUsersValidCustomCourses_View> validCustomCourses = DataManager.DataAccess.GetList<Forms.MultiUsersValidCustomCourses_View>(result, true);

                foreach (Forms.MultiUsersValidCustomCourses_View validCustomCourse in validCustomCourses)
                {
                    // Custom courses get ProductId 0, and a missing percentage counts as 0 before
                    // rounding.
                    ValidProducts.Add(new Forms.ValidProduct()
                    {
                        ProductId = 0,
                        CustomCourseId = validCustomCourse.CustomCoursesId,
                        CurrentStatus = validCustomCourse.CurrentStatus,
                        PercentageComplete = int.Parse(Math.Round(validCustomCourse.PercentageComplete.HasValue ? validCustomCourse.PercentageComplete.Value : 0).ToString())
                    });
                }
                // Drawing is sent to the main thread because it adds views to the private stack.
                Device.BeginInvokeOnMainThread(DrawValidProducts);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Fills the header and tabs from the fields set by the chain, then adds the buttons and
        /// applies the permission flags. It runs on the main thread and relies on MultiUser and
        /// AuditTrailProfileSummary having been set.
        /// </summary>
        private void DrawPage()
        {
            // Sorted newest first by Id, so the first entry is the latest recorded position
            // change.
            List<Forms.GetAuditTrailProfileSummaryResult> positions = AuditTrailProfileSummary.Where(w => w.ColumnName == "PositionId" && !string.IsNullOrWhiteSpace(w.NewDescription)).OrderByDescending(o => o.Id).ToList();

            if (ProfilePictureId > 0)
            {
                // Requests a URL for '<id>.jpg' in the profile picture container. The reply
                // arrives in the lambda below, and the image source is set on the main thread.
                DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Forms.Param>()
                {
                    new Forms.Param ("Session", DataManager.SessionId),
                    new Forms.Param ("ContainerName", "userprofilepics"),
                    new Forms.Param ("FileName", ProfilePictureId + ".jpg")
                }, ar =>
                {
                    Forms.StringResult sr = DataManager.DataAccess.GetObject<Forms.StringResult>(ar);
                    
                    // A missing or blank URL keeps the placeholder image.
                    if(sr == null || string.IsNullOrWhiteSpace(sr.Value))
                    {
                        //do nothing
                        return;
                    }

                   Device.BeginInvokeOnMainThread(() => profilePicture.Source = ImageSource.FromUri(new Uri(sr.Value)));
                });
            }
                    
            if (positions.Count > 0)
            {
                var pos = positions.FirstOrDefault();

                if (pos != null)
                {
                    jobDescription.Text = pos.NewDescription;
                }
            }

            // The profile owner, or any viewer whose Admin value is 1, has admin status. That
            // unlocks the edit button and the private tab.
            bool hasAdminStatusForUser = DataManager.MultiUser.MultiUserId == MultiUser.MultiUserId || DataManager.MultiUser.Admin == 1;

            //check if user is in a upline for the profile
            bool hasHierarchyAccessForUser = this.Descendants != null
                                && this.Descendants.Any(d => (d.MultiUserId == this.MultiUser.MultiUserId));

            // Only on other users' profiles; the owner keeps the 'My' wording.
            if (DataManager.MultiUser.MultiUserId != MultiUser.MultiUserId)
            {
                this.SetUserDisplay(MultiUser.Firstname);
            }

            name.Text = MultiUser.Firstname.Trim() + " " + MultiUser.Surname.Trim();

            // Each optional field shows 'Not set', or the configured no-site text for the site,
            // when its value is blank.
            if (DataManager.Options.ShowLocationOnUserProfile) { AddTextInfo(ref sl_Public, "Location", !string.IsNullOrWhiteSpace(MultiUser.HomeAddress1) ? MultiUser.HomeAddress1 : "Not set"); }

            if (DataManager.Options.ShowSiteOnUserProfile) { AddTextInfo(ref sl_Public, "Site", _siteInfo != null && !string.IsNullOrWhiteSpace(_siteInfo.CompanyName) ? _siteInfo.CompanyName : DataManager.Options.UserProfileNoSiteSet); }

            if (DataManager.Options.ShowAgeOnUserProfile)
            {
                var age = "Not set";
                if (MultiUser.DateofBirth.HasValue)
                {
                    // Counts calendar years between birth and today, minus one if this year's
                    // birthday is still ahead. Someone born in June and viewed in March 30
                    // calendar years later gets 30, then 29.
                    int DateDifference = DateTime.Now.Year - MultiUser.DateofBirth.Value.Year;
                    if (DateTime.Now.Date < MultiUser.DateofBirth.Value.Date.AddYears(DateDifference))
                        DateDifference -= 1;
                    age = DateDifference.ToString();
                }

                AddTextInfo(ref sl_Public, "Age", age);
            }

            // The bio is stored encoded and shown decoded. Being editable, its editor goes into
            // EditableInfo with ClassId 'Biography', which EditButtonClick looks for.
            AddTextInfo(ref sl_Public, "Biography", Bravatec.Xamarin.Forms.StringExtentions.DecodeEncodedNonAsciiCharacters(ProfileBio), editable: true);

            //Change password button
            Button changePasswordButton = new Button() { BackgroundColor = this.DataManager.Options.ButtonBackground, TextColor = this.DataManager.Options.ButtonText, Text = "Change Password", BorderRadius = 0, IsEnabled = !this.DataManager.Options.SampleAppView /* disable password change in sample app */};
            // Opens the password page for the profile user, not necessarily the viewer.
            changePasswordButton.Clicked += (sender, e) => Navigation.PushAsync(new Bravatec.Xamarin.Forms.ChangePassword(this.DataManager, this.MultiUser));
            // Only the owner or an admin gets the button, and only on the private tab.
            if (this.DataManager.MultiUser.MultiUserId == this.MultiUser.MultiUserId || this.DataManager.MultiUser.Admin == 1) { sl_Private.Children.Add(changePasswordButton); }

            // Email and telephone go to the public tab when their option is on and to the private
            // tab otherwise. Both are added as editors.
            if (this.DataManager.Options.ShowUserEmail) { AddTextInfo(ref sl_Public, "Email", !string.IsNullOrWhiteSpace(MultiUser.Email) ? MultiUser.Email : "Not set", editable: true); }
            else                                { AddTextInfo(ref sl_Private, "Email", !string.IsNullOrWhiteSpace(MultiUser.Email) ? MultiUser.Email : "Not set", editable: true); }

            if (this.DataManager.Options.ShowUserPhoneNumber) { AddTextInfo(ref sl_Public, "Telephone", !string.IsNullOrWhiteSpace(MultiUser.Telephone) ? MultiUser.Telephone : "Not set", editable: true); }
            else                                        { AddTextInfo(ref sl_Private, "Telephone", !string.IsNullOrWhiteSpace(MultiUser.Telephone) ? MultiUser.Telephone : "Not set", editable: true); }

            // Hides the loading spinner that sat over the info stacks.
            userInfoActivityIndicator.IsVisible = false;

            // TryAddMessageButton has to run first: it creates statsButton, which
            // TryUserOrAdminFeatures then shows or hides.
            TryAddMessageButton();
            TryUserOrAdminFeatures(hasAdminStatusForUser, hasHierarchyAccessForUser);
        }

        /// <summary>
        /// Adds a grid with the message and stats buttons in logical row 3. It does nothing when
        /// the message button is off, which always includes the owner's own profile.
        /// </summary>
        private void TryAddMessageButton()
        {
            if (!hasMessageButton)
            {
                return;
            }

            // Parent Grid
            Grid parentGrid = new Grid();
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            parentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            parentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            parentGrid.RowSpacing = 0;
            parentGrid.Padding = new Thickness(5, 5, 5, 5);

            //Message
            Button messageButton = new Button()
            {
                Text = "Message",
                TextColor = this.DataManager.Options.ButtonText,
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                BorderRadius = 0,
                HeightRequest = 45
            };

            // Starts a new message to the profile user alone, using the displayed full name as the
            // recipient description.
            messageButton.Clicked += (sender, e) => Navigation.PushAsync(new MessagesCompose(this.DataManager, null, Forms.MessageType.Normal, "", new List<Forms.Recipient>()
            {
                new Forms.Recipient()
                {
                    Id = MultiUser.MultiUserId,
                    Type = "User",
                    Description = name.Text
                }
            }));

            //Stats
            this.statsButton = new Button()
            {
                Text = "Stats",
                IsEnabled = false,
                IsVisible = false,
                TextColor = this.DataManager.Options.ButtonText,
                BackgroundColor = this.DataManager.Options.ButtonBackground,
                BorderRadius = 0,
                HeightRequest = 45,
                Margin = new Thickness(0, 5, 0, 0)
            };

            // Uses the same rule as the own-stats button: go back to a stats parent page,
            // otherwise push a new stats page for this profile.
            statsButton.Clicked += (sender, e) =>
            {
                if (_parentPage != null && (_parentPage is StatsIndividual))
                {
                    Navigation.PopAsync();
                    return;
                }

                Navigation.PushAsync(new StatsIndividual(this.DataManager, this, ProfileId, MultiUser.Firstname + " " + MultiUser.Surname));
            };

            // The message button takes the top row and the stats button the one below it, with a
            // 5-unit gap above stats.
            parentGrid.Children.Add(statsButton, 0, 1);
            parentGrid.Children.Add(messageButton, 0, 0);

            //Add to main grid
            mainGrid.Children.Add(parentGrid, 0, GetRow(3));

        }

        /// <summary>
        /// Applies the two permission flags. Admin status shows the edit button and, when private
        /// profiles are on, adds the private tab. Hierarchy access alone decides the stats button.
        /// With neither flag, nothing changes.
        /// </summary>
        private void TryUserOrAdminFeatures(bool hasAdminStatusForUser, bool hasHierarchyAccessForUser)
        {
            if (!hasAdminStatusForUser && !hasHierarchyAccessForUser)
            {
                return;
            }

            if (hasAdminStatusForUser)
            {
                this.editButton.IsVisible = true;
                this.editButton.IsEnabled = true;

                if (DataManager.Options.ShowPrivateProfile)
                {
                    // The toggle grid starts with one column. A second star column splits it
                    // evenly between the two tabs.
                    toggleGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    toggleGrid.Children.Add(privateBoxView, 1, 0);
                    toggleGrid.Children.Add(privateBoxLabel, 1, 0);
                }
            }

            // statsButton only exists when TryAddMessageButton built it, so this step is skipped
            // on pages without the message row.
            if (statsButton != null)
            {
                //show the stats button if the user is a downline of the profile or admin is viewing it
                if(hasHierarchyAccessForUser)
                {
                    this.statsButton.IsVisible = true;
                    this.statsButton.IsEnabled = true;
                }
                else
                {
                    this.statsButton.IsVisible = false;
                    this.statsButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Search bar user profile search recipient picker
        /// </summary>
        private void SearchBarFocus(object sender, EventArgs e)
        {
            // Pushes a picker titled 'Select profile' and hands it this page.
            RecipientPicker recipientPicker = new RecipientPicker(DataManager, this);

            recipientPicker.Title = "Select profile";

            Navigation.PushAsync(recipientPicker);
        }

        /// <summary>
        /// Appends a 'Courses passed' header and one icon-and-title row for each passed course to
        /// the private tab, running once at most.
        /// </summary>
        private void DrawValidProducts()
        {

            if (hasDrawnProducts)
            {
                return;
            }

            //All valid courses
            //Include custom courses with product ids and order by descending to group customcourses and products
            List<Forms.ValidProduct> validProductsAndCustomcourses = new List<Forms.ValidProduct>();

            // Status must be exactly 'Complete' or 'Passed'. Sorting by ProductId descending puts
            // the products first and custom courses, with ProductId 0, last.
            validProductsAndCustomcourses.AddRange(
                 ValidProducts.Where(w => new[] { "Complete", "Passed" }.Contains(w.CurrentStatus)).OrderByDescending(o => o.ProductId)
                );

            // With nothing passed it returns before setting hasDrawnProducts, so a later call
            // could still draw.
            if (validProductsAndCustomcourses.ToList().Count == 0)
            {
                return;            //Do not draw anything if not passed modules
            }

            // Header only: with no value, AddTextInfo adds just the bold label.
            AddTextInfo(ref sl_Private, "Courses passed");

            foreach (Forms.ValidProduct product in validProductsAndCustomcourses)
            {
                // A course is matched on both ids. One without a catalogue entry is skipped and
                // draws no row.
                Forms.ProductsUsed productUsed = ProductsUsed.FirstOrDefault(f => f.ProductId == product.ProductId && f.CustomCourseId == product.CustomCourseId);

                if (productUsed != null)
                {
                    AddImageInfo(ref sl_Private, Forms.HelperMethods.GetUrl(productUsed.IconUrl), productUsed.Title);
                }
            }

            hasDrawnProducts = true;
        }
#endregion

        /// <summary>
        /// Ignores taps while a chunk upload is running; otherwise it awaits the whole
        /// pick-and-start sequence.
        /// </summary>
        private async void ChangeProfilePictureTapEvent(object sender, EventArgs e)
        {
            if (isUploading)
            {
                return;
            }

            await UploadProfilePicture();
        }

        /// <summary>
        /// Shows or hides the upload spinner and its white backing on the main thread, fading the
        /// backing to 0.85. Raising the spinner is needed because the backing was added after it
        /// and would cover it.
        /// </summary>
        private void TogglePictureUploadIndicator(bool active)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                pictureLoader.IsRunning = active;
                pictureLoader.IsEnabled = active;
                pictureLoader.FadeTo(active ? 1 : 0);
                pictureLoaderBackground.FadeTo(active ? 0.85 : 0);

                if (active)
                {
                    profilePictureContainer.RaiseChild(pictureLoader);
                }
                else
                {
                    profilePictureContainer.LowerChild(pictureLoader);
                }
            });
        }

        /// <summary>
        /// Appends an optional bold header and, when a value is given, a view for that value.
        /// Editable values get a disabled ExpandableEditor, which is recorded in EditableInfo;
        /// other values get a plain label. For example, ('Age', 29) adds 'Age' and '29', while
        /// ('Courses passed') adds only the header.
        /// </summary>
        private void AddTextInfo(ref StackLayout layout, string headerKey = null, object headerValue = null, bool editable = false)
        {
            //Normal label
            View uiElement ;
            
            if (headerKey != null)
            {
                Label headerKeyLabel = new Label { Text = headerKey, FontSize = this.DataManager.Options.PrimaryTextSize, FontAttributes = FontAttributes.Bold, TextColor = this.DataManager.Options.DarkerGrey };
                layout.Children.Add(headerKeyLabel);
            }

            if (headerValue == null)
            {
                return;
            }

            // The plain label is built first and replaced below when the value is editable.
            uiElement = new Label { Text = headerValue.ToString(), FontSize = this.DataManager.Options.SecondaryTextSize, TextColor = this.DataManager.Options.DarkerGrey };

            
            if (editable)
            {
                // ClassId carries the header text, which is how EditButtonClick finds the
                // Biography editor among the others.
                uiElement = new ExpandableEditor()
                {
                    Text = headerValue.ToString(),
                    FontSize = this.DataManager.Options.SecondaryTextSize,
                    TextColor = this.DataManager.Options.DarkerGrey,
                    IsEnabled = false,
                    ClassId = headerKey,
                    BackgroundColor = Color.Transparent,
                    Margin = 0
                };
                
                EditableInfo.Add((Editor)uiElement);
            }

            layout.Children.Add(uiElement);
            
            // Asks for the page to be measured again, because the stack grows after the first
            // layout.
            InvalidateMeasure();
        }

        /// <summary>
        /// Adds a row with a fixed 40-unit icon column and a label filling the rest of the width.
        /// </summary>
        private void AddImageInfo(ref StackLayout layout, ImageSource imageSource, string description)
        {
            //Create a grid that has two columns, one for the image and one for the description
            //Then add to the layout

            Grid grid = new Grid();
            grid.BackgroundColor = Color.Transparent;
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            if (Device.OS != TargetPlatform.Windows)
            {
                Image img = new Image { Source = imageSource };
                grid.Children.Add(img, 0, 0);
            }
            else
            {
                Image img = new Image { Source = imageSource };
                grid.Children.Add(img, 0, 0);
            }

            Label label = new Label { Text = description, TextColor = this.DataManager.Options.DarkerGrey };
            grid.Children.Add(label, 1, 0);

            layout.Children.Add(grid);
        }

        #region Edit profile
        /// <summary>
        /// Toggles edit mode. Entering it adds the change-picture views, enables the editors on a
        /// light grey background and shows the overlay. Leaving it reverses all of that and saves
        /// the biography if its text changed.
        /// </summary>
        private void EditButtonClick(object sender, EventArgs e)
        {
            if (editMode)
            {
                // The removed view must be the same one that was added, which is why the
                // Windows-specific choice is repeated here.
                profilePictureContainer.Children.Remove(Device.OS != TargetPlatform.Windows ? changeProfilePicture : changeProfilePictureWin);
                profilePictureContainer.Children.Remove(changeProfilePictureBox);
            }
            else
            {
                profilePictureContainer.Children.Add(Device.OS != TargetPlatform.Windows ? changeProfilePicture : changeProfilePictureWin);
                profilePictureContainer.Children.Add(changeProfilePictureBox);
            }

            // The label names the next action: 'Save' while editing and 'Edit' otherwise.
            editButton.Text = editMode ? "Edit" : "Save";

            // The overlay's visibility is set inside this loop, so it only changes when at least
            // one editor exists. DrawPage always adds the bio editor.
            foreach (Editor editor in EditableInfo)
            {
                editor.IsEnabled = !editMode;

                if (!editMode)
                {
                    imageOverlay.IsVisible = true;
                    editor.BackgroundColor = Color.FromHex("f2f2f2");
                }
                else
                {
                    editor.BackgroundColor = Color.Transparent;
                    imageOverlay.IsVisible = false;
                }

                // Null values become empty strings so the Trim calls below have a string to work
                // on.
                if(ProfileBio == null) { ProfileBio = ""; }
                if(editor.Text == null) { editor.Text = ""; }

                //If editor = biog
                if (editor.ClassId == "Biography")
                {
                    //Save only when the bio is different
                    if(Forms.StringExtentions.DecodeEncodedNonAsciiCharacters(ProfileBio).Trim() != Forms.StringExtentions.DecodeEncodedNonAsciiCharacters(editor.Text).Trim())
                    {
                        // Reached only when the decoded, trimmed texts differ. On entering edit
                        // mode they normally match, so a save happens when edit mode is left after
                        // a change.
                        ProfileBio = editor.Text.Trim();
                        UpdateBio();
                    }
                }
            }

            editMode = !editMode; 
        }

        /// <summary>
        /// Creates the bio row when none was loaded, otherwise updates the last loaded row. A blank
        /// bio is stored as 'Not set', and any other text is stored encoded.
        /// </summary>
        private void UpdateBio()
        {
            //No previous bio
            if(config == null || config.Count == 0)
            {
                  DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Configuration", new List<Forms.Param>()
                {
                    new Forms.Param ("Parent_Id",  MultiUser.MultiUserId),
                    new Forms.Param ("Generic_Configuration_Table_Id", 2),
                    new Forms.Param ("Generic_Configuration_Key_Id", 221),
                    new Forms.Param ("Value", !string.IsNullOrWhiteSpace(ProfileBio) ? Forms.StringExtentions.EncodeNonAsciiCharacters(ProfileBio) : "Not set"),
                    new Forms.Param ("Create_Id", MultiUser.MultiUserId)
                }, InsertBioComplete);
            }
            else
            {
                // The last row is used, the same one GetBioCompleted read the bio from.
                var lastConfig = config.Last();
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Update_Generic_Configuration", new List<Forms.Param>()
                {
                    new Forms.Param ("Id", lastConfig.Id),
                    new Forms.Param ("Parent_Id",  MultiUser.MultiUserId),
                    new Forms.Param ("Generic_Configuration_Table_Id", 2),
                    new Forms.Param ("Generic_Configuration_Key_Id", 221),
                    new Forms.Param ("Value", !string.IsNullOrWhiteSpace(ProfileBio) ? Forms.StringExtentions.EncodeNonAsciiCharacters(ProfileBio) : "Not set"),
                    new Forms.Param ("Amend_Id", MultiUser.MultiUserId)
                }, UpdateBioComplete);
            }
        }

        /// <summary>
        /// Adds the new row to config, so the next save takes the update path instead of creating
        /// another row.
        /// </summary>
        private void InsertBioComplete(IAsyncResult result)
        {
            try
            {
                List<Forms.NewIdObj> ids = DataManager.DataAccess.GetList<Forms.NewIdObj>(result, true);

                config.Add(new Forms.Generic_Configuration()
                {
                    Id = ids[0].NewId,
                    Generic_Configuration_Key_Id = 221,
                    Generic_Configuration_Table_Id = 2,
                    Value = Forms.StringExtentions.EncodeNonAsciiCharacters(ProfileBio),
                    Parent_Id = this.DataManager.MultiUser.MultiUserId
                });


                Device.BeginInvokeOnMainThread(() => {
                        DisplayAlert("Notice", "Saved bio successfully!", "Close");                    
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Only confirms the save to the user. UpdateBio reads just the row id from config, so the
        /// stale value held there is not used.
        /// </summary>
        private void UpdateBioComplete(IAsyncResult result)
        {
            try
            {
                //No need to store value as local var. No more logic needed
                Device.BeginInvokeOnMainThread(() => {
                    DisplayAlert("Notice", "Saved bio successfully!", "Close");
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        #endregion

        #region Change Profile Picture
        /// <summary>
        /// Asks for a source, reads the chosen photo fully into memory, shows the spinner and
        /// requests an upload id; the upload itself starts in
        /// Create_Generic_ConfigurationCompleted. Windows offers only the gallery. Cancel or a
        /// dismissed sheet matches no case and does nothing.
        /// </summary>
        private async Task UploadProfilePicture()
        {
            string action =
                Device.OS != TargetPlatform.Windows
                ? await DisplayActionSheet("Upload image", "Cancel", null, "Camera", "Gallery")
                : await DisplayActionSheet("Upload image", "Cancel", null, "Gallery");

            // The chosen text is compared with the literal button titles, so those strings must
            // match the action sheet's options.
            switch (action)
            {
                case "Camera":
                    /******** Begin Camera pick ********/
                    fileUpload = new FileUpload();

                    // The media plugin has to be initialized before its capability checks and
                    // capture calls.
                    await Plugin.Media.CrossMedia.Current.Initialize();

                    if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("Error", "Cannot access device camera", "Close");
                        return;
                    }

                    // Takes the photo with the front camera at 50% compression and saves it to the
                    // album under a random file name.
                    var stcm_options = new Plugin.Media.Abstractions.StoreCameraMediaOptions()
                    {
                        Directory = "userpofile",
                        Name = Guid.NewGuid() + ".jpg",
                        SaveToAlbum = true,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front,
                        CompressionQuality = 50
                    };

                    // A null result means no photo was taken, and nothing is uploaded.
                    var img = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(stcm_options);

                    if (img != null) // Uploading the file
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The whole photo is copied into memory and then into a byte list,
                            // which UploadNextChunk consumes from the front.
                            img.GetStream().CopyTo(ms);

                            // The extension is taken from the file path, with 'jpg' as the
                            // fallback.
                            fileUpload.FileExtention = Forms.StringExtentions.FileExtention(img.Path, "jpg");
                            fileUpload.BytesToUpload = ms.ToArray().ToList();

                            TogglePictureUploadIndicator(true);

                            // Creates a configuration row marked 'Upload Started' for the
                            // signed-in user. Its new id becomes both the upload id and the
                            // picture id.
                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Configuration", new List<Forms.Param>()
                        {
                            new Forms.Param ("Parent_Id", DataManager.MultiUser.MultiUserId),
                            new Forms.Param ("Generic_Configuration_Table_Id", 2),
                            new Forms.Param ("Generic_Configuration_Key_Id", 167),
                            new Forms.Param ("Value", "Upload Started"),
                            new Forms.Param ("Create_Id", DataManager.MultiUser.MultiUserId)
                        }, Create_Generic_ConfigurationCompleted);
                        }
                    }

                    /******** End Camera pick ********/
                    break;
                case "Gallery":
                    /******** Begin gallery pick ********/

                    fileUpload = new FileUpload();

                    await Plugin.Media.CrossMedia.Current.Initialize();

                    // Unlike the camera path, only photo picking support is checked here.
                    if (!Plugin.Media.CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await DisplayAlert("Notice", "Photo picking is not supported on your device.", "Close");
                        return;
                    }

                    // Picks a photo at medium size with 50% compression.
                    Plugin.Media.Abstractions.MediaFile file = await Plugin.Media.CrossMedia.Current.PickPhotoAsync(new Plugin.Media.Abstractions.PickMediaOptions() { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium, CompressionQuality = 50 });

                    // A null file means no photo was chosen; the user is told and nothing is
                    // uploaded.
                    if (file == null)
                    {
                        await DisplayAlert("Please select an image", "", "OK");
                        return;
                    }

                    Plugin.Media.Abstractions.MediaFile theFile = file;

                    if (theFile != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            theFile.GetStream().CopyTo(ms);

                            fileUpload.FileExtention = Forms.StringExtentions.FileExtention(theFile.Path, "jpg");
                            fileUpload.BytesToUpload = ms.ToArray().ToList();

                            theFile.Dispose();

                            TogglePictureUploadIndicator(true);

                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Configuration", new List<Forms.Param>()
                        {
                            new Forms.Param ("Parent_Id", DataManager.MultiUser.MultiUserId),
                            new Forms.Param ("Generic_Configuration_Table_Id", 2),
                            new Forms.Param ("Generic_Configuration_Key_Id", 167),
                            new Forms.Param ("Value", "Upload Started"),
                            new Forms.Param ("Create_Id", DataManager.MultiUser.MultiUserId)
                        }, Create_Generic_ConfigurationCompleted);

                        }
                    }
                    /******** End gallery pick ********/
                    break;
            }
        }

        /// <summary>
        /// Uses the new row id as the upload id only when exactly one id comes back, and always
        /// takes the first id as the picture id. A positive upload id starts chunking from chunk 0;
        /// otherwise the user sees an error.
        /// </summary>
        private void Create_Generic_ConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                List<Forms.NewIdObj> ids = DataManager.DataAccess.GetList<Forms.NewIdObj>(result, true);

                if (ids.Count == 1)
                {
                    fileUpload.UploadId = ids[0].NewId;
                }

                ProfilePictureId = ids[0].NewId;

                if (fileUpload.UploadId > 0)
                {
                    fileUpload.CurrentChunk = 0;
                    // From here until a finish or failure callback, taps on the picture are
                    // ignored.
                    isUploading = true;

                    UploadNextChunk();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Error starting upload", "OK"));
                }
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sends up to ChunkSize bytes from the front of the list, removing them first, and numbers
        /// chunks from 1. Once the list is empty it asks the server to finish. With a chunk size of
        /// 100 and 250 bytes, chunks 1 to 3 carry 100, 100 and 50 bytes, and then the finish call
        /// follows.
        /// </summary>
        private void UploadNextChunk()
        {
            if (fileUpload.BytesToUpload.Count > 0)
            {
                byte[] fileBytes = fileUpload.BytesToUpload.Take(fileUpload.ChunkSize).ToArray();

                fileUpload.BytesToUpload.RemoveRange(0, fileBytes.Length);
                fileUpload.CurrentChunk++;

                // The extension is sent without its dot and the bytes as base64. Each reply drives
                // the next chunk through UploadFilePartCompleted, so chunks go one at a time and
                // in order.
                DataManager.DataAccess.GetData("UploadFilePart", new List<Forms.Param>()
                {
                    new Forms.Param ("Session", DataManager.SessionId),
                    new Forms.Param ("Id", fileUpload.UploadId),
                    new Forms.Param ("Extension", fileUpload.FileExtention.Replace(".","")),
                    new Forms.Param ("Container", "userprofilepics"),
                    new Forms.Param ("ChunkNo", fileUpload.CurrentChunk),
                    new Forms.Param ("BytesBase64String", Convert.ToBase64String(fileBytes))
                }, UploadFilePartCompleted);
            }
            else
            {
                DataManager.DataAccess.GetData("EndUserProfilePicUpload", new List<Forms.Param>()
                {
                    new Forms.Param ("Session", DataManager.SessionId),
                    new Forms.Param ("Id", fileUpload.UploadId)
                }, EndUserProfilePicUploadCompleted);
            }
        }

        /// <summary>
        /// Only the exact reply 'Success' continues with the next chunk. Any other text is shown as
        /// the failure reason and a blank reply as an unknown error, and each failure clears the
        /// upload flag and the spinner.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                Forms.StringResult sr = DataManager.DataAccess.GetObject<Forms.StringResult>(result);

                if(!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if(sr.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            isUploading = false;
                            TogglePictureUploadIndicator(false);
                            DisplayAlert("Upload Failed", sr.Value, "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        isUploading = false;
                        TogglePictureUploadIndicator(false);
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    isUploading = false;
                    TogglePictureUploadIndicator(false);
                });
                // Here the exception goes to the shared handler, whereas the finish callback shows
                // its text in an alert.
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// On success the returned text is set as the picture source, and the uploading flag and
        /// indicator are cleared on the main thread. An empty reply or a failure clears them as
        /// well and tells the user.
        /// </summary>
        private void EndUserProfilePicUploadCompleted(IAsyncResult result)
        {
            try
            {
                Forms.StringResult sr = DataManager.DataAccess.GetObject<Forms.StringResult>(result);

                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The returned string is converted implicitly to an image source, so the
                        // new picture replaces the old one on screen.
                        profilePicture.Source = sr.Value;
                        isUploading = false;
                        TogglePictureUploadIndicator(false);
                        DisplayAlert("Notice", "Profile picture has been updated successfully!", "Close");

        });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        isUploading = false;
                        TogglePictureUploadIndicator(false);
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    isUploading = false;
                    TogglePictureUploadIndicator(false);
                    // The exception message itself is shown to the user, and the shared fault
                    // handler is not called here.
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }
        #endregion
    }
}

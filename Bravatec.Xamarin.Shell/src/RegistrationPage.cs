/*
 * Builds a registration form page and drives a chain of asynchronous remote calls that creates an
 * account. When the page appears it authenticates with fixed data credentials to get a session,
 * then loads the child sites of a fixed company id into the company picker, keeping a dictionary
 * from picker index to site record. Pressing Register validates the fields on the main thread,
 * then calls procedures in a set order: username check, user creation, then hierarchy insertion,
 * with each callback starting the next step and re-enabling the button on failure. Two flags let
 * navigation to the add-site page and back skip the form rebuild and the site reload, and AddSite
 * appends and selects a newly added site.
 */
using System;

using Xamarin.Forms;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Linq;

using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class RegistrationPage : ContentPage
    {


		/// <summary>
		/// Sent only in the Authenticate call in GetSession; the session string that call returns,
		/// not these values, is what every later procedure call sends.
		/// </summary>
		private static string DataUserName = "<DATA_USER_NAME>";
		private static string DataUserPasssord = "<DATA_USER_PASSWORD>";

		public Options o_Options;
        /// <summary>
        /// Set by UserAuthCompleted and passed to every CallProcedure and to AddSitePage, so those
        /// calls depend on authentication having finished first.
        /// </summary>
        string userSession;     
        DataAccess DataAccess;

		static readonly string VALID_NAME_REGEX = @"^[-0-9A-Za-z ]+$";

        /// <summary>
        /// Reassigned on every Init call, so each clear of the form replaces these with new
        /// controls and new event handlers.
        /// </summary>
        public Entry firstNameEntry;
        public Entry surnameEntry;
        public Entry emailEntry;
        public Entry usernameEntry;
        public Entry passwordEntry;
        public Entry confirmPasswordEntry;

        PickerExtended companyPicker;

        /// <summary>
        /// Snapshot of the entry text taken in RegisterButton_Clicked; CreateMultiUser sends these
        /// fields rather than reading the entries again, so it sends the values that passed
        /// validation.
        /// </summary>
        string firstName;
        string surname;
        string email;
        string username;
        string password;

        /// <summary>
        /// When true, the next OnAppearing resets it and skips GetSession, so the site list and
        /// selection survive a return from another page; set by the add-site tap and by AddSite
        /// before it pops.
        /// </summary>
        public bool NoClearOnAppear = false;
        /// <summary>
        /// When true, the next OnDisappearing resets it and skips Init, so typed values survive
        /// pushing the add-site page.
        /// </summary>
        public bool NoClearOnDisappear = false;

        /// <summary>
        /// Disabled once validation passes and re-enabled on the failure paths of the call chain,
        /// so it stays disabled while a registration request is in flight.
        /// </summary>
        Button _registerButton;

        //For account purposes all registrations will go under site 79778
        static int CompanyMultiId = 79778;

        /// <summary>
        /// Supplies the page background colours read in Init and is handed on to AddSitePage.
        /// </summary>
        Options _options;
        /// <summary>
        /// Resolved in Init; every network step treats a null manager the same as a "no connection"
        /// status and stops.
        /// </summary>
        ISettingsManager _settingsManager;

        //Future proof to allow for add new company
        public Dictionary<int, SiteData> SiteData = new Dictionary<int, SiteData>();
        /// <summary>
        /// Holds the last list loaded by GetSitesCompleted; the dictionary above maps picker index
        /// to site and is what GetCurrentSite reads, so picker items and dictionary keys must be
        /// added in step.
        /// </summary>
        public List<SiteData> Sites = new List<SiteData>();

        //Id of the multi-user being created in the database
        int _newMultiUserId = -1;

        //Multi-user id recorded as the creator of new users
		static int ZalsaRenMultiUserId = 1041719;

        /// <summary>
        /// _options has to be assigned before Init, because Init reads PageBackground from it.
        /// </summary>
        public RegistrationPage(Options options)
        {
            this.Title = "Register";

            _options = options;

            DataAccess = new DataAccess();

            Init(); 
         
        }
        #region Page events
        /// <summary>
        /// The work runs later on the main thread, and any exception in it is caught, so appearing
        /// never fails because of the session call.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (NoClearOnAppear)
                    {
                        NoClearOnAppear = false;
                        return;
                    }
                    // Starts the authentication and site-loading chain; the picker stays empty
                    // until GetSitesCompleted runs.
                    GetSession();
                }
                catch
                {
                }
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Pushing the add-site page sets this flag, so the form is kept; otherwise
                    // Init below replaces the whole Content with fresh empty controls, which is
                    // how the form gets cleared.
                    if (NoClearOnDisappear)
                    {
                        NoClearOnDisappear = false;
                        return;
                    }

                    //Clear everything
                    Init();

                }
                
                catch
                {
                }
            }); 
        }
		#endregion
		/// <summary>
		/// Creates every control and assigns a new Content, so the picker starts empty and the
		/// entry fields point to new instances after each call.
		/// </summary>
		void Init()
        {
			//Set up row definitions for company select
			Grid companyGrid = new Grid
			{
				RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
						new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
						//Separator
						new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },                      
					},
				ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
					},
				Padding = new Thickness(10, 5, 10, 5),
				BackgroundColor = _options.PageBackground,
			};


			// Placed in the 1-unit row at index 7 and spanned over all three columns to draw a
			// line under the company section.
			BoxView separator = new BoxView
			{
				BackgroundColor = Color.FromHex("f2f2f2")
			};

			Label firstNameLabel = new Label()
            {
                Text = "First Name *",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.FromRgb(64, 64, 64)
            };
           
            firstNameEntry = new Entry()
            {
				BackgroundColor = Color.FromHex("f2f2f2"),
				TextColor = Color.FromRgb(64, 64, 64),
				PlaceholderColor = Color.FromRgb(125, 125, 125),
			};

            Label surnameLabel = new Label()
            {
                Text = "Surname *",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.FromRgb(64, 64, 64)
            };

			surnameEntry = new Entry()
			{
				BackgroundColor = Color.FromHex("f2f2f2"),
				TextColor = Color.FromRgb(64, 64, 64),
				PlaceholderColor = Color.FromRgb(125, 125, 125),
			};

            Label companyLabel = new Label()
            {
                Text = "Company *",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.FromRgb(64, 64, 64)
            };

			// Filled in GetSitesCompleted and AddSite; its SelectedIndex is the dictionary key
			// GetCurrentSite looks up.
			companyPicker = new PickerExtended()
			{
				Title = "-- Please select --",

				BackgroundColor = Color.FromHex("f2f2f2"),
				TextColor = Color.FromRgb(64, 64, 64),
				PlaceholderTextColor = Color.FromRgb(125, 125, 125),
			};

			#region Button to open add site page
			Image addSiteButton = new Image
			{
				Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.plus.png"),
			};


			// Both flags are set before the push so that leaving skips Init and coming back skips
			// GetSession; AddSitePage is given the session and this page.
			addSiteButton.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(x => {

                NoClearOnDisappear = true;
                NoClearOnAppear = true;

				Navigation.PushAsync(new AddSitePage(userSession, this, _options));
			}) });
			#endregion
			//first row - first name label
			companyGrid.Children.Add(firstNameLabel, 0, 0);
            //2nd row = first name entry
            companyGrid.Children.Add(firstNameEntry, 0, 1);
            Grid.SetColumnSpan(firstNameEntry, 3);
            //3rd row - surname label
            companyGrid.Children.Add(surnameLabel, 0, 2);
            //4th row - surname entry
            companyGrid.Children.Add(surnameEntry, 0, 3);
			Grid.SetColumnSpan(surnameEntry, 3);
            //5th row - company label
			companyGrid.Children.Add(companyLabel, 0, 4);
			//6th row - company picker
			companyGrid.Children.Add(companyPicker, 0, 5);
			// The picker spans columns 0 and 1 so the 30-wide column 2 in the same row is left for
			// the plus image.
			Grid.SetColumnSpan(companyPicker, 2);
			//6th row - add site button
			companyGrid.Children.Add(addSiteButton, 2, 5);
			//8th row separator
			companyGrid.Children.Add(separator, 0, 7);
			Grid.SetColumnSpan(separator, 3);

            //Create email/password row definitions
            Grid registrationDetailsGrid = new Grid
            {
                RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },                      
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },                     
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },                       
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                
					},
                ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					},
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = _options.PageBackground,
            };

            Label emailLabel = new Label()
            {
                Text = "Email *",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.FromRgb(64, 64, 64)
            };

            emailEntry = new Entry()
            {
				BackgroundColor = Color.FromHex("f2f2f2"),
				Keyboard = Keyboard.Email,

				TextColor = Color.FromRgb(64, 64, 64),
				PlaceholderColor = Color.FromRgb(125, 125, 125),
			};

            Label usernameLabel = new Label()
            {
                Text = "Username *",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.FromRgb(64, 64, 64)
            };

            // Its text is filled from the email field by the TextChanged handlers, which is the
            // only way it gets a value while disabled on iOS.
            usernameEntry = new Entry()
            {
				//Disable field on IOS to workaround odd behaviour - Making user trip.
				BackgroundColor = Color.FromHex("f2f2f2"),
				IsEnabled = (Device.OS == TargetPlatform.iOS) ? false : true,

				TextColor = Color.FromRgb(64, 64, 64),
				PlaceholderColor = Color.FromRgb(125, 125, 125),
			};

			//This works only on Android, when copying text out of the email 
			//Edit is blocked when username is appended first
			if (Device.OS == TargetPlatform.Android)
            {
                // On Android the field loses focus as soon as it gains it, so it cannot be typed
                // into directly.
                usernameEntry.Focused += (sender, e) =>
                {
                    usernameEntry.Unfocus(); // "Change" Focus.
                };

                //Update text here
               usernameEntry.TextChanged += (sender, e) =>
               {
                   // Any change to the username is replaced with the email text, so on Android the
                   // username stays equal to the email.
                   if (emailEntry == null) return;
                   usernameEntry.Text = emailEntry.Text;
               };
            }


            Label passwordLabel = new Label()
            {
                Text = "Password *",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.FromRgb(64, 64, 64)
            };

            passwordEntry = new Entry()
            {
				BackgroundColor = Color.FromHex("f2f2f2"),
				IsPassword = true,

				TextColor = Color.FromRgb(64, 64, 64),
				PlaceholderColor = Color.FromRgb(125, 125, 125),
			};

            Label confirmPasswordLabel = new Label()
            {
                Text = "Confirm Password *",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = Color.FromRgb(64, 64, 64)
            };

            confirmPasswordEntry = new Entry()
            {
				BackgroundColor = Color.FromHex("f2f2f2"),
				IsPassword = true,

				TextColor = Color.FromRgb(64, 64, 64),
				PlaceholderColor = Color.FromRgb(125, 125, 125),
			};

            registrationDetailsGrid.Children.Add(emailLabel, 0, 0);
            registrationDetailsGrid.Children.Add(emailEntry, 0, 1);

            registrationDetailsGrid.Children.Add(usernameLabel, 0, 2);
            registrationDetailsGrid.Children.Add(usernameEntry, 0, 3);
          
            registrationDetailsGrid.Children.Add(passwordLabel,0, 4);
            registrationDetailsGrid.Children.Add(passwordEntry, 0, 5);

            registrationDetailsGrid.Children.Add(confirmPasswordLabel, 0, 6);
            registrationDetailsGrid.Children.Add(confirmPasswordEntry, 0, 7);

            //Create/login button
            _registerButton = new Button()
            {
                Text = "Register",
				Margin= new Thickness(15,10,15,10),

				BackgroundColor = Color.White,
				BorderColor = Color.FromRgb(22, 152, 199),
				BorderRadius = 0,
				BorderWidth = 1,
				TextColor = Color.FromRgb(22, 152, 199),
               
            };

            emailEntry.TextChanged += (sender, e) =>
            {
                usernameEntry.Text = emailEntry.Text;
            };

            _registerButton.Clicked += RegisterButton_Clicked;

            StackLayout stackLayout = new StackLayout()
            {
				BackgroundColor = _options.PageBackground,
			};

            // Fetched again on each Init; if no implementation is registered it is null, which
            // every network step treats as offline.
            _settingsManager = DependencyService.Get<ISettingsManager>();

            stackLayout.Children.Add(companyGrid);
            stackLayout.Children.Add(registrationDetailsGrid);
            stackLayout.Children.Add(_registerButton);

            ScrollView scroll = new ScrollView();
            scroll.Content = stackLayout;

            Content = scroll;
        }

        /// <summary>
        /// DeviceType is "Android" on Android and "Apple" otherwise, unless the Windows or WinPhone
        /// checks below replace it; for example iOS gives "Apple".
        /// </summary>
        void GetSession()
        { 
            string platForm = Device.OS.ToString() == "Android" ? "Android" : "Apple";

            if (Device.OS == TargetPlatform.Windows) { platForm = "Windows"; }
            if (Device.OS == TargetPlatform.WinPhone) { platForm = "Windows Phone"; }

            // Stops before any remote call, so the picker stays empty until the page appears
            // again.
            if (_settingsManager == null || _settingsManager.InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _registerButton.IsEnabled = true;
					DisplayAlert("Notice", "You must have internet connection to register an account. Please try again later.", "Close");
				});

                return;
            }

            // Authenticates with application id 23 and version 0; the callback UserAuthCompleted
            // moves UI work onto the main thread itself.
            DataAccess.GetData("Authenticate", new List<Param>
            {  
			new Param("Username", DataUserName),
			new Param("Password", DataUserPasssord),
			new Param("DeviceIdentifier", null),
			new Param("DeviceType", platForm),
			new Param("ApplicationId", 23),
			new Param("Version", 0d),
            }, UserAuthCompleted);
        }

		/// <summary>
		/// A null or blank session value ends the chain with an alert and pops the page, since
		/// every later call needs the session.
		/// </summary>
		void UserAuthCompleted(IAsyncResult ar)
        {
            try
            {
                StringResult result = DataAccess.GetObject<StringResult>(ar);
                if (result == null || string.IsNullOrWhiteSpace(result.Value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        //Cannot proceed without a session
                        DisplayAlert("Notice", "Sorry we are currently unable to register new users at this. Please try again later.", "Close");
                        _registerButton.IsEnabled = true;
                        Navigation.PopAsync();
                    });
                    return;
                }

                // Stored before the sites request because that request and all later ones send it.
                userSession = result.Value;

                // Connectivity is checked again after the authentication round trip and before the
                // sites request.
                if (_settingsManager == null || _settingsManager.InternetConnectionStatus() == "no connection")
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _registerButton.IsEnabled = true;
                        DisplayAlert("Notice", "You must have internet connection to register an account. Please try again later.", "Close");
                    });
                    return;
                }
                //Get the sites for the company
                DataAccess.CallProcedure(userSession, "Get_Multi", new List<Param>() { 
                    new Param("MultiId", null), 
                    new Param("Parent_MultiId", CompanyMultiId), 
                    new Param("Filter", null)
                }, GetSitesCompleted);
                

            }
            catch
            {
                // Resetting both flags lets OnDisappearing clear the form when this pop removes
                // the page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    //Cannot proceed without a session
                    DisplayAlert("Notice", "Sorry we are currently unable to register new users at this time. Please try again later.", "Close");
                    _registerButton.IsEnabled = true;
                    NoClearOnDisappear = false;
                    NoClearOnAppear = false;
                    Navigation.PopAsync();
                });
            }          
        }

        /// <summary>
        /// A null list returns silently and leaves the current picker contents. Otherwise the
        /// picker and dictionary are cleared and rebuilt together on the main thread, so key i
        /// always matches picker index i; for example three sites give keys 0, 1 and 2 in list
        /// order, and a blank CompanyName shows as "Company name".
        /// </summary>
        void GetSitesCompleted(IAsyncResult result)
		{
			try
            {
                List<SiteData> list = DataAccess.GetList<SiteData>(result);
                if (list == null)
                {
                    return;
                }

                // Assigned before the main-thread rebuild runs, and the loop reads this field at
                // the time it runs.
                Sites = list;

                Device.BeginInvokeOnMainThread(() => {

                    //Clear these values before populating
                    companyPicker.Items.Clear();
                    SiteData.Clear();

                    //Create dictionary and dropdown list
					for (int i = 0; i < Sites.Count(); i++)
					{
                        SiteData.Add(i, Sites[i]);

                        //add a default 'Company name' if blank
                        companyPicker.Items.Add((!string.IsNullOrWhiteSpace(Sites[i].CompanyName)) ? Sites[i].CompanyName : "Company name");
					}

				});

            }
            catch
            {
                Device.BeginInvokeOnMainThread(() => {
					DisplayAlert("Notice", "There was an error while retrieving a list of companies. Please try again later.", "Close");
					_registerButton.IsEnabled = true;
				});
            }
		}

		/// <summary>
		/// Checks run in a fixed order and the first one that fails shows an alert and stops; the
		/// button is disabled only after every check passes.
		/// </summary>
		void RegisterButton_Clicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				firstName = firstNameEntry.Text;
				surname = surnameEntry.Text;
				username = usernameEntry.Text;
				email = emailEntry.Text;
				password = passwordEntry.Text;

				if (string.IsNullOrWhiteSpace(firstName))
				{
					DisplayAlert("Notice", "You must specify your first name to create your account!", "Close");
					return;
				}

				if (string.IsNullOrWhiteSpace(surname))
				{
					DisplayAlert("Notice", "You must specify your surname to create your account!", "Close");
					return;
				}

				// A site without Parent_MultiId is rejected because that value, not the site's own
				// id, becomes the SiteId sent by CreateMultiUser.
				SiteData site = GetCurrentSite();

                //No site has been selected
                if (site == null || !site.Parent_MultiId.HasValue)
                {
                    DisplayAlert("Error", "Please select your company before registering", "Close");
                    return;
                }

				if (string.IsNullOrWhiteSpace(email) || !Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
				{
					DisplayAlert("Notice", "You must specify an email address in a valid format to create your account! ", "Close");
					return;
				}

				// "6 characters" means at least six: "abcde" has length 5 and is rejected,
				// "abcdef" passes.
				if (username.Length <= 5)
				{
					DisplayAlert("Notice", "You must specify a username with 6 characters to create your account!", "Close");
					return;
				}

				if (string.IsNullOrWhiteSpace(password ))
				{
					DisplayAlert("Notice", "You must specify a password to create your account!", "Close");
					return;
				}

				// Same minimum of six characters as the username check.
				if (password.Length <= 5)
				{
					DisplayAlert("Notice", "You must specify a password with 6 characters to create your account!", "Close");
					return;
				}

				if (string.IsNullOrWhiteSpace(confirmPasswordEntry.Text))
				{

					DisplayAlert("Notice", "Please confirm your password", "Close");
					return;
				}

				// Plain string comparison, so it is case-sensitive.
				if (password != confirmPasswordEntry.Text)
				{
					DisplayAlert("Notice", "Passwords do not match, please check again.", "Close");
					return;
				}

				// Disabled before the network checks; the offline branch below turns it back on.
				_registerButton.IsEnabled = false;

				if (_settingsManager == null || _settingsManager.InternetConnectionStatus() == "no connection")
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						_registerButton.IsEnabled = true;
						DisplayAlert("Notice", "You must have internet connection to register an account. Please try again later.", "Close");
					});
					return;
				}

				//Attempt to create the account
				DataAccess.CallProcedure(userSession, "Does_Username_Exist", new List<Param>() {
						new Param("MultiId", CompanyMultiId),
						new Param("Username", username)
				}, DoesUserExistComplete);
			});
		}

        /// <summary>
        /// Returns null both when nothing is selected (index -1) and when the selected item has no
        /// dictionary entry.
        /// </summary>
        SiteData GetCurrentSite()
        {
            //No site selected or site does not exist within the dictionary
            if (companyPicker.SelectedIndex == -1 || !SiteData.ContainsKey(companyPicker.SelectedIndex))
            {
                return null;
            }

            return SiteData[companyPicker.SelectedIndex];
        }

        /// <summary>
        /// Requests the site by id and appends each returned record after the existing ones, then
        /// selects it. For example, with four sites loaded and one returned, the new site gets key
        /// and picker index 4. NoClearOnAppear is set before popping so the returning OnAppearing
        /// does not reload and replace the list.
        /// </summary>
        public void AddSite(int siteId)
        {
            if (_settingsManager == null || _settingsManager.InternetConnectionStatus() == "no connection")
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					_registerButton.IsEnabled = true;
					DisplayAlert("Notice", "You must have internet connection to register an account. Please try again later.", "Close");
				});
				return;
			}

			DataAccess.CallProcedure(userSession, "Get_Multi", new List<Param>() {
			new Param("MultiId", siteId), 
			new Param("Filter", null)
			},
			(IAsyncResult ar)=>
			{
				try
				{
					List<SiteData> siteData = DataAccess.GetList<SiteData>(ar);
					if (siteData == null || siteData.Count == 0)
					{
						return;
					}

					// Keys stay 0 to Count-1 with no gaps in GetSitesCompleted and here, so the
					// current count is the next free key; a key already present would make Add
					// throw, and the exception is caught below.
					int siteAmount = SiteData.Count();

					Device.BeginInvokeOnMainThread(async () =>
					{
						for (int i = 0; i < siteData.Count(); i++)
						{
							SiteData.Add(i + siteAmount, siteData[i]);
							companyPicker.Items.Add(siteData[i].CompanyName);
							companyPicker.SelectedIndex = i + siteAmount;
						}

                        //Just removing this page does not allow for the look of the new site to be retained when the registration page opens back up
                        //Therefore this hack is created
                        NoClearOnAppear = true;
                        await Navigation.PopAsync();

						if (siteData.Count > 0)
						{
							// The name comes from the picker item at the selected index, which is
							// the last site appended by the loop.
							await DisplayAlert("Notice","Successfully added " + companyPicker.Items[companyPicker.SelectedIndex] + " as a company.","Close");
						}
					});
				}
				catch
				{

				}

			});
		}

        /// <summary>
        /// The result string has its wrapper stripped by two Replace calls to leave the match
        /// count: "[{\"Column1\":\"0\"}]" becomes "0" and registration continues, while any other
        /// value such as "1" means the username is taken.
        /// </summary>
        private void DoesUserExistComplete(IAsyncResult result)
        {
            try
		    {
				StringResult data = DataAccess.GetObject<StringResult>(result);

				Device.BeginInvokeOnMainThread(() =>
				{
                    //Failed
				    if (data == null || string.IsNullOrWhiteSpace(data.Value))
					{
						DisplayAlert("Notice", "There was an error while creating your account. Please try again later.", "Close");
						_registerButton.IsEnabled = true;
						return;
                    }
                    //Username exists (This returns the number of accounts returned with the same username under the same site.)
					else if (data.Value.Replace("[{\"Column1\":\"", "").Replace("\"}]", "") != "0")
					{
						DisplayAlert("Notice", "An account with this email already exists. Please login or change the email associated with this account to register.", "Close");
						_registerButton.IsEnabled = true;
						return;
					}
					else
					{
                        // Reads the picker selection again at callback time and passes its
                        // Parent_MultiId as a string.
                        CreateMultiUser(GetCurrentSite().Parent_MultiId.ToString());
					}
					
				});
			}
			catch
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Notice","There was an error while creating your account. Please try again later.", "Close");
					_registerButton.IsEnabled = true;
				});
			}
		}

        //Create new multiuser
        private void CreateMultiUser(string siteId)
		{
			// A null Parent_MultiId turns into an empty string, which fails the check below and
			// shows the company error.
			Device.BeginInvokeOnMainThread(() =>
			{
				int siteMultiId = 0;

				if (string.IsNullOrWhiteSpace(siteId) || !int.TryParse(siteId, out siteMultiId))
				{
					DisplayAlert("Error", "Cannot register user, please select a company and try again.", "Close");
					return;
				}

                if (_settingsManager == null || _settingsManager.InternetConnectionStatus() == "no connection")
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						_registerButton.IsEnabled = true;
						DisplayAlert("Notice", "You must have internet connection to register an account. Please try again later.", "Close");
					});
					return;
				}

                // Sends the fixed company id as MultiId and the selected site's parent id as an
                // int-typed SiteId, with Active set to 0; the new user's id comes back in
                // CreateMultiUserComplete.
                DataAccess.CallProcedure(userSession, "Create_Multiusers", new List<Param>() {
                    new Param("MultiId", CompanyMultiId),
                    new Param("Surname", surname),
                    new Param("Firstname", firstName),
                    new Param("Email", email),
                    new Param("UserName", username),
                    new Param("Password", password),
                    new Param("Active", 0),
                    new Param("SiteId", "int", siteMultiId),
                    new Param("MultiUserId", null)
                }, CreateMultiUserComplete);
			});
		}

        /// <summary>
        /// Strips the same wrapper as the username check and parses what is left into
        /// _newMultiUserId; for example "[{\"Column1\":\"1234\"}]" gives 1234, and anything
        /// non-numeric ends the chain with an alert.
        /// </summary>
        private void CreateMultiUserComplete(IAsyncResult result)
        {
            try
            {
				StringResult data = DataAccess.GetObject<StringResult>(result);

				Device.BeginInvokeOnMainThread(async () =>
				{
					if (data == null || string.IsNullOrWhiteSpace(data.Value))
					{
						await DisplayAlert("Notice", "There was an error while creating your account. Please try again later.", "Close");
						_registerButton.IsEnabled = true;
						return;
					}

					if (!int.TryParse(data.Value.Replace("[{\"Column1\":\"", "").Replace("\"}]", ""), out _newMultiUserId))
					{
						await DisplayAlert("Notice", "There was an error while creating your account. Please try again later." , "Close");
						_registerButton.IsEnabled = true;
						return;
					}

                    if (_settingsManager == null || _settingsManager.InternetConnectionStatus() == "no connection")
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							_registerButton.IsEnabled = true;
							DisplayAlert("Notice", "You must have internet connection to register an account. Please try again later.", "Close");
						});
						return;
					}

                    // Links the new user id under the fixed company id with a fixed ancestor and
                    // creator id; completion goes to InsertIntoHierarchyComplete.
                    DataAccess.CallProcedure(userSession, "MultiUser", new List<Param>() {
                        new Param("MultiId", "int", CompanyMultiId),
                        new Param("MultiUserId", "int", _newMultiUserId),
                        new Param("Ancestor", "int", 882070),
                        new Param("CreateId", "int", ZalsaRenMultiUserId)
                    }, InsertIntoHierarchyComplete);
				});
			}
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Notice", "There was an error while creating your account. Please try again later.", "Close");
                    _registerButton.IsEnabled = true;
                });
            }

		}

        /// <summary>
        /// Any non-null list counts as success, an empty one included; only a null result
        /// re-enables the button for a retry.
        /// </summary>
        void InsertIntoHierarchyComplete(IAsyncResult result)
        {
			try
			{
                List<object> returnData = DataAccess.GetList<object>(result);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if(returnData == null)
                    {
                        await DisplayAlert("Notice", "Error while allocating your account into our hierarchy. Please try again later.", "Close");
                        _registerButton.IsEnabled = true;
                        return;
                    }

                    // Both flags are cleared so the pop below lets OnDisappearing rebuild an empty
                    // form.
                    NoClearOnDisappear = false;
					NoClearOnAppear = false;

					// Awaited so the page is popped only after the user dismisses the welcome
					// alert.
					await DisplayAlert("Welcome", "Thank you for registering with MIRIVO Systems.\nYou will receive an email shortly to verify your account. Once confirmed, please login to begin using our app."
								   , "Return to home screen");

            		await Navigation.PopAsync();                    
                });
            }
			catch
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Notice", "There was an error while creating your account. Please try again later.", "Close");
					_registerButton.IsEnabled = true;
				});
			}
        }


    }
}

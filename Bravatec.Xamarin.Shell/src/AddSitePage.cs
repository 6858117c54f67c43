/*
 * Collects a new company's name, first address line and postcode, then creates the company
 * remotely and hands its numeric id back to the calling RegistrationPage. A button click validates
 * the three entries, checks connectivity through an ISettingsManager resolved from
 * DependencyService, and calls the "Create_Multi" procedure with CreateMultiCompleted as its
 * callback. That callback pulls the id out of the returned string and passes it to
 * registrationPage.AddSite on the main thread. A second chain, CreateVirtualMultiUserComplete then
 * InsertIntoHierarchyComplete, calls "MultiUser" and also ends in AddSite. Every failure path
 * shows an alert and re-enables the submit button, which stays disabled while a request is
 * pending.
 */
using System;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class AddSitePage : ContentPage
    {
        DataAccess dataAccess;
        RegistrationPage registrationPage;
        Entry companyName;
        /// <summary>
        /// Filled by int.TryParse in CreateMultiCompleted and read later by
        /// InsertIntoHierarchyComplete when it calls AddSite.
        /// </summary>
        int _newSiteMultiId;
        /// <summary>
        /// Set by CreateVirtualMultiUserComplete and sent as the MultiUserId parameter of the
        /// "MultiUser" call.
        /// </summary>
        int? _newSiteMultiUserId;
        string _sessionId;
        Button _submitButton;
        Options _options;
        /// <summary>
        /// Resolved again on every valid click rather than once in the constructor.
        /// </summary>
        ISettingsManager settingsManager;

        /// <summary>
        /// Fixed ids used as Parent_MultiId, CreateId and AmendId for Create_Multi, and as MultiId
        /// and CreateId for MultiUser.
        /// </summary>
        private static int CompanyMultiId = 79778;
        private static int ZalsaRenMultiUserId = 1041719;

        /// <summary>
        /// SessionId is both stored in _sessionId and captured directly by the click handler below.
        /// </summary>
        public AddSitePage(string SessionId, RegistrationPage registrationPage, Options options)
        {
            this.registrationPage = registrationPage;
            dataAccess = new DataAccess();
            _sessionId = SessionId;
            _options = options;  
            BackgroundColor = options.PageBackground;

            StackLayout mainLayout = new StackLayout()
            {
                Padding = new Thickness(10, 20, 10, 20),
                Spacing = 10,
                BackgroundColor = _options.PageBackground
            };

            this.companyName = new Entry()
            {
                Placeholder = "Company Name",
                BackgroundColor = Color.FromHex("f2f2f2"),
                TextColor = Color.FromRgb(64, 64, 64),
                PlaceholderColor = Color.FromRgb(125, 125, 125)
            };

            Entry FirstLine = new Entry()
            {
                Placeholder = "1st line of Address",
                BackgroundColor = Color.FromHex("f2f2f2"),
                TextColor = Color.FromRgb(64, 64, 64),
                PlaceholderColor = Color.FromRgb(125, 125, 125)
            };

            Entry postCode = new Entry()
            {
                Placeholder = "Post Code/ZIP Code",
                BackgroundColor = Color.FromHex("f2f2f2"),
                TextColor = Color.FromRgb(64, 64, 64),
                PlaceholderColor = Color.FromRgb(125, 125, 125)
            };

            this._submitButton = new Button
            {
                Text = "Add Company",
                Margin = new Thickness(15, 10, 15, 10),
                BackgroundColor = Color.White,
                BorderColor = Color.FromRgb(22, 152, 199),
                BorderRadius = 0,
                BorderWidth = 1,
                TextColor = Color.FromRgb(22, 152, 199)
            };

            // The body is queued onto the main thread because it shows alerts and changes the
            // button.
            _submitButton.Clicked += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Checks run in field order, and only the first missing field is reported
                    // before the handler returns.
                    if (string.IsNullOrWhiteSpace(companyName.Text))
                    {
                        DisplayAlert("Notice", "You must specify a name while adding a company.", "Close");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(FirstLine.Text))
                    {
                        DisplayAlert("Notice", "You must specify the first line of your company's address while adding a company.", "Close");
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(postCode.Text))
                    {
                        DisplayAlert("Notice", "You must specify a postcode while adding a company.", "Close");
                        return;
                    }

                    // Disabled before the connectivity check and the remote call so repeated taps
                    // cannot send duplicate Create_Multi requests; each early exit and failure
                    // callback sets it back to true.
                    _submitButton.IsEnabled = false;

                    settingsManager = DependencyService.Get<ISettingsManager>();

                    // A missing settings service is handled the same way as the literal "no
                    // connection" status.
                    if (settingsManager == null || settingsManager.InternetConnectionStatus() == "no connection")
                    {
                        _submitButton.IsEnabled = true;
                        DisplayAlert("Notice", "You must have internet connection to add a new company. Please try again later.", "Close");
                        return;
                    }

                    // Entered values are trimmed, Town is always sent as an empty string and
                    // MultiId as null; the result arrives in CreateMultiCompleted.
                    dataAccess.CallProcedure(SessionId, "Create_Multi", new List<Param>
                    {
                        new Param("CompanyName", companyName.Text.Trim()),
                        new Param("Address1", FirstLine.Text.Trim()),
                        new Param("Town", ""),
                        new Param("Postcode", postCode.Text.Trim()),
                        new Param("MultiId", null),
                        new Param("Parent_MultiId", CompanyMultiId),
                        new Param("CreateId", ZalsaRenMultiUserId),
                        new Param("AmendId", ZalsaRenMultiUserId)
                    },
                    CreateMultiCompleted);
                });
            };

            mainLayout.Children.Add(companyName);
            mainLayout.Children.Add(FirstLine);
            mainLayout.Children.Add(postCode);
            mainLayout.Children.Add(_submitButton);

            Content = mainLayout;
        }

        /// <summary>
        /// Runs as the completion callback of the remote call, which may not be on the main thread;
        /// every alert, button change and navigation is marshalled onto the main thread.
        /// </summary>
        void CreateMultiCompleted(IAsyncResult result)
        {
            try
            {
                StringResult data = dataAccess.GetObject<StringResult>(result);

                // A null result or a blank Value counts as failure, without attempting to parse.
                if (data == null || string.IsNullOrWhiteSpace(data.Value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                        _submitButton.IsEnabled = true;
                    });
                    return;
                }

                // Removes the single-row wrapper around the value, so a result of
                // [{"Column1":"123"}] becomes "123"; any other leftover text makes TryParse below
                // fail.
                string newSiteMultiId = data.Value.Replace("[{\"Column1\":\"", "").Replace("\"}]", "");                

                if(string.IsNullOrWhiteSpace(newSiteMultiId) || !int.TryParse(newSiteMultiId, out _newSiteMultiId))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                        _submitButton.IsEnabled = true;
                    });
                    return;
                }

                // Copies the parsed id into a local so the queued lambda uses the value as it is
                // here.
                int newId = _newSiteMultiId;
                Device.BeginInvokeOnMainThread(() => registrationPage.AddSite(newId));
            }
            catch (Exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                    _submitButton.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// Parses a user id from the same wrapper format, using int.Parse, so non-numeric text
        /// throws and goes to the catch below, then chains the "MultiUser" call.
        /// </summary>
        void CreateVirtualMultiUserComplete(IAsyncResult result)
        {
            try
            {
                string MultiUserId = dataAccess.GetObject<StringResult>(result).Value;
                MultiUserId = MultiUserId.Replace("[{\"Column1\":\"", "").Replace("\"}]", "");
                _newSiteMultiUserId = int.Parse(MultiUserId);

                if (!_newSiteMultiUserId.HasValue)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _submitButton.IsEnabled = true;
                    });
                    return;
                }

                // Unlike Create_Multi, these parameters carry an explicit "int" type name;
                // Ancestor is a fixed number.
                dataAccess.CallProcedure(_sessionId, "MultiUser", new List<Param>
                {
                    new Param("MultiId", "int", CompanyMultiId),
                    new Param("MultiUserId", "int", _newSiteMultiUserId),
                    new Param("Ancestor", "int", 882070),
                    new Param("CreateId", "int", ZalsaRenMultiUserId)
                },
                InsertIntoHierarchyComplete);
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Notice", "There was an error while adding this company. Please try again later.", "Close");
                    _submitButton.IsEnabled = true;
                });
            }
        }

        void InsertIntoHierarchyComplete(IAsyncResult result)
        {
            try
            {
                // A null list is treated as failure on the main thread below.
                List<object> returnData = dataAccess.GetList<object>(result, true, null);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (returnData == null)
                    {
                        DisplayAlert("Notice", "Error while setting company hierarchy position. Please try again later.", "Close");
                        _submitButton.IsEnabled = true;
                        return;
                    }

                    // Uses the id stored earlier by CreateMultiCompleted, not anything from this
                    // result.
                    registrationPage.AddSite(_newSiteMultiId);
                });
            }
            catch
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "There was an error while adding this company. Please try again later.", "Close");
                    _submitButton.IsEnabled = true;
                });
            }
        }
    }

    /// <summary>
    /// Property holder for a site record, with names matching the Create_Multi parameters plus
    /// creation and amendment dates.
    /// </summary>
    public class SiteData
    {
        public int MultiId { get; set; }
        public string CompanyName { get; set; }
        public string Address1 { get; set; }
        public string Postcode { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime AmendDate { get; set; }
        public int? Parent_MultiId { get; set; }
    }
}

/*
 * Shows a person's profile page. The page has a header with photo and name, current and previous
 * job titles and sites built from audit-trail rows, and tappable telephone and email sections. The
 * signed-in user can also upload a new profile picture in chunks. The constructor shows a spinner
 * and starts a chain of three remote calls, where each completion callback starts the next:
 * GetMultiUser, then GetUserProfilePicId, then GetAuditTrailProfileSummary. Their results fill the
 * page fields before DrawPage runs on the main thread and builds every section through
 * AddHeaderRow and AddContentRow, which share the alternating row colour state. The upload path
 * gets an upload ID from a new configuration record, sends the image as base64 chunks one request
 * at a time, then calls the end procedure and refreshes the picture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Every view change made from a DataAccess completion callback goes through
    /// Device.BeginInvokeOnMainThread.
    /// </summary>
    public class StatsProfile : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// Supplies the colour and branding options, the session ID and the DataAccess object used
        /// for every remote call.
        /// </summary>
        private DataManager DataManager { get; set; }
        /// <summary>
        /// User whose profile is shown. It is compared with the signed-in user to decide whether
        /// the upload button appears, and reused when the page is rebuilt after an upload on
        /// Windows.
        /// </summary>
        private int i_MultiUserId { get; set; }
        /// <summary>
        /// Stays 0 unless GetUserProfilePicId returns exactly one row; DrawPage only requests a
        /// stored picture URL when it is above 0.
        /// </summary>
        private int i_ProfilePicId { get; set; } = 0;
        /// <summary>
        /// Set only when GetMultiUser returns exactly one row; DrawPage reads the name, contact
        /// details and StartDate from it.
        /// </summary>
        private Bravatec.Xamarin.Forms.MultiUser mu_MultiUser { get; set; }
        /// <summary>
        /// Change rows from GetAuditTrailProfileSummary; DrawPage filters them by ColumnName into a
        /// position history and a site history.
        /// </summary>
        private List<Bravatec.Xamarin.Forms.GetAuditTrailProfileSummaryResult> l_AuditTrailData { get; set; }
        /// <summary>
        /// Kept as a field so the storage URL callback, the tap handler and the upload completion
        /// can replace its Source after DrawPage has returned.
        /// </summary>
        private CachedImage img_ProfilePic;
        /// <summary>
        /// Created only on the signed-in user's own profile. It is disabled while an upload runs
        /// and re-enabled on each failure path or, off Windows, on completion.
        /// </summary>
        private Button btn_UploadProfilePic;
        /// <summary>
        /// Each read flips the stored colour between the two alternating backgrounds and returns
        /// the new value, so reading has a side effect. After AddHeaderRow resets it to background
        /// 2, the first content row gets background 1, the second background 2, and so on.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                else
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                return c_AlternatingRowColour;
            }
        }
        /// <summary>
        /// Backing state for AlternatingRowColour, shared by every grid on the page and reset by
        /// AddHeaderRow at the start of each section.
        /// </summary>
        private Color c_AlternatingRowColour;


        /// <summary>
        /// Sets the page chrome from the options, shows only a spinner, and starts the load chain;
        /// real content replaces the spinner when DrawPage runs. If GetMultiUser does not return
        /// exactly one row, no further call is made and the spinner stays.
        /// </summary>
        public StatsProfile(DataManager dataManager, int MultiUserId) : base(false)
        {
            DataManager = dataManager;

            if (DataManager.Options.BackgroundImage != null)
                BackgroundImage = DataManager.Options.BackgroundImage;

            // Back button and navigation bar visibility both come from the options.
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            BackgroundColor = DataManager.Options.PageBackground;
            Title = "View Profile";
            i_MultiUserId = MultiUserId;
            // Starts at background 2 so the first read of AlternatingRowColour yields background
            // 1.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            var activityIndicator = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                WidthRequest = 30,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // Holds only the spinner; DrawPage later replaces the page Content entirely rather
            // than adding to this grid.
            Grid MainGrid = new Grid
            {
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            MainGrid.Children.Add(activityIndicator);
            Content = MainGrid;

            // First link of the load chain; the callback starts the next call.
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUser", new List<Param>() { new Param("MultiUserId", i_MultiUserId) }, GetMultiUserCompleted);
        }

        //START OF GetMultiUser REGION
        //------------------------------------------------------------------------------------------------------
        private void GetMultiUserCompleted(IAsyncResult result)
        {
            try
            {
                var muList = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.MultiUser>(result);
                // Exactly one row is required; zero or several rows end the chain here with no
                // message.
                if (muList.Count == 1)
                {
                    mu_MultiUser = muList[0];
                    // Passes the ID from the returned record rather than the constructor argument.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetUserProfilePicId", new List<Param>() { new Param("MultiUserId", mu_MultiUser.MultiUserId) }, GetUserProfilePicIdCompleted);
                }
            }
            catch (Exception ex)
            {
                // Errors while reading the result go to the shared fault handler, and the chain
                // stops at this step.
                DataManager.GenericFaultHandling(ex);
            }
        }
        //END OF GetMultiUser REGION
        //------------------------------------------------------------------------------------------------------

        //START OF GetUserProfilePicId REGION
        //------------------------------------------------------------------------------------------------------
        private void GetUserProfilePicIdCompleted(IAsyncResult result)
        {
            try
            {
                var idResult = DataManager.DataAccess.GetList<IdObj>(result);
                // Zero or several rows leave the ID at 0, so only the placeholder image is shown.
                if (idResult.Count == 1)
                {
                    i_ProfilePicId = idResult[0].Id;
                }
                // Runs whether or not a picture ID was found, so the page is drawn either way.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetAuditTrailProfileSummary", new List<Param>() { new Param("MultiId", mu_MultiUser.MultiId), new Param("MultiUserId", mu_MultiUser.MultiUserId) }, GetAuditTrailProfileSummaryCompleted);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        //END OF GetUserProfilePicId REGION
        //------------------------------------------------------------------------------------------------------


        //START OF GetAuditTrailProfileSummary REGION
        //------------------------------------------------------------------------------------------------------
        private void GetAuditTrailProfileSummaryCompleted(IAsyncResult result)
        {
            try
            {
                l_AuditTrailData = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.GetAuditTrailProfileSummaryResult>(result);
                // DrawPage creates views, so it is posted to the main thread.
                Device.BeginInvokeOnMainThread(() => DrawPage());
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }
        //END OF GetAuditTrailProfileSummary REGION
        //------------------------------------------------------------------------------------------------------

        private void DrawPage()
        {
            // Builds the whole page from mu_MultiUser and l_AuditTrailData, so it must only run
            // after the chain has set both. Sections with no data are left out, and the finished
            // stack replaces the spinner inside a ScrollView.
            StackLayout sl_MainStack = new StackLayout
            {
                BackgroundColor = DataManager.Options.PageBackground,
                Spacing = 5,
                Padding = 0
            };

            Grid g_HeaderGrid = new Grid
            {
                Padding = 10,
                BackgroundColor = DataManager.Options.AlternatingRowBackground2,
                ColumnSpacing = 10
            };
            // The Auto column sizes to the photo, and the star column gives the remaining width to
            // the name.
            g_HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            g_HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Starts with the embedded placeholder so an image shows while the stored picture URL
            // is requested.
            img_ProfilePic = new CachedImage
            {
                HeightRequest = 70,
                DownsampleHeight = 70,
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png")
            };
            if (i_ProfilePicId > 0)
            {
                // Asks the server for the URL of "<id>.jpg" in the profile picture container; a
                // null or blank answer keeps the placeholder.
                DataManager.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session", DataManager.SessionId), new Param("ContainerName", "userprofilepics"), new Param("FileName", i_ProfilePicId.ToString() + ".jpg") }, result =>
                {
                    var sr = DataManager.DataAccess.GetObject<StringResult>(result);
                    if (sr != null && !string.IsNullOrWhiteSpace(sr.Value))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Posted to the main thread like every other view change made from a
                            // callback.
                            img_ProfilePic.Source = ImageSource.FromUri(new Uri(sr.Value));
                        });
                    }
                });
            }

            // Opens the picture full-page only when Source is a UriImageSource, which is the case
            // once a remote picture has loaded. Tapping the placeholder only sets
            // SocialLearningPost.SelectedItem.
            img_ProfilePic.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(x =>
                {
                    SocialLearningPost.SelectedItem = 1;
                    if (img_ProfilePic.Source is UriImageSource)
                    {
                        if (Device.OS == TargetPlatform.Android)
                        {
                            Navigation.PushAsync(new ContentPage { Title = "View Image", BackgroundColor = DataManager.Options.PageBackground, Content = new Image { Source = img_ProfilePic.Source } });
                        }
                        else
                        {
                            var cp_ImageViewer = new ContentPage { Title = "View Image", BackgroundColor = DataManager.Options.PageBackground, Content = new Image { Source = img_ProfilePic.Source } };
                            // Only on Windows does the viewer page hide its navigation bar;
                            // otherwise both branches push the same viewer page.
                            if (Device.OS == TargetPlatform.Windows)
                                NavigationPage.SetHasNavigationBar(cp_ImageViewer, false);
                            Navigation.PushAsync(cp_ImageViewer);
                        }
                    }
                })
            });

            // No position is given, so the photo goes to row 0, column 0, the Auto column.
            g_HeaderGrid.Children.Add(img_ProfilePic);
            Label l_Name = new Label
            {
                Text = mu_MultiUser.Firstname + " " + mu_MultiUser.Surname,
                FontSize = 20,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.None
            };

            // On one's own profile the name is stacked above an upload button; other profiles get
            // the name label alone in column 1.
            if (i_MultiUserId == ((Bravatec.Xamarin.Forms.MultiUser)DataManager.MultiUser).MultiUserId)
            {
                StackLayout sl_NameStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                sl_NameStackLayout.Children.Add(l_Name);

                btn_UploadProfilePic = new Button
                {
                    FontSize = 14,
                    Text = "Upload Profile Picture",
                    BackgroundColor = DataManager.Options.AlternatingRowBackground2,
                    TextColor = DataManager.Options.ButtonAlternativeBackground,
                    HorizontalOptions = LayoutOptions.Start
                };
                btn_UploadProfilePic.Clicked += btn_UploadProfilePicClicked;
                sl_NameStackLayout.Children.Add(btn_UploadProfilePic);
                g_HeaderGrid.Children.Add(sl_NameStackLayout, 1, 0);
            }
            else
                g_HeaderGrid.Children.Add(l_Name, 1, 0);

            sl_MainStack.Children.Add(g_HeaderGrid);

            // Under one branding name a 1-unit dark grey line is added after each section; other
            // brandings get no separators.
            if (DataManager.Options.BrandingName == "Loungers")
                sl_MainStack.Children.Add(new BoxView
                {
                    BackgroundColor = DataManager.Options.DarkGrey,
                    HeightRequest = 1f,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                });

            // Position history: non-blank changes to PositionId, newest first by Id. For Ids 9, 5
            // and 2 the current job comes from row 9.
            var l_Position = l_AuditTrailData.Where(w => w.ColumnName == "PositionId" && !string.IsNullOrWhiteSpace(w.NewDescription)).OrderByDescending(o => o.Id).ToList();

            if (l_Position.Count > 0)
            {
                // The newest row is shown as the current job, with its change date as
                // day/month/two-digit year, or blank when ChangeDate has no value.
                var l_CurrentPosition = l_Position.First();
                Grid g_CurrentPositionGrid = new Grid
                {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                // The 5:2 star split gives the description five sevenths of the width and the date
                // the rest.
                g_CurrentPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                g_CurrentPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                // Two Auto rows: row 0 for the header and row 1 for the content, which
                // AddContentRow finds as RowDefinitions.Count - 1.
                g_CurrentPositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_CurrentPositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                AddHeaderRow(g_CurrentPositionGrid, "Current Job Title:", "Since:");
                AddContentRow(g_CurrentPositionGrid, l_CurrentPosition.NewDescription, l_CurrentPosition.ChangeDate.HasValue ? l_CurrentPosition.ChangeDate.Value.ToString("dd/MM/yy") : "");
                sl_MainStack.Children.Add(g_CurrentPositionGrid);

                // A current row with Id 0 is taken out of the list before the previous-roles
                // section. Any other current row stays in the list and is skipped there by the Max
                // check.
                if (l_CurrentPosition.Id == 0)
                    l_Position.RemoveAt(0);

                if (DataManager.Options.BrandingName == "Loungers")
                    sl_MainStack.Children.Add(new BoxView
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1f,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
            }
            // Lists older roles and ends with the role held before the first recorded change.
            if (l_Position.Count > 0)
            {
                Grid g_PreviousPositionGrid = new Grid
                {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                g_PreviousPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                g_PreviousPositionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                // Only the header row is defined here. One row is added before each AddContentRow
                // call below, because AddContentRow always writes to the last row.
                g_PreviousPositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                AddHeaderRow(g_PreviousPositionGrid, "Previous Job Roles:", "Since:");
                foreach (var item in l_Position)
                {
                    // Skips the entry with the largest Id, which is the current role shown above.
                    // With Ids 9, 5 and 2 this lists 5 and 2; Max is recomputed for every item.
                    if (item.Id != l_Position.Max(m => m.Id))
                    {
                        g_PreviousPositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        AddContentRow(g_PreviousPositionGrid, item.NewDescription, item.ChangeDate.HasValue ? item.ChangeDate.Value.ToString("dd/MM/yy") : "");
                    }
                }
                // The lowest Id is the oldest change, so its OldDescription is the role before any
                // recorded change, dated with the user's StartDate. When only the current row
                // remains, that row's OldDescription is still shown here.
                var l_FirstPosition = l_Position.Last();
                g_PreviousPositionGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                AddContentRow(g_PreviousPositionGrid, l_FirstPosition.OldDescription, mu_MultiUser.StartDate.HasValue ? mu_MultiUser.StartDate.Value.ToString("dd/MM/yy") : "");
                sl_MainStack.Children.Add(g_PreviousPositionGrid);

                if (DataManager.Options.BrandingName == "Loungers")
                    sl_MainStack.Children.Add(new BoxView
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1f,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
            }

            // Site history follows the same pattern as positions, keyed on non-blank SiteId
            // changes, newest first by Id.
            var l_HomeSite = l_AuditTrailData.Where(w => w.ColumnName == "SiteId" && !string.IsNullOrWhiteSpace(w.NewDescription)).OrderByDescending(o => o.Id).ToList();

            if (l_HomeSite.Count > 0)
            {
                var l_CurrentHomeSite = l_HomeSite.First();

                Grid g_CurrentHomeSite = new Grid
                {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                g_CurrentHomeSite.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                g_CurrentHomeSite.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                g_CurrentHomeSite.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_CurrentHomeSite.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                AddHeaderRow(g_CurrentHomeSite, "Current Site:", "Since:");
                AddContentRow(g_CurrentHomeSite, l_CurrentHomeSite.NewDescription, l_CurrentHomeSite.ChangeDate.HasValue ? l_CurrentHomeSite.ChangeDate.Value.ToString("dd/MM/yy") : "");
                sl_MainStack.Children.Add(g_CurrentHomeSite);

                // As with positions, a current row with Id 0 is removed; any other stays and is
                // skipped by the Max check below.
                if (l_CurrentHomeSite.Id == 0)
                    l_HomeSite.RemoveAt(0);

                if (DataManager.Options.BrandingName == "Loungers")
                    sl_MainStack.Children.Add(new BoxView
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1f,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
            }

            if (l_HomeSite.Count > 0)
            {
                Grid g_PreviousHomeSite = new Grid
                {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                g_PreviousHomeSite.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                g_PreviousHomeSite.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                g_PreviousHomeSite.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                AddHeaderRow(g_PreviousHomeSite, "Previous Sites:", "Since:");

                foreach (var item in l_HomeSite)
                {
                    // Skips the entry with the largest Id, the current site shown above.
                    if (item.Id != l_HomeSite.Max(m => m.Id))
                    {
                        g_PreviousHomeSite.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        AddContentRow(g_PreviousHomeSite, item.NewDescription, item.ChangeDate.HasValue ? item.ChangeDate.Value.ToString("dd/MM/yy") : "");
                    }
                }

                // Oldest site change; its OldDescription is the site held before any recorded
                // change, dated with the user's StartDate.
                var l_FistHomeSite = l_HomeSite.Last();

                g_PreviousHomeSite.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                AddContentRow(g_PreviousHomeSite, l_FistHomeSite.OldDescription, mu_MultiUser.StartDate.HasValue ? mu_MultiUser.StartDate.Value.ToString("dd/MM/yy") : "");
                sl_MainStack.Children.Add(g_PreviousHomeSite);

                if (DataManager.Options.BrandingName == "Loungers")
                    sl_MainStack.Children.Add(new BoxView
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1f,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
            }

            // Shown only when the number parses as a long after spaces, plus signs and parentheses
            // are stripped. "+44 (0) 1234" becomes "4401234" and passes, while a number containing
            // letters or dashes is left out.
            if (!string.IsNullOrWhiteSpace(mu_MultiUser.Telephone))
            {
                long i_DummyInt;
                if (long.TryParse(mu_MultiUser.Telephone.Replace(" ", "").Replace("+", "").Replace("(", "").Replace(")", ""), out i_DummyInt))
                {

                    Grid g_Tel = new Grid
                    {
                        Padding = 10,
                        RowSpacing = 1,
                        ColumnSpacing = 10
                    };
                    // The star column holds the value and the Auto column holds the empty second
                    // label, unlike the 5:2 history grids.
                    g_Tel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    g_Tel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    g_Tel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    g_Tel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                    AddHeaderRow(g_Tel, "Telephone:", "");
                    AddContentRow(g_Tel, mu_MultiUser.Telephone, "");
                    g_Tel.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async x =>
                        {
                            // Dims to half opacity and fades back over 250 ms as tap feedback
                            // before asking for confirmation.
                            g_Tel.Opacity = 0.5;
                            await g_Tel.FadeTo(1, 250);

                            var l_Confirmed = await DisplayAlert("Call " + mu_MultiUser.Firstname, "Do you want to call " + mu_MultiUser.Firstname + " " + mu_MultiUser.Surname + "?", "OK", "Cancel");

                            // The tel URI keeps the plus sign but drops spaces and parentheses, so
                            // "+44 (0) 1234" dials "tel:+4401234".
                            if (l_Confirmed)
                                Device.OpenUri(new Uri("tel:" + mu_MultiUser.Telephone.Replace(" ", "").Replace("(", "").Replace(")", "")));
                        })
                    });

                    sl_MainStack.Children.Add(g_Tel);
                }

                if (DataManager.Options.BrandingName == "Loungers")
                    sl_MainStack.Children.Add(new BoxView
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1f,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
            }

            // Shown only when the address holds an '@' and a '.' and has no space once trimmed;
            // this is a loose shape check.
            if (!string.IsNullOrWhiteSpace(mu_MultiUser.Email) && mu_MultiUser.Email.Contains("@") && mu_MultiUser.Email.Contains(".") && !mu_MultiUser.Email.Trim().Contains(" "))
            {

                Grid g_Email = new Grid
                {
                    Padding = 10,
                    RowSpacing = 1,
                    ColumnSpacing = 10
                };
                g_Email.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g_Email.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                g_Email.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g_Email.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                AddHeaderRow(g_Email, "Email:", "");
                AddContentRow(g_Email, mu_MultiUser.Email.Trim(), "");

                g_Email.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async x =>
                    {
                        g_Email.Opacity = 0.5;
                        await g_Email.FadeTo(1, 250);

                        var l_Confirmed = await DisplayAlert("Email " + mu_MultiUser.Firstname, "Send an email to " + mu_MultiUser.Firstname + " " + mu_MultiUser.Surname + "?", "OK", "Cancel");

                        // The trimmed address goes into the mailto URI, matching the text
                        // displayed.
                        if (l_Confirmed)
                            Device.OpenUri(new Uri("mailto:" + mu_MultiUser.Email.Trim()));
                    })
                });

                sl_MainStack.Children.Add(g_Email);

                if (DataManager.Options.BrandingName == "Loungers")
                    sl_MainStack.Children.Add(new BoxView
                    {
                        BackgroundColor = DataManager.Options.DarkGrey,
                        HeightRequest = 1f,
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    });
            }

            ScrollView sv_Stats_Main = new ScrollView
            {
                Content = sl_MainStack,
                BackgroundColor = DataManager.Options.PageBackground,
                Padding = 0
            };
            // Replacing Content swaps out the spinner grid set up in the constructor.
            Content = sv_Stats_Main;
        }

        /// <summary>
        /// Writes the two header labels into row 0 of the given grid and resets the alternating
        /// colour, so each section's first content row starts on background 1. The caller must
        /// define row 0 first.
        /// </summary>
        private void AddHeaderRow(Grid CurrentGrid, string ColumnOneText, string ColumnTwoText)
        {
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            CurrentGrid.Children.Add(new Label
            {
                Text = ColumnOneText,
                FontSize = 13,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Start
            });
            CurrentGrid.Children.Add(new Label
            {
                Text = ColumnTwoText,
                FontSize = 13,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);
        }

        /// <summary>
        /// Fills the grid's last defined row. A full-width BoxView in the next alternating colour
        /// sits behind an italic value in column 0 and an italic date or empty label in column 1.
        /// Callers add a RowDefinition first; with three rows defined, the content lands in row 2.
        /// </summary>
        private void AddContentRow(Grid CurrentGrid, string ColumnOneText, string ColumnTwoText)
        {
            // Spans columns 0 to 2 (exclusive) on the last row so the stripe sits behind both
            // labels. It is added first so the later labels draw above it.
            CurrentGrid.Children.Add(new BoxView
            {
                BackgroundColor = AlternatingRowColour
            }, 0, 2, CurrentGrid.RowDefinitions.Count - 1, CurrentGrid.RowDefinitions.Count);
            // The Frame's horizontal padding insets the value text from the stripe edge.
            CurrentGrid.Children.Add(new Frame
            {
                Padding = new Thickness(10, 3),
                BackgroundColor = DataManager.Options.Transparent,
                HasShadow = false,
                Content = new Label
                {
                    Text = ColumnOneText,
                    FontSize = 13,
                    TextColor = DataManager.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Italic
                }
            }, 0, CurrentGrid.RowDefinitions.Count - 1);
            CurrentGrid.Children.Add(new Label
            {
                Text = ColumnTwoText,
                FontSize = 13,
                TextColor = DataManager.Options.DarkText,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Italic
            }, 1, (CurrentGrid.RowDefinitions.Count - 1));
        }

        #region ProfilePic
        public bool ProfilePicUpload;
        /// <summary>
        /// Extension of the picked file; dots are stripped when sent, so ".jpg" and "jpg" are sent
        /// alike.
        /// </summary>
        private string s_UploadFileExtension = "";
        /// <summary>
        /// Bytes still waiting to be sent. UploadNextChunk removes each chunk from the front, so an
        /// empty list means every chunk was accepted and the end call is due.
        /// </summary>
        private List<byte> l_BytesToUpload { get; set; } = new List<byte>();
        private int i_TotalBytesToUpload;
        /// <summary>
        /// At 46080 bytes per chunk, a 100000-byte image goes as chunks 1 and 2 of 46080 bytes and
        /// chunk 3 of 7840 bytes, followed by the end call.
        /// </summary>
        private int i_UploadChunkSize { get; set; } = 46080;  // 45 Kb
        /// <summary>
        /// Server ID from Create_Generic_Configuration, sent with every chunk and with the end
        /// call.
        /// </summary>
        private int i_UploadId { get; set; }
        /// <summary>
        /// Number of the chunk last sent, counting from 1; reset to 0 before the first chunk.
        /// </summary>
        private int i_CurrentChunkNo { get; set; }

        /// <summary>
        /// Offers camera and gallery, or gallery only on Windows. Either path fills the byte
        /// buffer, disables the button and creates a configuration record whose new ID starts the
        /// chunked upload. Cancel or any other answer matches no case and does nothing.
        /// </summary>
        async void btn_UploadProfilePicClicked(object sender, EventArgs e)
        {
            string action;
            if (Device.OS != TargetPlatform.Windows)
                action = await DisplayActionSheet("Upload profile picture", "Cancel", null,
             "Take photo", "Gallery");
            else
                action = await DisplayActionSheet("Upload profile picture", "Cancel", null, "Gallery");

            switch (action)
            {
                case "Gallery":
                    // The picker comes from a platform service; the handler attached here runs
                    // when the user picks an item, after this method has returned.
                    var imagePicker = DependencyService.Get<ISettingsManager>().InitMediaPicker();
                    imagePicker.ItemSelected += delegate
                    {
                        // With no image bytes the user is asked to select an image and nothing is
                        // uploaded.
                        if (imagePicker.ImageBytes == null)
                        {
                            DisplayAlert("Please select an image", "", "OK");
                            return;
                        }

                        s_UploadFileExtension = imagePicker.FileExtension;
                        // Copied into a List<byte> so UploadNextChunk can remove sent chunks from
                        // the front.
                        l_BytesToUpload = imagePicker.ImageBytes.ToList();
                        btn_UploadProfilePic.IsEnabled = false;
                        i_TotalBytesToUpload = l_BytesToUpload.Count;
                        // Creates a record for the signed-in user with the value "Upload Started";
                        // the completion reads its new ID as the upload ID.
                        DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Configuration", new List<Param>
                    {
                        new Param("Parent_Id", ((Bravatec.Xamarin.Forms.MultiUser)DataManager.MultiUser).MultiUserId),
                        new Param("Generic_Configuration_Table_Id", 2),  /* MultiUser */
                        new Param("Generic_Configuration_Key_Id", 167),
                        new Param("Value", "Upload Started"),
                        new Param("Create_Id", ((Bravatec.Xamarin.Forms.MultiUser)DataManager.MultiUser).MultiUserId),
                    }, Create_Generic_ConfigurationCompleted);
                    };
                    break;
                case "Take photo":
                    // CrossMedia is initialized before the camera checks; if either check fails,
                    // an error alert is shown instead.
                    await CrossMedia.Current.Initialize();
                    if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsTakePhotoSupported)
                    {

                        // Takes a photo with the front camera and saves it to the device album
                        // under a random GUID name; a null file uploads nothing.
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            Directory = "emote",
                            Name = Guid.NewGuid() + ".jpg",
                            SaveToAlbum = true,
                            DefaultCamera = CameraDevice.Front
                        });
                        if (file != null)
                        {
                            using (var memoryStream = new System.IO.MemoryStream())
                            {
                                // The photo stream is copied into memory so its bytes can be
                                // buffered, and the extension is fixed to jpg to match the file
                                // name.
                                file.GetStream().CopyTo(memoryStream);
                                s_UploadFileExtension = "jpg";
                                l_BytesToUpload = memoryStream.ToArray().ToList();
                                btn_UploadProfilePic.IsEnabled = false;
                                i_TotalBytesToUpload = l_BytesToUpload.Count;
                                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_Generic_Configuration", new List<Param>
                        {
                            new Param("Parent_Id", ((Bravatec.Xamarin.Forms.MultiUser)DataManager.MultiUser).MultiUserId),
                            new Param("Generic_Configuration_Table_Id", 2),  /* MultiUser */
                            new Param("Generic_Configuration_Key_Id", 167),
                            new Param("Value", "Upload Started"),
                            new Param("Create_Id", ((Bravatec.Xamarin.Forms.MultiUser)DataManager.MultiUser).MultiUserId),
                        }, Create_Generic_ConfigurationCompleted);
                            }

                        }
                    }
                    else
                        await DisplayAlert("Error", "Cannot access device camera", "Close");
                    break;
            }
        }

        /// <summary>
        /// Takes the new ID from a single-row result. Zero or several rows, or an ID of 0 or below,
        /// re-enable the button and show an error on the main thread.
        /// </summary>
        private void Create_Generic_ConfigurationCompleted(IAsyncResult result)
        {
            try
            {
                var gidResult = DataManager.DataAccess.GetList<NewIdObj>(result);

                i_UploadId = 0;
                if (gidResult.Count == 1)
                {
                    i_UploadId = gidResult[0].NewId;
                }

                if (i_UploadId > 0)
                {
                    /* START UPLOAD */
                    i_CurrentChunkNo = 0;
                    // Sends chunk 1. Each successful part's completion sends the next, so only one
                    // part is in flight at a time.
                    UploadNextChunk();
                }
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_UploadProfilePic.IsEnabled = true;
                        DisplayAlert("Error", "Error starting upload", "OK");
                    });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Sends up to i_UploadChunkSize bytes from the front of the buffer as base64, with the
        /// upload ID and chunk number. Once the buffer is empty, it calls EndUserProfilePicUpload
        /// to finish instead.
        /// </summary>
        private void UploadNextChunk()
        {
            if (l_BytesToUpload.Count > 0)
            {
                byte[] bytArrayToUpload = l_BytesToUpload.Take(i_UploadChunkSize).ToArray();
                // Removes exactly the number of bytes taken, which is less than the chunk size
                // only for the last chunk.
                l_BytesToUpload.RemoveRange(0, bytArrayToUpload.Length);
                // Incremented before sending, so the first chunk is numbered 1.
                i_CurrentChunkNo += 1;

                var l_Params = new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId),
                    new Param("Extension", s_UploadFileExtension.Replace(".","")),
                    new Param("Container", "userprofilepics"),
                    new Param("ChunkNo", i_CurrentChunkNo),
                    new Param("BytesBase64String", Convert.ToBase64String(bytArrayToUpload))
                };
                DataManager.DataAccess.GetData("UploadFilePart", l_Params, UploadFilePartCompleted);
            }
            else
            {
                var l_Params = new List<Param>
                {
                    new Param("Session", DataManager.SessionId),
                    new Param("Id", i_UploadId)
                };
                DataManager.DataAccess.GetData("EndUserProfilePicUpload", l_Params, EndUserProfilePicUploadCompleted);
            }
        }

        /// <summary>
        /// Only the exact string "Success" moves on to the next chunk. Any other non-blank text is
        /// shown as the failure message, and a blank result or an exception also ends the upload.
        /// Every failure path re-enables the button on the main thread.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);

                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                        UploadNextChunk();
                    else
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            btn_UploadProfilePic.IsEnabled = true;
                            DisplayAlert("Upload Failed", sr.Value, "OK");
                        });
                }
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        btn_UploadProfilePic.IsEnabled = true;
                        DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    btn_UploadProfilePic.IsEnabled = true;
                    // Shows the full exception text, stack trace included.
                    DisplayAlert("Upload Failed", ex.ToString(), "OK");
                });
            }
        }

        /// <summary>
        /// A non-blank result finishes the upload. Off Windows it becomes the new picture source
        /// and the button is re-enabled; on Windows the page is rebuilt instead.
        /// </summary>
        private void EndUserProfilePicUploadCompleted(IAsyncResult result)
        {
            try
            {
                var sr = DataManager.DataAccess.GetObject<StringResult>(result);

                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (Device.OS == TargetPlatform.Windows)
                        {
                            // Pushes a fresh profile page for the same user without animation,
                            // then tags this page and removes it from the stack. The new page
                            // takes its place and reloads everything, including the new picture.
                            Navigation.PushAsync(new StatsProfile(DataManager, i_MultiUserId), false);
                            ClassId = "REMOVE";
                            // Finds the first page in the stack tagged "REMOVE"; if none is found,
                            // nothing is removed.
                            var CurrentPage = Navigation.NavigationStack.FirstOrDefault(f => f.ClassId == "REMOVE");
                            if (CurrentPage == null)
                                return;

                            Navigation.RemovePage(CurrentPage);
                        }
                        else
                        {
                            // Assigned as a string, which converts implicitly to an ImageSource.
                            // An absolute URL becomes a URI source, so tapping the picture then
                            // opens the viewer.
                            img_ProfilePic.Source = sr.Value;
                            btn_UploadProfilePic.IsEnabled = true;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only the exception message is shown here, unlike the part upload handler,
                    // which shows the full text.
                    DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }
        #endregion
    }
}

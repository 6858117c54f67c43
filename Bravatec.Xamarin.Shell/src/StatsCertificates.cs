/*
 * Shows the certificates a user has passed as a list, and opens a chosen certificate in a web page
 * that can be shared. The constructor builds the layout and starts a load: it fetches the shared
 * product list first when that list is empty and no parent page was given, otherwise it loads the
 * logged-in user's certificates at once. LoadCerts clears the list and, depending on which id is
 * positive, asks the server for single-user pass dates or for multi-user events followed by
 * certificates. The completion handlers build the rows off the UI thread and hand them to the
 * ListView on the main thread. A tap checks permissions, requests a sign-on key and then pushes a
 * certificate viewer page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class StatsCertificates : MenuContainerPage
    {
        //Private variables
        private DataManager DataManager;
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        int _isNavigating = 0;
        /// <summary>
        /// When null, the navigation buttons are not built and the constructor may fetch the
        /// product list itself.
        /// </summary>
        private Stats s_ParentPage;
        private Label lbl_Name, lbl_Position, lbl_NoRecordsMsg;
        private ListView lv_List;
        private ActivityIndicator ai_Loading, ai_Sub;
        /// <summary>
        /// Id of the multi-user whose certificates were last requested; a late multi-user
        /// certificate response for a different id is dropped, and the id is stamped onto each row
        /// built from the response that is kept.
        /// </summary>
        private int i_CurrentMultiUserId;
        /// <summary>
        /// Each read flips the stored colour and returns the new value, so reading it once per row
        /// alternates the backgrounds. LoadCerts resets the stored colour to Background2, so when
        /// the two colours differ, rows come out Background1, Background2, Background1 and so on.
        /// </summary>
        private Color AlternatingRowColour
        {
            get
            {
                if (c_AlternatingRowColour == DataManager.Options.AlternatingRowBackground1)
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
                }
                else
                {
                    c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground1;
                }
                return c_AlternatingRowColour;
            }
        }
        private Color c_AlternatingRowColour;
        /// <summary>
        /// Events for the current multi-user, used to name certificates that have no product or
        /// custom course id; each GetEvents response replaces it.
        /// </summary>
        private List<Bravatec.Xamarin.Forms.Events_View> l_EventsMulti;

        public StatsCertificates(DataManager dataManager, Stats ParentPage)
            : base(false)
        {
            l_EventsMulti = new List<Bravatec.Xamarin.Forms.Events_View>();
            DataManager = dataManager;
            s_ParentPage = ParentPage;

            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;

            //Background wash image and page padding
            BackgroundColor = DataManager.Options.PageBackground;
            Padding = 0;
            // Uses the configured "Certificates" title when the options supply one, otherwise the
            // literal default.
            Title = (DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Certificates") ? DataManager.Options.PageTitles["Certificates"] : "Certificates");
            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            if (DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = DataManager.Options.BackgroundImage;
            }

            //Page layout
            Grid gridOuter = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = DataManager.Options.PageBackground
            };
            // Row 0 holds the optional navigation buttons, row 1 the name and position header, and
            // row 2 the list, the empty message and the loading spinner stacked over each other.
            gridOuter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridOuter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gridOuter.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


            // Added with no position, so the buttons land in row 0, column 0, and become the
            // grid's first child, which ScrollNavButtonIntoView depends on.
            if (DataManager.MultiUser != null && s_ParentPage != null)
            {
                StatsNavButtons sub = new StatsNavButtons(DataManager, this.s_ParentPage, StatsPage.Certificates);
                gridOuter.Children.Add(sub);
            }

            //Header block
            StackLayout stackLayoutHeader = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(15, 10) };

            // - Name
            if (DataManager.MultiUser != null)
            {
                lbl_Name = new Label { Text = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.None };
                stackLayoutHeader.Children.Add(lbl_Name);

                // The position label is added to the header even when hidden, so LoadCerts can
                // show or hide it later without changing the layout.
                lbl_Position = new Label { Text = (!String.IsNullOrWhiteSpace(DataManager.MultiUser.Position) ? DataManager.MultiUser.Position : ""), IsVisible = !String.IsNullOrWhiteSpace(DataManager.MultiUser.Position), FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.Italic };
            }
            else
            {
                lbl_Name = new Label { Text = DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.None };
                stackLayoutHeader.Children.Add(lbl_Name);

                lbl_Position = new Label { Text = "", IsVisible = false, FontSize = 14, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.Italic };
            }
            stackLayoutHeader.Children.Add(lbl_Position);
            gridOuter.Children.Add(stackLayoutHeader, 0, 1);

            //Certs list
            lv_List = new ListView { RowHeight = 40, BackgroundColor = DataManager.Options.PageBackground, SeparatorVisibility = SeparatorVisibility.None };
            // Each row is drawn by a template showing text at the start and end; the rows are
            // CertsListViewItem objects carrying the text and colours.
            lv_List.ItemTemplate = new DataTemplate(typeof(Bravatec.Xamarin.Forms.ListViewRowTextStartAndEnd));
            lv_List.ItemTapped += ItemClicked;
            gridOuter.Children.Add(lv_List, 0, 2);

            //No records message
            lbl_NoRecordsMsg = new Label { Text = "No Certificates", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            gridOuter.Children.Add(lbl_NoRecordsMsg, 0, 2);

            //Loading indicator
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            gridOuter.Children.Add(ai_Loading, 0, 2);

            //Add grid to page
            this.Content = gridOuter;

            // An empty product list means course names cannot be resolved yet. With no parent
            // page, the products are fetched first and the callback loads the certificates. With a
            // parent page, the constructor starts no load.
            if (DataManager.l_ProductsUsed.Count == 0)
            {
                if (s_ParentPage == null)
                {
                    DataManager.DataAccess.GetData("GetProductsUsed", new List<Param>()
                    {
                        new Param("Session", DataManager.SessionId)
                    }, GetProductsUsedCompleted);
                }
            }
            else
            {
                LoadLoggedInUserCerts();
            }
        }

        /// <summary>
        /// Children[0] is the navigation button strip only when it was added in the constructor;
        /// otherwise it is the header stack, so the type check skips the scroll.
        /// </summary>
        internal void ScrollNavButtonIntoView(double deviceWidth)
        {
            if (((Grid)Content).Children[0] is StatsNavButtons)
            {
                ((StatsNavButtons)((Grid)Content).Children[0]).DelayedScrollIntoView(deviceWidth);
            }
        }

        /// <summary>
        /// Picks ids, name and position from the logged-in user. The name comes from the single
        /// user when one exists, else from the multi-user. The multi-user id and position are
        /// filled in whenever a multi-user exists, but LoadCerts prefers a positive single id. For
        /// example, single id 12 with multi-user id 34 loads the single-user certificates.
        /// </summary>
        internal void LoadLoggedInUserCerts()
        {
            Int32 i_SingleId = 0;
            Int32 i_MultiUserId = 0;
            string s_Name = "";
            string s_Position = "";

            if (DataManager.SingleUser != null)
            {
                i_SingleId = DataManager.SingleUser.SingleId;
                s_Name = DataManager.SingleUser.Firstname + " " + DataManager.SingleUser.Surname;
            }
            else
            {
                s_Name = DataManager.MultiUser.Firstname + " " + DataManager.MultiUser.Surname;
            }
            if (DataManager.MultiUser != null)
            {
                i_MultiUserId = DataManager.MultiUser.MultiUserId;
                s_Position = !String.IsNullOrWhiteSpace(DataManager.MultiUser.Position) ? DataManager.MultiUser.Position : "";
            }
            LoadCerts(i_SingleId, i_MultiUserId, s_Name, s_Position);
        }

        /// <summary>
        /// Runs when the product list request finishes, off the UI thread. It stores the list in
        /// the shared DataManager and then loads the certificates on the main thread, because the
        /// load updates controls. Any failure is passed to the generic fault handler.
        /// </summary>
        private void GetProductsUsedCompleted(IAsyncResult result)
        {
            try
            {
                //Convert the response to a list of objects
                DataManager.l_ProductsUsed = DataManager.DataAccess.GetList<ProductsUsed>(result, true);

                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadLoggedInUserCerts();
                });

            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Resets the page to its loading state, then starts the request matching the ids: a
        /// positive SingleId wins, otherwise a positive MultiUserId is used. With neither positive,
        /// no request starts and the spinner keeps running.
        /// </summary>
        internal void LoadCerts(Int32 SingleId, Int32 MultiUserId, string Name, string Position)
        {
            // Restarts the colour alternation so the first row of the new list gets the same
            // colour every time.
            c_AlternatingRowColour = DataManager.Options.AlternatingRowBackground2;
            i_CurrentMultiUserId = MultiUserId;
            // Clears the old rows first so another user's certificates are not shown while the new
            // ones load.
            lv_List.ItemsSource = null;
            ai_Loading.IsVisible = true;
            ai_Loading.IsRunning = true;
            lbl_NoRecordsMsg.IsVisible = false;

            lbl_Name.Text = Name;
            if (!String.IsNullOrWhiteSpace(Position))
            {
                lbl_Position.Text = Position;
                lbl_Position.IsVisible = true;
            }
            else
            {
                lbl_Position.Text = "";
                lbl_Position.IsVisible = false;
            }

            if (SingleId > 0)
            {
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetSingleUserPassDates", new List<Param>()
                {
                    new Param("SingleId", SingleId)
                }, GetSingleUserPassDatesCompleted);
            }
            else if (MultiUserId > 0)
            {
                // The multi-user path makes two calls in order. It loads the events first, so
                // GetMultiUserPassDatesCompleted can name event-based certificates, and only then
                // requests the certificates.
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetEvents", new List<Param>()
                {
                    new Param("MultiUserId", MultiUserId)
                }, ar =>
                {
                    l_EventsMulti = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Events_View>(ar, true);
                    // The callback checks that this request is still for the current user.
                    // Otherwise a slow reply for a user picked earlier could overwrite the list of
                    // the user shown now.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetMultiUserCerts", new List<Param>()
                    {
                        new Param("MultiUserId", MultiUserId)
                    }, r => { if (MultiUserId == i_CurrentMultiUserId) GetMultiUserPassDatesCompleted(r); });
                });
            }
        }

        /// <summary>
        /// Builds one row per known product the user has passed, ordered by product title. Products
        /// with no pass date are skipped, as are pass dates whose product is not in the product
        /// list. Each product takes the first pass date with a matching ProductId.
        /// </summary>
        private void GetSingleUserPassDatesCompleted(IAsyncResult result)
        {
            try
            {
                //Convert the response to a list of objects
                List<GetSingleUserPassDatesResult> l_PassDates = DataManager.DataAccess.GetList<GetSingleUserPassDatesResult>(result, true);
                List<CertsListViewItem> l_ItemsToDraw = new List<CertsListViewItem>();

                //Join each pass date to a course name if possible
                foreach (ProductsUsed pu in DataManager.l_ProductsUsed.OrderBy(o => o.Title))
                {
                    GetSingleUserPassDatesResult passDate = l_PassDates.FirstOrDefault(f => f.ProductId == pu.ProductId);
                    if (passDate != null)
                    {
                        // Rows are built in display order, so the alternating colour read here
                        // matches their on-screen order.
                        l_ItemsToDraw.Add(new CertsListViewItem
                        {
                            TextColour = DataManager.Options.DarkText,
                            BackgroundColour = AlternatingRowColour,
                            StartText = pu.Title,
                            EndText = passDate.PassDate.ToString("dd/MM/yyyy"),
                            SingleId = passDate.SingleId,
                            MultiUserId = 0,
                            ProductId = passDate.ProductId,
                            CustomCourseId = 0,
                            PassDate = passDate.PassDate,
                            FakedPass = 0
                        });
                    }
                }

                // The rows are built off the UI thread, and only the control updates are
                // marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lv_List.ItemsSource = l_ItemsToDraw;
                    lbl_NoRecordsMsg.IsVisible = l_ItemsToDraw.Count == 0;
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });

            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Builds one row for every certificate returned, in the order the server sends them.
        /// Unlike the single-user path, a row is kept even when no name is found, in which case its
        /// start text is empty.
        /// </summary>
        private void GetMultiUserPassDatesCompleted(IAsyncResult result)
        {
            try
            {
                //Convert the response to a list of objects
                List<GetMultiUserPassDatesResult> l_PassDates = DataManager.DataAccess.GetList<GetMultiUserPassDatesResult>(result, true);
                List<CertsListViewItem> l_ItemsToDraw = new List<CertsListViewItem>();

                //Join each pass date to a course name if possible
                foreach (GetMultiUserPassDatesResult pd in l_PassDates)
                {
                    pd.MultiUserId = i_CurrentMultiUserId;
                    string s_CourseName = "";
                    // A certificate with a product or custom course id is named from the product
                    // list, matching both ids. With both ids at zero it is treated as an event
                    // certificate and named from the events loaded before this call, matching on
                    // EventCourseId.
                    if (pd.ProductId != 0 || pd.CustomCourseId != 0)
                    {
                        ProductsUsed pu = DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId == pd.ProductId && f.CustomCourseId == pd.CustomCourseId);
                        if (pu != null)
                        {
                            s_CourseName = pu.Title;
                        }
                    }
                    else
                    {
                        Bravatec.Xamarin.Forms.Events_View ev = l_EventsMulti.FirstOrDefault(f => f.EventCourseId == pd.EventCourseId);
                        if (ev != null)
                        {
                            s_CourseName = ev.CourseName;
                        }
                    }

                    CertsListViewItem certListViewItem = new CertsListViewItem
                    {
                        TextColour = DataManager.Options.DarkText,
                        BackgroundColour = AlternatingRowColour,
                        StartText = s_CourseName,
                        EndText = pd.PassDate.ToString("dd/MM/yyyy"),
                        SingleId = 0,
                        MultiUserId = pd.MultiUserId,
                        ProductId = pd.ProductId,
                        CustomCourseId = pd.CustomCourseId,
                        PassDate = pd.PassDate,
                        FakedPass = pd.FakedPass,
                        CertId = pd.CertId,
                        EventCourseId = pd.EventCourseId
                    };

                    // Only this branding value sets a divider colour on the row; for the others
                    // the divider is left at the row's default.
                    if (DataManager.Options.BrandingName == "PartnerBrand")
                    {
                        certListViewItem.DividerColour = DataManager.Options.DarkGrey;
                    }

                    l_ItemsToDraw.Add(certListViewItem);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    lv_List.ItemsSource = l_ItemsToDraw;
                    lbl_NoRecordsMsg.IsVisible = l_ItemsToDraw.Count == 0;
                    ai_Loading.IsRunning = false;
                    ai_Loading.IsVisible = false;
                });

            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }

        /// <summary>
        /// Handles a tap in three steps. Restricted users are refused, passes that were not earned
        /// on the platform are refused, and event certificates go straight to the sign-on request.
        /// Other courses first ask the server whether an online certificate exists.
        /// </summary>
        private async void ItemClicked(object sender, ItemTappedEventArgs e)
        {
            CertsListViewItem c = e.Item as CertsListViewItem;
            ((ListView)sender).SelectedItem = null;

            // Blocks a multi-user whose certificates are limited to managers when they have no
            // descendants, which is the condition used here to tell they are not a manager.
            if (DataManager.MultiUser != null && DataManager.MultiUser.ManagerOnlyCerts && !DataManager.MultiUser.HasDescendants)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Restriction", "Only Managers are allowed to save your certificate", "OK");
                });
            }
            else if (c.FakedPass == 1)
            {
                await DisplayAlert("Certificate Unavailable", "This course was not completed on this platform.", "OK");
            }
            else
            {
                if (c.EventCourseId > 0)
                {
                    // The sign-on key for an event certificate combines the user and event ids.
                    // For example, multi-user 34 and event course 7 give "Event-34-7".
                    string key = "Event-" + c.MultiUserId.ToString() + "-" + c.EventCourseId.ToString();
                    DataManager.DataAccess.GetData("SsoSet", new List<Param>()
                    {
                        new Param("Session", DataManager.SessionId),
                        new Param("Key", key),
                        new Param("Guid", "MobileConsoleToCertificateHandler")
                    }, SsoSetCompleted);
                }
                else
                {
                    // Product certificates need a server check first, and only a course reported
                    // to have an online certificate goes on to the sign-on request.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "CheckCourseHasOnlineCertificate", new List<Param>()
                    {
                        new Param("ProductId", c.ProductId),
                        new Param("CustomCourseId", c.CustomCourseId)
                    }, result =>
                    {
                        try
                        {
                            List<Bravatec.Xamarin.Forms.CheckCourseHasOnlineCertificateResult> hasOnlineCert = DataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.CheckCourseHasOnlineCertificateResult>(result, true);
                            // The server answer counts only if it is exactly one row whose flag is
                            // 1. An empty reply, several rows or any other flag value shows the
                            // unavailable alert.
                            if (hasOnlineCert.Count == 1 && hasOnlineCert[0].HasOnlineCertificate == 1)
                            {
                                // The key joins the single, multi-user and product ids, and adds
                                // the custom course id only when it is positive. For example,
                                // single 0, multi-user 34 and product 5 give "0-34-5", and with
                                // custom course 9 the key is "0-34-5-9".
                                string key = c.SingleId.ToString() + "-" + c.MultiUserId.ToString() + "-" + c.ProductId.ToString();
                                if (c.CustomCourseId > 0)
                                {
                                    key = key + "-" + c.CustomCourseId.ToString();
                                }

                                DataManager.DataAccess.GetData("SsoSet", new List<Param>()
                                {
                                    new Param("Session", DataManager.SessionId),
                                    new Param("Key", key),
                                    new Param("Guid", "MobileConsoleToCertificateHandler")
                                }, SsoSetCompleted);
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Certificate Unavailable", "Certificate not available online for this course.", "OK");
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            DataManager.GenericFaultHandling(ex);
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Takes the string the sign-on call returns and passes it as the session parameter of the
        /// certificate address. It then builds and pushes a viewer page with a Share button above a
        /// web view.
        /// </summary>
        private void SsoSetCompleted(IAsyncResult result)
        {
            try
            {
                string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                Device.BeginInvokeOnMainThread(() =>
                    {
                        // The spinner is kept in a field so the web view's Navigated handler can
                        // hide it; each opened certificate replaces it with a new one.
                        ai_Sub = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

                        Button button = new Button { FontFamily = DataManager.Options.TextFamily, FontSize = DataManager.Options.LargeTextSize, Text = "Share", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = DataManager.Options.MainButtonBorders };
                        Frame frame = new Frame { Padding = 5, BackgroundColor = Color.Transparent, HasShadow = false, Content = button };

                        ContentPage viewCertPage = new ContentPage { Title = "View Certificate", BackgroundColor = DataManager.Options.PageBackground };
                        if (Device.OS == TargetPlatform.Windows)
                        {
                            NavigationPage.SetHasNavigationBar(viewCertPage, false);
                        }

                        WebView webView = new WebView { BackgroundColor = DataManager.Options.PageBackground };
                        Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                        // A fixed 50-unit row holds the Share button, and the row below holds the
                        // web view with the spinner overlaid on it.
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        grid.Children.Add(frame, 0, 0);
                        grid.Children.Add(webView, 0, 1);
                        grid.Children.Add(ai_Sub, 0, 1);

                        // On Windows the navigation bar is hidden and the rows are reset to one
                        // auto row, with the web view and spinner moved into row 0.
                        if (Device.OS == TargetPlatform.Windows)
                        {
                            grid.RowDefinitions.Clear();
                            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                            grid.Children.Add(webView, 0, 0);
                            grid.Children.Add(ai_Sub, 0, 0);
                        }

                        button.Clicked += (object s, EventArgs e) =>
                        {
                            // Opens the platform share sheet through the IShareable dependency,
                            // using the certificate address with the share flag added.
                            DependencyService.Get<IShareable>().OpenShareIntent("http://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid + "&Share=true");
                        };

                        viewCertPage.Content = grid;
                        Navigation.PushAsync(viewCertPage);

                        // The certificate source differs by platform. iOS loads the address
                        // directly, Android wraps it in an embedded online document viewer, and
                        // other platforms add the share flag.
                        if (Device.OS == TargetPlatform.iOS)
                        {
                            webView.Source = "http://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid;
                        }
                        else if (Device.OS == TargetPlatform.Android)
                        {
                            webView.Source = "https://docs.google.com/gview?embedded=true&url=http://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid;
                        }
                        else
                        {
                            webView.Source = "http://www.learning-portal.example/xconsole/Certificate.ashx?SessionId=" + s_SsoGuid + "&Share=true";
                        }

                        //Hide the activity indicator once the page has loaded
                        webView.Navigated += (object sender, WebNavigatedEventArgs e) =>
                        {
                            ai_Sub.IsRunning = false;
                            ai_Sub.IsVisible = false;
                        };
                    });
            }
            catch (Exception e)
            {
                DataManager.GenericFaultHandling(e);
            }
        }
    }
}

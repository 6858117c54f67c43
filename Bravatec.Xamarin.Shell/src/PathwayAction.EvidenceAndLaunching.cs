/*
 * Builds the evidence list for the carousel's current pathway folder, opens bookshelf resources
 * once their URL is known, and launches courses through a single sign-on key. DrawEvidence fills
 * sl_List with one tappable row per matching PathwayItem and marks rows complete from
 * DataManager.l_ResourceIdsViewed, which OpenBookshelfItem adds to when a resource is opened.
 * r_ClickedResource must be set before GetAzureStorageUrlCompleted or OpenBookshelfItem run, since
 * both read it. A course launch runs CheckConnectionBeforeLaunch, then LaunchCourse, then an
 * "SsoSet" request whose callback pushes a CourseViewer. Each launch path that ends or is
 * abandoned clears _isNavigating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms.Maps;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using PCLStorage;
using ModernHttpClient;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Geolocator;
using System.ComponentModel;
using HtmlAgilityPack;
using System.Security.Cryptography;
using Xamarin.Forms.PlatformConfiguration;
using System.Windows.Input;
using ImageCircle.Forms.Plugin.Abstractions;
using System.Net.Http;
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : MenuContainerPage
    {
        DataManager DataManager;
        /// <summary>
        /// Cast to PathwayCarousel in DrawEvidence, whose current folder selects which pathway
        /// items are listed.
        /// </summary>
        object p_ParentPage;
        /// <summary>
        /// Container that DrawEvidence clears and refills; it holds one row grid plus one separator
        /// per item, or a single "no evidence" label.
        /// </summary>
        StackLayout sl_List;
        ActivityIndicator ai_Loading;

        /// <summary>
        /// Cleared when a launch finishes, fails or is cancelled, including the no-connection and
        /// cellular-cancel paths.
        /// </summary>
        bool _isNavigating;
        /// <summary>
        /// Set true only at the end of DrawEvidence, after the list has been rebuilt and faded in.
        /// </summary>
        bool Pageloaded = false;

        // Resources        
        PathwayGroup pg_PathwayGroup;
        /// <summary>
        /// Must be assigned before the storage URL callback fires, because
        /// GetAzureStorageUrlCompleted and OpenBookshelfItem read its ResourceId, Description and
        /// ResourceType.
        /// </summary>
        Resources r_ClickedResource;
        /// <summary>
        /// When greater than zero, DrawEvidence also filters on this category; zero or less lists
        /// the folder's items of any category.
        /// </summary>
        int i_PathwayCategoryId;
        /// <summary>
        /// Used as the parent category id when resource categories are matched in
        /// GetResourcesByCategoryCompleted.
        /// </summary>
        int i_ActionData;
        /// <summary>
        /// Held in a field so the asynchronous SSO callback in LaunchCourse can read the title
        /// after the request returns.
        /// </summary>
        string s_LaunchedCourseTitle;

        // List of evidence
        List<PathwayItem> l_ResourceItems = new List<PathwayItem>();

        /// <summary>
        /// Rebuilds sl_List from DataManager.l_PathwayItems for the given evidence type, hiding it
        /// during the rebuild and fading it back in at the end.
        /// </summary>
        private void DrawEvidence(string s_Type)
        {
            sl_List.Children.Clear();
            // Starts transparent so the FadeTo at the end reveals the finished list instead of
            // rows appearing one by one.
            sl_List.Opacity = 0;

            PathwayCarousel pc = (PathwayCarousel)p_ParentPage;

            List<PathwayItem> l_Pathway = new List<PathwayItem>();

            if (i_PathwayCategoryId > 0)
            {
                // AlternativeAction is matched with Contains, so it is a substring test; items
                // must also sit in the current folder's group and have that folder as parent.
                l_Pathway = DataManager.l_PathwayItems.Where(w => w.AlternativeAction.Contains(s_Type) && w.Category_Id == i_PathwayCategoryId && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
            }
            else
            {
                l_Pathway = DataManager.l_PathwayItems.Where(w => w.AlternativeAction.Contains(s_Type) && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
            }

            foreach (PathwayItem pi in l_Pathway)
            {
                // Grid to hold each menu row item
                Grid g_Grid = new Grid
                {
                    ClassId = pi.Action_Data.ToString(),
                    HeightRequest = 60,
                    Padding = 0,
                    ColumnSpacing = 5,
                    RowSpacing = 0,
                    BackgroundColor = DataManager.Options.AlternatingRowBackground2
                };

                // Defines the three columns of the cell
                g_Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });
                // Absolute 60, star, absolute 60: icon, stretching description, completion tick.
                g_Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                g_Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(60, GridUnitType.Absolute) });

                // 59 plus 1 gives the 60 set as the grid's HeightRequest.
                g_Grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(59, GridUnitType.Absolute) });
                g_Grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Absolute) });

                // Add an image to the first column
                string s_CdnAddress = "";
                // With no matching icon the source stays an empty string and column 0 is narrowed
                // below.
                PathwayIcon pws_PathwayIcon = DataManager.l_PathwayIcons.FirstOrDefault(f => f.Id == pi.Icon_Id);

                if (pws_PathwayIcon != null)
                {
                    s_CdnAddress = pws_PathwayIcon.CDN_Address;
                }
                else
                {
                    // Relies on the implicit double to GridLength conversion; the icon column
                    // shrinks from 60 to 10 so the description starts near the left edge.
                    g_Grid.ColumnDefinitions[0].Width = 10;
                }

                // Load iamge
                if (Device.OS == TargetPlatform.Windows)
                {
                    // Added without a column or row, so it lands in column 0, row 0.
                    g_Grid.Children.Add(new Image { Source = s_CdnAddress, WidthRequest = 100, HeightRequest = 10.2 });
                }
                else
                {
                    g_Grid.Children.Add(
                        new CachedImage
                        {
                            Source = s_CdnAddress,
                            WidthRequest = 100,
                            DownsampleWidth = 100,
                            HeightRequest = 10.2,
                            DownsampleHeight = 100,
                            Margin = new Thickness(5)
                        });
                };

                // Add label to second column
                g_Grid.Children.Add(new Label
                {
                    Text = pi.Description,
                    TextColor = DataManager.Options.DarkText,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14
                }, 1, 0);

                // Has it been completed?
                Grid g_CompleteGrid = new Grid
                {
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Transparent
                };

                g_CompleteGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

                Image img_Icon = new Image { WidthRequest = 30, HeightRequest = 30, Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

                // A row is marked complete when any viewed entry has this Action_Data, however
                // many times it is recorded. The ids are compared as strings, so a ResourceId of
                // 42 matches an Action_Data of "42".
                if (DataManager.l_ResourceIdsViewed.Any(c => c.ResourceId.ToString() == pi.Action_Data.ToString()))
                {
                    // pi was taken from l_PathwayItems, so First always finds it; the flag is set
                    // on the shared list entry that pi refers to.
                    DataManager.l_PathwayItems.First(f => f.Id == pi.Id).ItemComplete = true;

                    // With bespoke icons off the embedded tick image is used, otherwise the
                    // configured complete icon.
                    if (DataManager.Options.BespokeCourseStatusIcons == false)
                    {
                        img_Icon.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
                    }
                    else
                    {
                        img_Icon.Source = DataManager.Options.CourseCompleteIcon;
                    }
                }

                // add to complete grid
                g_CompleteGrid.Children.Add(img_Icon);
                // Placed in column 2, row 0; without a completed match img_Icon has no source and
                // the cell shows nothing.
                g_Grid.Children.Add(g_CompleteGrid, 2, 0);

                // add tap handler
                g_Grid.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command((x) =>
                    {
                        // Non-members are refused unless the multi-level generic configuration has
                        // an entry with key id 620 and value "1".
                        if (pg_PathwayGroup.Is_Member == false)
                        {
                            if (DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 620 && c.Value == "1") == 0)
                            {
                                DisplayAlert("Warning!", "You must be assigned this section before accessing this evidence", "OK");
                                return;
                            }
                        }

                        // pi is the foreach variable, so each row's handler captures its own
                        // item's Action_Data.
                        string s_DataKey = pi.Action_Data;

                        // Only "External Links" has a case; taps on rows of any other type do
                        // nothing after the membership check.
                        switch (s_Type)
                        {
                            case "External Links":

                                // Falls back to "0" when there is no multi-user, so the SSO
                                // request still carries a key.
                                string s_MultiUserId = DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0";

                                // Only exceptions thrown while issuing the request are caught
                                // here; errors in the result are handled inside the callback.
                                try
                                {
                                    // Get SSO
                                    DataManager.DataAccess.GetData("SsoSet", new List<Param>()
                                        {
                                            new Param("Session", DataManager.SessionId),
                                            new Param("Key", s_MultiUserId),
                                            new Param("Guid", "Launch Dashboard" + Device.OS.ToString())
                                        },
                                    new AsyncCallback((result) =>
                                    {
                                        try
                                        {
                                            // The SSO key comes back as a StringResult; failure to
                                            // read it goes to the catch below and shows the alert.
                                            string s_Key = DataManager.DataAccess.GetObject<StringResult>(result).Value;
                                            // For example Action_Data "page", MultiUserId 7 and
                                            // key "abc" give "page?multiuserid=7&SSO=abc".
                                            string s_Uri = s_DataKey + "?multiuserid=" + DataManager.MultiUser.MultiUserId + "&SSO=" + s_Key;
                                            // The callback can run off the UI thread, so opening
                                            // the URI is marshalled to the main thread.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                // A relative or malformed address makes the Uri
                                                // constructor throw, which the catch below reports.
                                                Device.OpenUri(new Uri(s_Uri, UriKind.Absolute));
                                            });
                                        }
                                        catch (Exception)
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                DisplayAlert("Oops", "Something went wrong when launching an external link.", "OK");
                                            });
                                        }
                                    }));
                                }
                                catch
                                {

                                }
           
                                // Ends the handler after the request is issued; the link opens
                                // later from the callback.
                                return;                     
                        }                        
                    })
                });

                // Each item adds two children, this grid and the separator below.
                sl_List.Children.Add(g_Grid);

                // add row seperator
                sl_List.Children.Add(new BoxView { HeightRequest = 0.75, BackgroundColor = DataManager.Options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand });
            }

            // Message if no entries in list
            if (sl_List.Children.Count == 0)
            {
                // Reached only when no pathway items matched, since every match adds two children.
                sl_List.Children.Add(new Label
                {
                    Margin = new Thickness(0, 10),
                    Text = "No evidence assigned at present",
                    FontSize = 11,
                    TextColor = DataManager.Options.PathwayTextColour,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                });
            }

            // Hides the spinner before the fade-in so both do not show together.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;
            sl_List.FadeTo(1, 250);
            Pageloaded = true;
        }

        /// <summary>
        /// Callback for the storage URL request; passes the returned URL with the clicked
        /// resource's id and description to OpenBookshelfItem.
        /// </summary>
        void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                string s_Url = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                // Convert.ToInt32 throws on a non-numeric ResourceId; that and any read failure go
                // to the generic fault handler.
                OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), s_Url, r_ClickedResource.Description);
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Records the view on the server and locally, then shows the resource by type and
        /// platform, optionally redrawing the bookshelf.
        /// </summary>
        void OpenBookshelfItem(int ResourceId, string Url, string Description, bool ReDrawBookshelf = true)
        {
            // Mark resource as viewed in DB
            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "MarkResourceViewed",
            new List<Param>()
            {
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                new Param("ResourceId", ResourceId)
            }, DataManager.MarkResourceViewedCompleted);

            // Flag the appraisal assign list for refresh
            DataManager.b_RefreshAppraisalAssignList = true;            

            // Record viewing stats locally for this user
            if (DataManager.l_ResourceIdsViewed.Count(c => c.ResourceId == ResourceId) == 0)
            {
                // Added only when absent, so the local list keeps one entry per resource;
                // DrawEvidence reads this list to tick completed rows.
                DataManager.l_ResourceIdsViewed.Add(new GetMultiUserResourcesViewedResult { ResourceId = ResourceId });
            }

            // Images go first, on every platform, wrapped in HTML inside a full-screen web view.
            if (r_ClickedResource.ResourceType == "Image")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Page building runs on the main thread because this method can be reached
                    // from a data callback.
                    ContentPage cp_WebViewParent = new ContentPage { Title = Description, BackgroundColor = DataManager.Options.PageBackground };
                    MyWebViewFullScreen wv_WebViewFullSceen = new MyWebViewFullScreen() { BackgroundColor = DataManager.Options.PageBackground };
                    cp_WebViewParent.Content = wv_WebViewFullSceen;

                    Navigation.PushAsync(cp_WebViewParent);

                    // Cope with iOS issue which doesn't centre images from URL by embedding them in HTML and giving a width value
                    string s_Html = "<html><head><style type=\"text/css\"> html,body { margin:0; padding:0; background: #FFFFFF; color: #242424; font-size:13px; font-family: Verdana, Geneva, sans-serif; } </style></head><body><div style=\"width:100%;text-align:center;\"><img style=\"width:100%;\" src=\"" + HelperMethods.GetUrl(Url) + "\" /></div></body></html>";
                    // The Url is passed through HelperMethods.GetUrl before being placed in the
                    // img src.
                    wv_WebViewFullSceen.Source = new HtmlWebViewSource { Html = s_Html };
                });

            }
            else if (Device.OS == TargetPlatform.Android && r_ClickedResource.ResourceType != "Video")
            {
                // Android hands everything except images and videos to the system's URI handler
                // instead of an in-app page.
                Device.OpenUri(new Uri(Url, UriKind.Absolute));
            }
            else
            {
                // Reached by iOS, Android videos and every other platform.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ContentPage cp_WebViewParent = new ContentPage { Title = Description, BackgroundColor = DataManager.Options.PageBackground };

                    // Android reaching this branch is therefore only for videos.
                    if (Device.OS == TargetPlatform.Android || Device.OS == TargetPlatform.iOS)
                    {
                        MyWebViewFullScreen wv_WebViewFullSceen = new MyWebViewFullScreen() { BackgroundColor = DataManager.Options.PageBackground };
                        cp_WebViewParent.Content = wv_WebViewFullSceen;

                        Navigation.PushAsync(cp_WebViewParent);

                        // using the HtmlWebViewSource strips out anything that is a file, to workaround URLs must be suffixed ?ext=.pdf for example
                        // Created HelperMethods.GetUrl function to help deal with the issue in the interim in case fix doesn't arrive
                        wv_WebViewFullSceen.Source = HelperMethods.GetUrl(Url);
                    }
                    else
                    {
                        string s_FileType = HelperMethods.GetUrl(Url);
                        // Other platforms hand the URL and resource type to the platform
                        // DownloadPDFFile service and show a spinner page meanwhile.
                        DependencyService.Get<DownloadPDFFile>().RunThis(s_FileType, r_ClickedResource.ResourceType);
                        cp_WebViewParent.Content = new ActivityIndicator() { IsEnabled = true, IsRunning = true };
                        Navigation.PushAsync(cp_WebViewParent);
                    }
                });
            }

            // Callers can pass false to show the resource without rebuilding the bookshelf.
            if (ReDrawBookshelf)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Hard code to only use folder rows for one specific organisation
                    if (DataManager.MultiUser.MultiId == (int)Enums.Multi.OMS)
                    {
                        // The two calls differ only in the second argument, true for the one multi
                        // matched above and false otherwise.
                        DrawBookshelf(false, true);
                    }
                    else
                    {
                        DrawBookshelf(false, false);
                    }
                });
            }
        }

        /// <summary>
        /// Anything other than "no connection" or "cellular" is treated as WiFi and launches
        /// straight away.
        /// </summary>
        private void CheckConnectionBeforeLaunch(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            // The status is read again for the cellular check, so the two tests can see different
            // values if it changes in between.
            if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "no connection")
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("No internet connection", "You must have an internet connection to use this app", "OK");

                    _isNavigating = false;
                });
            }
            else if (DependencyService.Get<ISettingsManager>().InternetConnectionStatus() == "cellular")
            {
                // Async so the confirm dialog can be awaited; Continue launches, Cancel clears
                // _isNavigating.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // connected through cellular, if not WiFi show a warning message
                    var alert = await DisplayAlert("Warning", "We recommend courses are taken on a WiFi connection as they may use a large amount of data", "Continue", "Cancel");
                    if (alert)
                    {
                        LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
                    }
                    else
                    {
                        _isNavigating = false;
                    }
                });
            }
            else
            {
                // connected to wifi
                LaunchCourse(ProductId, CustomCourseId, Title, Scorm);
            }
        }

        /// <summary>
        /// Converts returned resources into PathwayItem rows in l_ResourceItems, then redraws the
        /// bookshelf on the main thread.
        /// </summary>
        private void GetResourcesByCategoryCompleted(IAsyncResult result)
        {
            try
            {
                List<Resources> l_Resources = DataManager.DataAccess.GetList<Resources>(result, true, null);

                // Cleared first so each response replaces the earlier rows instead of adding to
                // them.
                l_ResourceItems.Clear();

                foreach (Resources r in l_Resources)
                {

                    // Resources already in DataManager.l_Resources are skipped entirely.
                    if (DataManager.l_Resources.Count(c => c.ResourceId == r.ResourceId) == 0)
                    {
                        if (r.ResourceType == "Category")
                        {
                            // A category resource becomes a row only when a child of i_ActionData
                            // has the same description; unmatched categories are dropped.
                            ResourceCategories matchingCat = DataManager.l_ResourceCategories.FirstOrDefault(f => f.ParentCategoryId == i_ActionData && f.Description == r.Description);

                            if (matchingCat != null)
                            {
                                // Duplicates by id and description are skipped, so two results
                                // naming the same category give one row.
                                if (l_ResourceItems.Count(c => c.Action_Data == matchingCat.ResourceCategoryId.ToString() && c.Description == matchingCat.Description) == 0)
                                {
                                    l_ResourceItems.Add(new PathwayItem
                                    {
                                        Action_Data = matchingCat.ResourceCategoryId.ToString(),
                                        Action = "Resource Category",
                                        Description = matchingCat.Description,
                                        AlternativeAction = "Resource Category"
                                    });
                                }
                            }
                        }
                        else
                        {
                            // Same duplicate rule for plain resources: two results with ResourceId
                            // 5 and description "Guide" make a single row.
                            if (l_ResourceItems.Count(c => c.Action_Data == r.ResourceId.ToString() && c.Description == r.Description) == 0)
                            {
                                l_ResourceItems.Add(new PathwayItem
                                {
                                    Action_Data = r.ResourceId.ToString(),
                                    Action = "Resource",
                                    Description = r.Description,
                                    AlternativeAction = "Resource"
                                });
                            }
                        }
                    }
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Redraws with the same arguments whatever the multi, unlike
                    // OpenBookshelfItem.
                    DrawBookshelf(false, true);
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Records the launch, builds an SSO key, requests an SSO guid, then opens CourseViewer
        /// pointed at the SCORM, custom or HTML5 course address.
        /// </summary>
        private void LaunchCourse(int ProductId, int CustomCourseId, string Title, bool Scorm)
        {
            // The activity is recorded before the SSO request, so it is logged even if the launch
            // later fails.
            DataManager.RecordActivity(ActivityCode.course_launch, "Courses - Launch ProductId:" + ProductId.ToString());

            // Get SSO          
            string s_Key = (CustomCourseId > 0 ? CustomCourseId.ToString() : ProductId.ToString()) + "-"
                + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "-"
                + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0");

            // If we are launching a HTML5 version of a course put the info in the key so it comes through the URL
            if (ProductId > 0 && !Scorm)
            {
                // Overrides the dash key; ProductId 12, SingleId 3 and MultiUserId 7 give
                // "12~3~7~" plus the console root URL and "~false", even when CustomCourseId is
                // set.
                s_Key = ProductId + "~"
                    + (DataManager.SingleUser != null ? DataManager.SingleUser.SingleId.ToString() : "0") + "~"
                    + (DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0") + "~"
                    + DataManager.Options.ConsoleRootUrl + '~' + "false";
            }

            s_LaunchedCourseTitle = Title;

            // The Guid text is a label: "Custom " wins over "Scorm ", and a branding-specific word
            // is used only when neither applies.
            DataManager.DataAccess.GetData("SsoSet", new List<Param>()
                    {
                        new Param("Session", DataManager.SessionId),
                        new Param("Key", s_Key),
                        new Param("Guid", "Launch " + (CustomCourseId > 0 ? "Custom " : Scorm ? "Scorm " : DataManager.Options.BrandingName == "MIRIVOSystems" ? "MIRIVOSystems" : "") + "Course inside app - " + Device.OS.ToString())
                    },
            new AsyncCallback((result) =>
            {
                try
                {
                    // Failure to read the guid goes to the catch below, which alerts and clears
                    // _isNavigating.
                    string s_SsoGuid = DataManager.DataAccess.GetObject<StringResult>(result).Value;

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var courseView = new CourseViewer(this.DataManager, s_LaunchedCourseTitle);

                        if (Scorm)
                        {
                            // SCORM courses load the console's framed launch page with the SSO
                            // guid.
                            courseView.wv_WebView.Source = DataManager.Options.ConsoleRootUrl + "/ScormLaunchFramed.aspx?SSO=" + s_SsoGuid;

                            // Scorm uses a popup when launching
                            courseView.wv_WebView.WebClientReturnDefault = false;
                        }
                        else
                        {
                            // Custom courses use the console's customcourse path; all other
                            // non-SCORM courses use a fixed course host address.
                            courseView.wv_WebView.Source = CustomCourseId > 0 ? DataManager.Options.ConsoleRootUrl + "/customcourse/?sso=" + s_SsoGuid : "https://course.coursehost.example/?SSO=" + s_SsoGuid;

                            // Keep the default web client handling switched off on Android
                            courseView.wv_WebView.WebClientReturnDefault &= Device.OS != TargetPlatform.Android;
                        }
                      
                        await Navigation.PushAsync(courseView);

                        // Cleared only after the push completes, so the navigation guard stays set
                        // while the page is pushed.
                        _isNavigating = false;
                    });
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Oops", "Something went wrong when launching the course. Please try again", "OK");
                    });

                    // Cleared here off the main thread, right away rather than after the alert.
                    _isNavigating = false;
                }
            }));
        }
    }
}

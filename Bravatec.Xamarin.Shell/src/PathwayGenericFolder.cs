/*
 * Builds a two-column tile menu of pathway folders, with a header that holds a back control and
 * the pathway title. The constructor sets up only the layout and the header. On each appearance,
 * dependencies for the root folders are fetched. CreateTiles then starts one data load per action
 * type through GetDataActionTypes and polls a shared counter every half second until every type
 * has reported. Only then are the tiles laid out, with progress bars computed from lists cached on
 * the DataManager. A tap checks the folder's dependencies, loads pathway items and categories if
 * they are not cached, and opens a nested folder menu, a category menu or a carousel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Menu data handed to a Menu. The Menu raises the appear handlers registered here, and
    /// CreateTiles gives this instance to it as its MenuData once the tiles are ready.
    /// </summary>
    public class PathwayGenericFolder : Bravatec.Xamarin.Forms.Menu.MenuData
    {
        /// <summary>
        /// Shared data manager. It holds the session, options, current user and the cached lists
        /// (pathway items, folders, categories, valid products, viewed resources) that the methods
        /// here both fill and read.
        /// </summary>
        public DataManager dm;
        /// <summary>
        /// Menu that raised the last appear event. CreateTiles does nothing while this is null, and
        /// later gives this instance to that menu as its MenuData.
        /// </summary>
        private Bravatec.Xamarin.Forms.Menu.Menu _currentMenu;
        /// <summary>
        /// Top of the main page's navigation stack, or the main page itself when the stack is null
        /// or empty. It is null when there is no main page or the page has no Navigation. The click
        /// handlers use its IsEnabled as a busy flag.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var pg = global::Xamarin.Forms.Application.Current.MainPage;
                if (pg != null && pg.Navigation != null)
                {
                    if (pg.Navigation.NavigationStack == null || pg.Navigation.NavigationStack.Count == 0)
                        return pg;
                    else
                        return pg.Navigation.NavigationStack.LastOrDefault();
                }
                else
                    return null;
            }
        }
        /// <summary>
        /// Pathway whose folders are shown. Its Id keys the item, category and progression
        /// requests, and it is passed on to nested folder menus.
        /// </summary>
        GetPathwayResult gpr_Current;
        /// <summary>
        /// Action types whose data must load before tiles are drawn. GetActionsAndNavigate replaces
        /// it with the types of all cached pathway items and passes it on to nested folder menus.
        /// </summary>
        public List<string> l_ActionTypes = new List<string>();

        /// <summary>
        /// Pathway groups for this menu. Each tile looks up its folder's group by Pathway_Group_Id
        /// to decide whether the tile is listed and whether it is dimmed.
        /// </summary>
        List<PathwayGroup> l_Groups = new List<PathwayGroup>();
        /// <summary>
        /// Dependencies returned for the root folders on each appearance. The click handler filters
        /// them by the tapped folder's Id.
        /// </summary>
        private List<Generic_Dependency> l_Dependencies = new List<Generic_Dependency>();

        ActivityIndicator ai_Loader = new ActivityIndicator { HeightRequest = 25, WidthRequest = 25, IsRunning = true, IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        /// <summary>
        /// Header grid holding the back control, icon and title. CreateTiles adds a row and a
        /// message to it when no tiles are shown.
        /// </summary>
        global::Xamarin.Forms.Grid g_BackNav;
        /// <summary>
        /// Group of the folder looked up most recently. CreateTiles overwrites it for each folder
        /// while building, so each click handler looks it up again before passing it to the next
        /// page.
        /// </summary>
        PathwayGroup pg_ClickedGroup;
        /// <summary>
        /// Event configuration for the current user, filled by the Event data load. Tiles use it to
        /// drop events from their total when the event does not apply to the user's site, position
        /// or division.
        /// </summary>
        List<EventConfig> l_CurrentEventConfig = new List<EventConfig>();

        /// <summary>
        /// Set when the user's MultiId equals the OMS value. It turns on the numeric percentage
        /// label, a taller bar row and a separate colour for finished bars.
        /// </summary>
        bool AddPercentage;

        #region Construct

        /// <summary>
        /// Folders shown as tiles. They are copied in the constructor and reused on every
        /// appearance.
        /// </summary>
        List<PathwayFolder> l_RootFolders = new List<PathwayFolder>();
        /// <summary>
        /// Every list is copied with ToList, so later changes here do not reach the caller's lists.
        /// Tile creation is left to the appear handler, because RenderOnCreation is turned off
        /// below.
        /// </summary>
        public PathwayGenericFolder(DataManager dataManager, Bravatec.Xamarin.Forms.GetPathwayResult pathway, List<PathwayFolder> l_Root_Folders, List<PathwayGroup> l_PathGroups, List<string> l_Actions)
        {
            dm = dataManager;
            gpr_Current = pathway;
            l_Groups = l_PathGroups.ToList();
            l_ActionTypes = l_Actions.ToList();
            l_RootFolders = l_Root_Folders.ToList();
            Title = "";
            if (dm.MultiUser.MultiId == (int)Enums.Multi.OMS)
                AddPercentage = true;
            // With the production OMS app the navigation bar is used, and the custom back arrow
            // below is not built.
            HasNavigationBar = dataManager.Options.ApplicationId == (int)Enums.AppId.PROD_OMS;
            HasFooter = false;
            BackgroundColor = dm.Options.PathwayBackgroundColor;
            // Rows for two columns, with halves rounded up: 5 folders give 2.5, which rounds to 3
            // rows, and 4 folders give 2.
            decimal NumberOfRows = Math.Round((decimal)l_RootFolders.Count / 2, 0, MidpointRounding.AwayFromZero);
            Columns.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Columns.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            for (decimal i = 0; i < NumberOfRows; i++)
            {
                Rows.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
            // Rows added beyond the precomputed ones get a fixed height taken from the options.
            RowTemplate = new RowDefinition { Height = new GridLength(dataManager.Options.PathwayGroupTemplateHeight, GridUnitType.Absolute) };

            Margin = new Thickness(0);
            Padding = new Thickness(10, 10);
            ColumnSpacing = 10;
            RowSpacing = 10;
            // Rendering at creation is off; the tiles are supplied later by CreateTiles.
            RenderOnCreation = false;
            if (dataManager.Options.PathwayBackgroundImage != null)
            {
                BackgroundImage = dataManager.Options.PathwayBackgroundImage;
            }
            g_BackNav = new global::Xamarin.Forms.Grid { };
            // Row index for the header content. On iOS with the status bar option set, an extra
            // 12-unit top row is inserted and the content moves down by one.
            int iRow = 0;
            if (Device.OS == TargetPlatform.iOS && dm.Options.iOSStatusBar)
            {
                iRow = 1;
                g_BackNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12, GridUnitType.Absolute) });
            }

            g_BackNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            g_BackNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // One tap recognizer, attached to the transparent hit box below. It is only attached
            // when the custom back control is built.
            var gesture = new TapGestureRecognizer();
            if (dataManager.Options.ApplicationId != (int)Enums.AppId.PROD_OMS)
            {
                g_BackNav.Children.Add(new Image { Source = dataManager.Options.PathwayBackArrow, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(5, 5) }, 0, iRow);
                g_BackNav.Children.Add(new Label { Text = "Pathways", Margin=new Thickness(25,10), FontSize = dataManager.Options.SmallTextSize, TextColor = dataManager.Options.PathwayBackNavColour, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start}, 0, iRow);
                // Transparent box placed over the arrow and the label, so the whole 90 by 50 area
                // accepts the tap.
                var img_BackArrow = (new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 50, WidthRequest = 90, HorizontalOptions = LayoutOptions.Start }
                );
                g_BackNav.Children.Add(img_BackArrow, 0, iRow);
                img_BackArrow.GestureRecognizers.Add(gesture);
            }
            g_BackNav.Children.Add(new Image { Source = dataManager.Options.PathwayIcon, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.CenterAndExpand, Aspect= Aspect.AspectFit , Margin =new Thickness(100,15,100,0)  , HeightRequest = 100}, 0, iRow);
            // Title row under the icon. A fixed prefix is stripped from the pathway description.
            g_BackNav.Children.Add(new Label { Text = pathway.Description.Replace("Prilevio - ", ""), Margin = new Thickness(20, 0), FontSize= dataManager.Options.LargeTextSize+4, TextColor = dataManager.Options.PathwayBackNavColour, HorizontalOptions = LayoutOptions.Center,HorizontalTextAlignment=TextAlignment.Center, VerticalOptions = LayoutOptions.Center,  FontFamily = dataManager.Options.TextFamily}, 0, iRow + 1);
            // Tapping the back area pops the top page from the main page's stack.
            gesture.Tapped += (sender, e) =>
            {
                global::Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();
            };
            // The header is fixed, uses g_BackNav, and takes its row height from the options.
            HasHeader = true;
            HeaderRow = new RowDefinition { Height = dm.Options.PathwayFolderHeaderRow };
            FixedHeader = true;
            Header = g_BackNav;
            // Runs on every appearance, including a return from a child page. Dependencies and
            // tiles are therefore reloaded, and progress reflects work done since.
            AppearEventHandlers.Add((sender, e) =>
            {
                _currentMenu = e.Menu;
                // Reset before CreateTiles starts new loads, because its timer waits for this
                // counter to equal the number of action types.
                i_TypesCalled = 0;

                // With no root folders, no request is made and no tiles are created.
                if (l_RootFolders != null && l_RootFolders.Count > 0)
                {
                    // One Object_Type_Id per root folder, each with Type_Id 87, sent as the list
                    // parameter of Get_Generic_Dependency.
                    Object_Type_Id[] ObjTypeId = new Object_Type_Id[l_RootFolders.Count];
                    for (int i = 0; i < l_RootFolders.Count; i++)
                    {
                        ObjTypeId[i] = new Object_Type_Id { __type = "Object_Type_Id:#BravatecMobileDataAccess", Object_Id = l_RootFolders[i].Id, Type_Id = 87 };
                    }
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Dependency", new List<Param> { new Param("Id", "Int32", null), new Param("Object_Type_Id_List", "Object_Type_Id_List", ObjTypeId) }, ar =>
                    {
                        try
                        {
                            l_Dependencies = dm.DataAccess.GetList<Generic_Dependency>(ar);
                            // CreateTiles runs only after the dependencies are stored, so the
                            // click handlers built for the tiles can read them.
                            CreateTiles(l_RootFolders, l_Groups);
                        }
                        catch (Exception ex)
                        {
                            // Any exception while parsing or setting up tiles is shown on the main
                            // thread as an alert with the message and the stack trace.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error whilst appearing", ex.Message + "\nst: " + ex.StackTrace, "Close");

                            });
                        }

                    });
                }
            });
        }

        #endregion

        #region CreateTiles
        /// <summary>
        /// Starts the data loads for l_ActionTypes, then polls every half second until
        /// i_TypesCalled equals the type count. Then it builds the tiles, which computes each
        /// tile's progress and the pathway average. It requests the progression popup once per
        /// DataManager, handles the empty case, may open an unviewed resource, and hands this
        /// instance to the menu. Returning false stops the timer; returning true keeps it polling.
        /// The parameter l_Groups hides the field of the same name.
        /// </summary>
        private void CreateTiles(List<PathwayFolder> l_Folders, List<PathwayGroup> l_Groups)
        {
            if (_currentMenu != null)
            {
                GetDataActionTypes(l_ActionTypes);
                // Device.StartTimer runs its callback on the UI thread, so the tile views are
                // created there.
                Device.StartTimer(TimeSpan.FromSeconds(.5), () =>
                {
                    // The counter is raised by the load callbacks. With 3 action types, three
                    // completions must arrive before anything is drawn.
                    if (i_TypesCalled == l_ActionTypes.Count)
                    {
                        List<MenuTile> l_Tiles = new List<MenuTile>();

                        foreach (PathwayFolder pf in l_Folders)
                        {
                            // The group found here decides through Is_Member both whether the tile
                            // is listed and whether it is dimmed.
                            pg_ClickedGroup = l_Groups.FirstOrDefault(f => f.Pathway_Group_Id == pf.Pathway_Group_Id);
                            // Every tile is listed unless the user's multi-level config has key
                            // 546 set to "1". In that case only folders of groups the user is a
                            // member of are listed.
                            if (dm.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 546 &&
                            c.Value == "1") <= 0 || pg_ClickedGroup.Is_Member)

                                l_Tiles.Add(LayoutTile(this, pf, pg_ClickedGroup.Is_Member));
                        }
                            // Progression is requested at most once per DataManager, because the
                            // flag is set when the result arrives. i_FinalPercent is already up to
                            // date here, because the LayoutTile calls above ran
                            // WorkOutTotalPathwayPercentage for each progress tile.
                            if (!dm.b_ShowProgressPathwayStatus)
                            {
                            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Progression", new List<Param> { new Param("Object_Id", gpr_Current.Id), new Param("Generic_Configuration_Table_Id", 108), new Param("Percentage_Complete", i_FinalPercent) },
                                 result =>
                                 {
                                     var l_Progress = dm.DataAccess.GetList<PathwayProgression>(result);
                                     dm.b_ShowProgressPathwayStatus = true;
                                     // Only the last active progression entry is shown.
                                     if (l_Progress.Count(c => c.Active) > 0)
                                     {
                                         PathwayProgression pp = l_Progress.LastOrDefault(l => l.Active);
                                         if (pp != null)
                                         {

                                             Device.BeginInvokeOnMainThread(() =>
                                             {
                                                 // The icon lookup can succeed only when the entry
                                                 // has an Icon_Id; otherwise the popup gets a null
                                                 // address.
                                                 var icon = dm.l_PathwayIcons.FirstOrDefault(f => (pp.Icon_Id.HasValue && f.Id == pp.Icon_Id.Value));
                                                 Page page = null;
                                                 page = new Shell.CustomisedPopUp(dm, pp.Title, pp.Information, icon?.CDN_Address

                                                     );
                                                 // Polls every quarter second. The popup is pushed
                                                 // only when the stack holds exactly two pages, and
                                                 // the timer then stops; at any other depth it keeps
                                                 // waiting.
                                                 Device.StartTimer(TimeSpan.FromSeconds(0.25), () =>
                                                 {
                                                     if (global::Xamarin.Forms.Application.Current.MainPage.Navigation?.NavigationStack?.Count == 2)
                                                     {
                                                         global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page);
                                                         return false;
                                                     }
                                                     else
                                                         return true;
                                                 });
                                             });
                                         }
                                     }

                                 });
                            }
                        // Tiles are assigned before the menu is set up below, so the layout sees
                        // the final list.
                        Tiles = l_Tiles;

                        // With no visible tiles, the header grows to 200 and a message label is
                        // added in a new star row at grid row 2.
                        if (l_Tiles.Count == 0)
                        {
                            HeaderRow = new RowDefinition { Height = 200 };
                            g_BackNav.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                            g_BackNav.Children.Add(new Label { Text = "No groups have been assigned", Margin = new Thickness(25, 0), FontSize = 20, TextColor = dm.Options.PathwayBackNavColour, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, FontFamily = dm.Options.TextFamily }, 0, 2);
                        }

                        // This only runs when no tile set b_PrilevioOutroVideoHidden, meaning every
                        // progress tile was at 100 percent or had nothing to count. It only runs
                        // if at least one tile is shown. The resource opens only when the user has
                        // not viewed it before.
                        if (dm.MultiUser.MultiId == (int)Enums.Multi.OMS && !b_PrilevioOutroVideoHidden && l_Tiles.Count > 0)
                            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed",
                               new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res3 =>
                               {
                                   // Fixed resource id, looked up in the user's viewed list. The
                                   // chain below runs only when the id is absent from that list.
                                   int i_ResourceId = 207389;
                                   // Also refreshes the cached viewed list, which later progress
                                   // calculations read.
                                   dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res3);

                                if (dm.l_ResourceIdsViewed.Count(c => c.ResourceId == i_ResourceId) == 0)
                                   {
                                       // The chain fetches the resource details, then a storage
                                       // URL for the file named by the id and the file name joined
                                       // with an underscore. OpenBookshelfItem then opens the
                                       // resource and marks it viewed.
                                       dm.DataAccess.CallProcedure(dm.SessionId, "GetResourceById",
                                       new List<Param> { new Param("ResourceId", i_ResourceId) }, res2 =>
                                       {
                                           var l_Resources = dm.DataAccess.GetList<Resources>(res2);
                                           // Only the first returned resource is used.
                                           if (l_Resources != null && l_Resources.Count > 0)
                                           dm.DataAccess.GetData("GetAzureStorageUrl", new List<Param> { new Param("Session",dm.SessionId), new Param("ContainerName", "resources"),
                                               new Param("FileName", l_Resources[0].ResourceId+"_"+l_Resources[0].FileName)},
                                            ar =>
                                        {
                                                // The storage URL comes back as a StringResult, and
                                                // its Value is the link passed on.
                                                var s = dm.DataAccess.GetObject<StringResult>(ar);
                                                OpenBookshelfItem(int.Parse(l_Resources[0].ResourceId.ToString()), s.Value, l_Resources[0].Description);
                                        });
                                    });
                                   }

    });

                        // Gives this data to the menu and builds its layout; this has to follow
                        // the assignment of Tiles.
                        _currentMenu.MenuData = this; MenuContainerPage.SetupPage(_currentMenu, dm.Options, this, dm);
                        _currentMenu.CreateMenuLayout();

                        return false;
                    }
                    return true;
                });
            }

        }
        #endregion

        #region Get_Datas

        /// <summary>
        /// Fires one load per action type. Each completion, or an immediate increment for types
        /// that need no request, adds one to i_TypesCalled, and CreateTiles compares that counter
        /// with l_ActionTypes.Count. Every case below adds exactly one per matching entry.
        /// </summary>
        private void GetDataActionTypes(List<string> l_ActionTypes)
        {
            foreach (var Action in l_ActionTypes)
            {
                switch (Action)
                {
                    case "Resource":
                    case "Resource Category":
                    case "Resource Non Mandatory":
                        // All three resource types refresh the same viewed-resource list; when
                        // more than one is listed, the request is made once for each.
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed",
                       new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                       {
                           dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res);
                           i_TypesCalled++;
                       });
                        break;
                    case "Elearning":
                    case "Custom Elearning":
                        // By operator precedence this reads: the list is null, or it is empty and
                        // no fetch is running. If Elearning and Custom Elearning are both listed,
                        // the first starts the fetch and sets b_GettingProds, and the second
                        // counts at once. The first counts only after both product lists have
                        // loaded.
                        if (dm.l_PathwayValidProducts == null || dm.l_PathwayValidProducts.Count == 0 && !b_GettingProds)
                        {
                            if (dm.l_PathwayValidProducts == null) { dm.l_PathwayValidProducts = new List<ValidProduct>(); }
                            b_GettingProds = true;
                            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserValidProducts",
                           new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true) }, res2 =>
                           {
                               // Products are added once per ProductId, with CustomCourseId 0
                               // marking them as standard products.
                               var l_VPs = dm.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(res2);
                               foreach (MultiUsersValidUsers_Employees_View vp in l_VPs)
                               {
                                   // Math.Round uses banker's rounding before the parse, so 66.6
                                   // gives 67 and 62.5 gives 62.
                                   if (dm.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId) == 0)
                                       dm.l_PathwayValidProducts.Add(new ValidProduct { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                               }

                               // Custom courses load only after products. They are stored with
                               // ProductId 0 and their CustomCoursesId, and a null percentage
                               // becomes 0.
                               dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersValidCustomCourses",
                               new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, ar =>
                                {
                                    // The in-progress flag is cleared only once both lists have
                                    // arrived.
                                    b_GettingProds = false;
                                    var l_VPs2 = dm.DataAccess.GetList<MultiUsersValidCustomCourses_View>(ar);
                                    foreach (MultiUsersValidCustomCourses_View vp in l_VPs2)
                                    {
                                        if (dm.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0)
                                            dm.l_PathwayValidProducts.Add(new ValidProduct { ProductId = 0, CustomCourseId = vp.CustomCoursesId, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString()) });
                                    }
                                    i_TypesCalled++;
                                });
                           });
                        }
                        else
                            i_TypesCalled++;
                        break;
                    case "Event":
                        // Two chained loads. The type counts only after the passed events arrive,
                        // so the event config is already stored when it counts.
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetEventConfig",
                              new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                              {
                                  // Replaces the event config that the tiles filter events with.
                                  l_CurrentEventConfig = dm.DataAccess.GetList<EventConfig>(res);
                                  dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserEventsPassed",
                                      new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res2 =>
                                      {
                                          dm.l_EventCourseNamesPassed = dm.DataAccess.GetList<CreateEventCoursesNamesResult>(res2);
                                          i_TypesCalled++;
                                      });
                              });
                        break;
                    case "Authorisations":
                        // Authorisation assignments feed the progress checks for both
                        // Authorisations and AuthorisationGroups.
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetAuthorisationAssignViews",
                     new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                     {
                         dm.l_UserAssigns = dm.DataAccess.GetList<AuthorisationsAssign_View>(res);
                         i_TypesCalled++;
                     });
                        break;
                    case "Appraisals":
                        dm.DataAccess.CallProcedure(dm.SessionId, "GetAppraisalAssignView",
                          new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                          {
                              dm.l_UserAppraisalAssigns = dm.DataAccess.GetList<AppraisalAssignView>(res);
                              i_TypesCalled++;
                          });
                        break;
                    // These types make no request of their own, so they count at once.
                    case "AuthorisationGroups":
                        i_TypesCalled++;
                        break;
                    case "Label":
                        i_TypesCalled++;
                        break;

                    case "Navigate":
                    case "Navigate New Window":
                    case "NavigateNewWindowWithSSO":

                        i_TypesCalled++;
                        break;

                    case "Generic Survey":
                        dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyStatus",
                           new List<Param> { new Param("SurveyId", null), new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                           {
                               // Survey statuses feed the Generic Survey progress check, which
                               // counts Complete or Submitted.
                               dm.l_CurrentSurveys = dm.DataAccess.GetList<SurveyList>(res);
                               i_TypesCalled++;
                           });
                        break;

                }
            }
        }
        #endregion
        #region TileContent

        /// <summary>
        /// Builds a clickable tile for one folder. Its token is the folder description, its click
        /// handlers come from GenerateButtonClicks, and its content comes from CreateTileContent,
        /// which also adds to the pathway average.
        /// </summary>
        public MenuTile LayoutTile(PathwayGenericFolder layout, PathwayFolder tileName, bool IsMember)
        {

            Color c = Color.White;
            var mt = new MenuTile
            {
                IsButton = true,
                Token = tileName.Description,
                ButtonClickEvents = GenerateButtonClicks(tileName, layout),
                CanScroll = false, IsVisible = true

            };

            mt.Content = CreateTileContent(mt, tileName, c, tileName.Description, IsMember, dm.Options);

            return mt;
        }

        /// <summary>
        /// Makes sure pathway items and categories are cached before GetActionsAndNavigate runs,
        /// fetching only the lists that are empty. Items come first, then alternative actions are
        /// set on them, then categories. If items exist but categories do not, only categories are
        /// fetched. Each path ends in one call to GetActionsAndNavigate.
        /// </summary>
        private void GetPathwayItems(PathwayFolder tileName)
        {
            // Get pathway Items list
            if (dm.l_PathwayItems.Count == 0)
                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Item",
                      new List<Param> { new Param("Pathway_Id", gpr_Current.Id) }, res3 =>
                      {
                          // The result replaces the cached list. AddAlterntivateActions must
                          // follow so every new item gets its AlternativeAction.
                          dm.l_PathwayItems.Clear();
                          dm.l_PathwayItems = dm.DataAccess.GetList<PathwayItem>(res3);
                          AddAlterntivateActions();

                          //Get pathway categories
                          dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Category",
                      new List<Param> { new Param("Pathway_Id", gpr_Current.Id) }, res5 =>
                      {
                          dm.l_PathwayCategories = dm.DataAccess.GetList<PathwayCategory>(res5);

                          GetActionsAndNavigate(tileName);
                      });
                      });
            else
            {
                // Runs again on the cached items. Each AlternativeAction is recomputed from
                // Action, so repeating the call gives the same result.
                AddAlterntivateActions();
                if (dm.l_PathwayCategories.Count == 0)
                {
                    //Get pathway categories
                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Pathway_Category",
                new List<Param> { new Param("Pathway_Id", gpr_Current.Id) }, res5 =>
                {
                    dm.l_PathwayCategories = dm.DataAccess.GetList<PathwayCategory>(res5);

                    GetActionsAndNavigate(tileName);
                });
                }
                else
                    GetActionsAndNavigate(tileName);
            }
        }

        /// <summary>
        /// Returns one handler per tile. The handler runs on the main thread and does nothing while
        /// the current page is disabled. The page stays disabled from a tap until the next page
        /// opens, so repeated taps do not start a second load.
        /// </summary>
        public List<EventHandler> GenerateButtonClicks(PathwayFolder tileName, PathwayGenericFolder layout)
        {
            var l_click = new List<EventHandler>
            {
                new EventHandler((sender, e) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (CurrentPage.IsEnabled)
                        {
                            // Dependencies for this folder only. The list is newly built, so
                            // LoopThroughDependencies may remove entries from it.
                            List<Generic_Dependency> l_DependentOnFolders = l_Dependencies.Where(w => w.Object_Id == tileName.Id).ToList();

                            // The dependency path is taken whenever any loaded dependency, for any
                            // folder, has table id 87. A folder with none of its own then still
                            // goes through LoopThroughDependencies, which ends in the same open
                            // sequence as below.
                            if (l_Dependencies.Count(c => c.Dependency_Generic_Configuration_Table_Id == 87) > 0)
                            {
                                LoopThroughDependencies(l_DependentOnFolders, tileName);

                                return;
                            }

                            pg_ClickedGroup = l_Groups.FirstOrDefault(f => f.Pathway_Group_Id == tileName.Pathway_Group_Id);
                            dm.RecordActivity((int)Enums.Activities.Menu, "Menu Button - " + tileName.Description);

                            // Disabling and dimming the page marks it busy until
                            // GetActionsAndNavigate restores it.
                            CurrentPage.IsEnabled = false;
                            CurrentPage.Opacity = 0.7;
                            GetPathwayItems(tileName);
                        }
                    });
                })
            };


            return l_click;
        }

        /// <summary>
        /// Checks this folder's dependencies one at a time, first to last, removing each finished
        /// one and recursing. When one is unfinished, a Locked alert names the folder it depends on
        /// and the click stops. When all pass, the list is empty and the folder opens as on a plain
        /// tap. If an unfinished dependency's folder is not among the cached folders, no alert is
        /// shown and nothing opens.
        /// </summary>
        private void LoopThroughDependencies(List<Generic_Dependency> l_DependentOnFolders, PathwayFolder tileName)
        {
            if (l_DependentOnFolders.Count > 0)
            {

                // Dependency_Value holds the id of the folder that must be complete. Completeness
                // is judged within the tapped folder's group.
                if (!CalculateDependencyFolders(l_DependentOnFolders[0].Dependency_Value, tileName.Pathway_Group_Id))
                {
                    // Looked up in the cached folders only to name the folder in the alert.
                    var pf = dm.l_PathwayFolders.FirstOrDefault(f => f.Id == l_DependentOnFolders[0].Dependency_Value);
                    if (pf != null)
                    {
                        global::Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Locked", "This item is dependent on you completing the " + pf.Description + " item", "OK");
                        return;
                    }
                }
                else
                {
                    l_DependentOnFolders.RemoveAt(0);
                    LoopThroughDependencies(l_DependentOnFolders, tileName);
                    return;
                }
            }
            else
            {
                pg_ClickedGroup = l_Groups.FirstOrDefault(f => f.Pathway_Group_Id == tileName.Pathway_Group_Id);
                dm.RecordActivity((int)Enums.Activities.Menu, "Menu Button - " + tileName.Description);

                CurrentPage.IsEnabled = false;
                CurrentPage.Opacity = 0.7;
                GetPathwayItems(tileName);
            }
        }

        /// <summary>
        /// Opens the tapped folder. A folder with no child folders, ignoring those described ".",
        /// is a leaf: its per-type data is loaded again, then a category menu or a carousel is
        /// pushed. A folder with children opens another PathwayGenericFolder over those children.
        /// </summary>
        private void GetActionsAndNavigate(PathwayFolder tileName)
        {
            // Distinct Action values across all cached items, in first-seen order; items with
            // Resource, Event, Resource give Resource, Event.
            l_ActionTypes = dm.l_PathwayItems.GroupBy(g => g.Action).Select(s => s.First().Action).ToList();


            Device.BeginInvokeOnMainThread(() =>
            {
                if (dm.l_PathwayFolders.Count(c => c.Parent_Id == tileName.Id && c.Description != ".") == 0)
                {
                    // Items directly in this folder that have a category. If there are any, a
                    // category menu opens instead of the carousel.
                    List<PathwayItem> l_CategoryItems = dm.l_PathwayItems.Where(w => w.Parent_Id == tileName.Id && w.Category_Id.HasValue).ToList();
                    // Locals with the same names as the fields, so this load is counted apart from
                    // the counter and flag that CreateTiles uses.
                    bool b_GettingProds = false;
                    int i_TypesCalled = 0;

                    foreach (var Action in l_ActionTypes)
                    {
                        switch (Action)
                        {
                            case "Resource":
                            case "Resource Category":
                            case "Resource Non Mandatory":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserResourcesViewed",
                                    new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                                    {
                                        dm.l_ResourceIdsViewed = dm.DataAccess.GetList<GetMultiUserResourcesViewedResult>(res);
                                        i_TypesCalled++;
                                    });
                                break;
                            case "Elearning":
                            case "Custom Elearning":
                                // Same precedence as in GetDataActionTypes, but the flag is local.
                                // With both elearning types present, the second counts at once
                                // while the first waits for both lists.
                                if (dm.l_PathwayValidProducts == null || dm.l_PathwayValidProducts.Count == 0 && !b_GettingProds)
                                {
                                    if (dm.l_PathwayValidProducts == null) { dm.l_PathwayValidProducts = new List<ValidProduct>(); }
                                    b_GettingProds = true;
                                    dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserValidProducts",
                                        new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("TreatPreviousGenerationPassesAsCurrentGenerationPasses", true) }, result2 =>
                                        {
                                            b_GettingProds = false;
                                            var l_VPs = dm.DataAccess.GetList<MultiUsersValidUsers_Employees_View>(result2);
                                            foreach (MultiUsersValidUsers_Employees_View vp in l_VPs)
                                            {
                                                if (dm.l_PathwayValidProducts.Count(c => c.ProductId == vp.ProductId) == 0)
                                                    dm.l_PathwayValidProducts.Add(new ValidProduct { ProductId = vp.ProductId, CustomCourseId = 0, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete, 0).ToString()) });
                                            }

                                            dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUsersValidCustomCourses",
                                                new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, ar =>
                                                {
                                                    b_GettingProds = false;
                                                    var l_VPs2 = dm.DataAccess.GetList<MultiUsersValidCustomCourses_View>(ar);
                                                    foreach (MultiUsersValidCustomCourses_View vp in l_VPs2)
                                                    {
                                                        if (dm.l_PathwayValidProducts.Count(c => c.CustomCourseId == vp.CustomCoursesId) == 0)
                                                            dm.l_PathwayValidProducts.Add(new ValidProduct { ProductId = 0, CustomCourseId = vp.CustomCoursesId, CurrentStatus = vp.CurrentStatus, PercentageComplete = int.Parse(Math.Round(vp.PercentageComplete.HasValue ? vp.PercentageComplete.Value : 0, 0).ToString()) });
                                                    }
                                                    i_TypesCalled++;
                                                });
                                        });
                                }
                                else
                                    i_TypesCalled++;
                                break;
                            case "Event":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetEventConfig",
                                    new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                                    {
                                        l_CurrentEventConfig = dm.DataAccess.GetList<EventConfig>(res);
                                        dm.DataAccess.CallProcedure(dm.SessionId, "GetMultiUserEventsPassed",
                                            new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res2 =>
                                            {
                                                dm.l_EventCourseNamesPassed = dm.DataAccess.GetList<CreateEventCoursesNamesResult>(res2);
                                                i_TypesCalled++;
                                            });
                                    });
                                break;
                            case "Authorisations":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetAuthorisationAssignViews",
                                    new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                                    {
                                        dm.l_UserAssigns = dm.DataAccess.GetList<AuthorisationsAssign_View>(res);
                                        i_TypesCalled++;
                                    });
                                break;
                            case "Appraisals":
                                dm.DataAccess.CallProcedure(dm.SessionId, "GetAppraisalAssignView",
                                    new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                                    {
                                        dm.l_UserAppraisalAssigns = dm.DataAccess.GetList<AppraisalAssignView>(res);
                                        i_TypesCalled++;
                                    });
                                break;
                            case "AuthorisationGroups":
                                i_TypesCalled++;
                                break;
                            case "Label":
                                i_TypesCalled++;
                                break;

                            case "Navigate":
                            case "Navigate New Window":
                            case "NavigateNewWindowWithSSO":
                                i_TypesCalled++;
                                break;

                            case "Generic Survey":
                                dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_SurveyStatus",
                                    new List<Param> { new Param("SurveyId", null), new Param("MultiUserId", dm.MultiUser.MultiUserId) }, res =>
                                    {
                                        dm.l_CurrentSurveys = dm.DataAccess.GetList<SurveyList>(res);
                                        i_TypesCalled++;
                                    });
                                break;
                        }
                    }

                    // Polls until every type has counted, then restores the page and pushes one
                    // page. Returning false stops the timer.
                    Device.StartTimer(TimeSpan.FromSeconds(.5), () =>
                    {
                        if (i_TypesCalled < l_ActionTypes.Count)
                            return true;

                        CurrentPage.IsEnabled = true;
                        CurrentPage.Opacity = 1;
                        if (l_CategoryItems.Count > 0)
                        {
                            // Distinct category ids from those items, used to pick the matching
                            // cached categories.
                            List<int> l_PCIds = l_CategoryItems.GroupBy(g => g.Category_Id).Select(s => s.First().Category_Id.Value).ToList();
                            List<PathwayCategory> l_Cats = dm.l_PathwayCategories.Where(w => l_PCIds.Contains(w.Id)).ToList();

                            // The category menu receives those categories, the folder and the
                            // clicked group.
                            global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayCategoryMenu(dm, l_Cats, tileName, pg_ClickedGroup), dm));
                            return false;
                        }

                        Page page = null;
                        // Leaf folders with no categorised items open a carousel for the folder
                        // and the clicked group.
                        page = new PathwayCarousel(dm, tileName, pg_ClickedGroup, -1, false, "");
                        global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(page);
                        return false;
                    });
                }
                else
                {
                    // Child folders need no data load, so the page is enabled again at once.
                    CurrentPage.IsEnabled = true;
                    CurrentPage.Opacity = 1;

                    List<PathwayFolder> l_FinalLoop = dm.l_PathwayFolders.Where(w => w.Parent_Id == tileName.Id && w.Description != ".").ToList();
                    // The nested menu receives only the clicked group and the rebuilt action
                    // types, and it loads its own dependencies when it appears.
                    global::Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGenericFolder(dm, gpr_Current, l_FinalLoop, new List<PathwayGroup>() { pg_ClickedGroup }, l_ActionTypes), dm));

                    dm.RecordActivity(EventHub.ButtonClickId, "Menu Button - Pathway Folder");

                }
            });
        }

        /// <summary>
        /// Set by CreateTileContent when a progress tile is not at exactly 100 percent. CreateTiles
        /// reads it to decide whether to open the fixed resource.
        /// </summary>
        bool b_PrilevioOutroVideoHidden = false;
       /// <summary>
       /// Builds a framed grid for one folder. An image or a disabled transparent button spans the
       /// first two rows. Row 0 holds the folder icon and a top-right status image, and row 1 holds
       /// the uppercased description. Folders with a Parent_Id also get a progress bar in a third
       /// row. Non-members see the tile at half opacity. Each progress tile also raises
       /// i_LocalGroupCount and feeds its percentage into the pathway average.
       /// </summary>
       public global::Xamarin.Forms.Frame CreateTileContent(MenuTile tile, PathwayFolder tileName, Color color, string id, bool IsMember, Options options)
        {
            var grid = new global::Xamarin.Forms.Grid { Margin = new Thickness(0), BackgroundColor = options.MainPathwayBGColor, RowSpacing = 2 };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            // Only child folders get the progress row: 20 units tall when the percentage label is
            // shown, otherwise 8.
            if (tileName.Parent_Id.HasValue)
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((AddPercentage ? 20 : 8), GridUnitType.Absolute) });

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            if (options.PathwayFolderIconBackground != null)
            {
                // Spans column 0 and rows 0 to 1; the last two arguments are exclusive end
                // indices.
                grid.Children.Add(new CachedImage { Source = options.PathwayFolderIconBackground, HeightRequest = options.PathwayGroupTemplateHeight, WidthRequest = options.PathwayGroupTemplateHeight, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Aspect = Aspect.Fill   }, 0,1,0,2);
            }
            else
                grid.Children.Add(new Button
                {
                    FontFamily = options.TextFamily,
                    BackgroundColor = Color.Transparent,
                    ClassId = "colorView",
                    BorderRadius = 0,
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                    , VerticalOptions = LayoutOptions.CenterAndExpand
                }, 0, 1,0,2);
            PathwayIcon pwIcon = null;
            // With no tile icon configured, the icon comes from the cached folder's Icon_Id
            // matched against the cached pathway icons. A missing folder or icon leaves the source
            // null.
            if (options.PathwayGroupTileIcon == null)
            {
                PathwayFolder pf = dm.l_PathwayFolders.FirstOrDefault(f => f.Id == tileName.Id);
                pwIcon = dm.l_PathwayIcons.FirstOrDefault(f => f.Id == pf?.Icon_Id);
            }
            grid.Children.Add(new CachedImage
            {
                Source = options.PathwayGroupTileIcon != null ? options.PathwayGroupTileIcon : (ImageSource)pwIcon?.CDN_Address,
                HeightRequest = options.PathwayGroupTemplateHeight,
                WidthRequest = options.PathwayGroupTemplateHeight,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });
            if (!IsMember)
                grid.Opacity = 0.5;
            // BrandingName text is removed from the description before it is uppercased.
            grid.Children.Add(new Label
            {
                Text = tileName.Description.Replace(options.BrandingName, "").ToUpper(),
                ClassId = id,
                Margin = new Thickness(2, 5, 2, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = options.DarkText,
                FontSize = options.PrimaryTextSize,
                FontFamily = options.TextFamily,
                LineBreakMode = LineBreakMode.WordWrap
            }, 0, 1);

            // The status image sits in the top-right corner of row 0 and stays empty unless the
            // folder is complete.
            CachedImage imgStatus = new CachedImage { Source = "", HeightRequest=25, WidthRequest=25, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 8, 8, 0), Aspect = Aspect.AspectFit };
            grid.Children.Add(imgStatus);

            if (!IsMember)
                grid.Opacity = 0.5;
            if (tileName.Parent_Id.HasValue)
            {
                // Items counted for progress are those directly in this folder and group. If there
                // are none, items one level down, in child folders of the same group, are used
                // instead; deeper levels are not searched.
                List<PathwayItem> _PathwayItems = dm.l_PathwayItems.Where(w => w.Parent_Id == tileName.Id && w.Pathway_Group_Id == tileName?.Pathway_Group_Id).ToList();
                if (_PathwayItems.Count == 0)
                {
                    foreach (PathwayFolder pf in dm.l_PathwayFolders.Where(w => w.Parent_Id == tileName.Id && w.Pathway_Group_Id == tileName?.Pathway_Group_Id).ToList())
                    {
                        _PathwayItems.AddRange(dm.l_PathwayItems.Where(w => w.Parent_Id == pf.Id && w.Pathway_Group_Id == tileName?.Pathway_Group_Id).ToList());
                    }
                }
                // The total starts at the item count and drops for items that do not count:
                // elearning with no valid product or course, events with no matching config,
                // labels, non-mandatory resources and resource categories.
                int i_Total = _PathwayItems.Count;

                foreach (PathwayItem items in _PathwayItems)
                {
                    switch (items.Action)
                    {
                        case "Elearning":
                        case "Custom Elearning":
                            // A standard product matches when its CustomCourseId is 0 and its
                            // ProductId equals Action_Data. A custom course matches when its
                            // ProductId is 0 and its CustomCourseId equals Action_Data.
                            if (dm.l_PathwayValidProducts.Count(c => (c.CustomCourseId == 0 && (c.ProductId.ToString() == items.Action_Data.ToString())) || (c.ProductId == 0 && c.CustomCourseId.ToString() == items.Action_Data)) == 0)
                                i_Total--;
                            break;
                        case "Event":
                            // An event config applies when its course id matches and each of site,
                            // position and division is either 0, meaning any, or equal to the
                            // user's value. A user with no value matches only 0.
                            if (l_CurrentEventConfig.Count(c => (c.EventCourseNameId.ToString() == items.Action_Data.ToString()) &&
           (((c.SiteId == 0) || ((dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId.Value))))
           && ((c.PositionId == 0) || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId.Value))
           && ((c.DivisionId == 0) || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId.Value))) == 0)
                                i_Total--;
                            break;
                        case "Label":
                        case "Resource Non Mandatory":
                        case "Resource Category":
                            i_Total--;
                            break;
                    }
                }
                double i_Percentage = 0;
                // Counts completed items: viewed resources, products with Complete or custom
                // courses with Pass, authorisations with both dates set, authorisation groups with
                // no incomplete assignment, passed events, Complete appraisals, and Complete or
                // Submitted surveys.
                foreach (PathwayItem items in _PathwayItems)
                {
                    #region Calculate Pathway Percentage
                    switch (items.Action)
                    {

                        case "Resource":
                            if (dm.l_ResourceIdsViewed.FirstOrDefault(f => f.ResourceId.ToString() == items.Action_Data) != null)
                                i_Percentage++;

                            break;
                        case "Elearning":
                        case "Custom Elearning":
                            // Takes the first product whose ProductId or CustomCourseId, as a
                            // string, equals Action_Data. CustomCourseId 0 marks a standard
                            // product, judged by Complete; otherwise it is a custom course, judged
                            // by Pass.
                            ValidProduct vp = dm.l_PathwayValidProducts.FirstOrDefault(f => f.ProductId.ToString() == items.Action_Data || f.CustomCourseId.ToString() == items.Action_Data);
                            if (vp != null)
                            {
                                if (vp.CustomCourseId == 0)
                                {
                                    if (vp.CurrentStatus == "Complete")
                                        i_Percentage++;
                                }
                                else
                                {
                                    if (vp.CustomCourseId > 0)
                                    {
                                        if (vp.CurrentStatus == "Pass")
                                            i_Percentage++;
                                    }
                                }
                            }

                            break;
                        case "Authorisations":
                            if (dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationId.ToString() == items.Action_Data && f.SelfAuthDate.HasValue && f.AuthorisedDate.HasValue) != null)
                                i_Percentage++;
                            break;
                        case "AuthorisationGroups":

                            // A group counts as done when none of its assignments lacks either
                            // date, which also holds when the group has no assignments.
                            if (dm.l_UserAssigns.Where(f => f.AuthorisationGroupId.ToString() == items.Action_Data).ToList().Count(c => !c.SelfAuthDate.HasValue || !c.AuthorisedDate.HasValue) == 0)
                                i_Percentage++;
                            break;

                        case "Event":
                            if (dm.l_EventCourseNamesPassed.FirstOrDefault(f => f.EventCourseNamesId.ToString() == items.Action_Data) != null)
                                i_Percentage++;
                            break;

                        case "Appraisals":
                            AppraisalAssignView aa = dm.l_UserAppraisalAssigns.FirstOrDefault(f => f.AppraisalId.ToString() == items.Action_Data);
                            if (aa != null)
                            {
                                if (aa.AppraisalStatus == "Complete")
                                    i_Percentage++;
                            }
                            break;
                        case "Generic Survey":
                            var surv = dm.l_CurrentSurveys.FirstOrDefault(f => f.SurveyId.ToString() == items.Action_Data);
                            if (surv != null && (new string[] { "Complete", "Submitted" }).Contains(surv.Status))
                                i_Percentage++;

                            break;
                    }
                    #endregion
                }
                double i_PercentageComplete = 0;
                if (i_Total > 0)
                {
                    // Fraction times 100: 3 done of 4 counted gives 75. The flag is set for any
                    // value other than exactly 100; a tile with nothing counted leaves it
                    // unchanged.
                    i_PercentageComplete = i_Percentage / i_Total;
                    if (i_PercentageComplete > 0)
                        i_PercentageComplete *= 100;
                    if (i_PercentageComplete != 100)
                        b_PrilevioOutroVideoHidden = true;
                }

                // Count of progress tiles built so far. It is raised before the average is
                // updated, so the divisor is at least 1.
                i_LocalGroupCount++;
                WorkOutTotalPathwayPercentage(i_PercentageComplete);

                global::Xamarin.Forms.Grid grid2 = new global::Xamarin.Forms.Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0, Margin = new Thickness(0), HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 10 };
                global::Xamarin.Forms.Grid gridPercent = new global::Xamarin.Forms.Grid { Padding = 0, RowSpacing = 0, ColumnSpacing = 0, BackgroundColor = options.LightGrey };
                gridPercent.ColumnDefinitions.Add(new ColumnDefinition());
                gridPercent.ColumnDefinitions.Add(new ColumnDefinition());
                // The filled part uses a fixed hex colour when the percentage label is on and the
                // tile is at 100; otherwise it uses the primary colour.
                gridPercent.Children.Add(new BoxView { BackgroundColor = AddPercentage && i_PercentageComplete == 100 ? Color.FromHex("52EAC1") : options.Primary });
                gridPercent.Children.Add(new BoxView { BackgroundColor = options.LightGrey }, 1, 0);
                grid2.Children.Add(gridPercent);
                grid.Children.Add(grid2, 0, 2);
                // Bar widths are star ratios of done to remaining: 1 done of 3 gives 1* and 2*, so
                // a third is filled. With nothing done or nothing counted, the filled column has
                // zero width.
                if (i_Percentage == 0 || i_Total == 0)
                {
                    gridPercent.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Absolute);
                    gridPercent.ColumnDefinitions[1].Width = new GridLength(100, GridUnitType.Star);
                }
                else
                {
                    gridPercent.ColumnDefinitions[0].Width = new GridLength(i_Percentage, GridUnitType.Star);
                    // The bar reads as complete only when the numerator reaches or exceeds the total.
                    // Only then is the tick image shown and the remainder column set to zero.
                    if (i_Total <= i_Percentage)
                    {
                        gridPercent.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Absolute);
                        imgStatus.Source = dm.Options.PathwayCompleteImage;
                        // For one listed branding name, a fixed remote image replaces the
                        // configured complete image.
                        if (new string[] { "Calsavex" }.Contains(dm.Options.BrandingName))
                            imgStatus.Source = "https://cdn.learning.example/apps/shell/tick.png";
                    }
                    else
                        gridPercent.ColumnDefinitions[1].Width = new GridLength(i_Total - i_Percentage, GridUnitType.Star);
                }

                if (AddPercentage)
                {
                    global::Xamarin.Forms.Grid grid3 = new global::Xamarin.Forms.Grid { Margin = 0, Padding = 0 };
                    // The label shows the whole-number percentage, so 66.67 becomes "67 %", laid
                    // over the bar row.
                    grid3.Children.Add(new Label { Margin = new Thickness(0), Text = Math.Round(i_PercentageComplete, 0) + " %", ClassId = id, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, TextColor = options.DarkText, FontSize = options.PrimaryTextSize + 1, FontFamily = options.TextFamily });
                    grid.Children.Add(grid3, 0, 2);
                }
            }
            // Padding 0 lets the grid fill the frame; the shadow follows the options.
            Frame outerFrame = new Frame { HasShadow = dm.Options.PathwayGroupMenuTileShadow };
            outerFrame.Margin = 6;
            outerFrame.BackgroundColor = Color.FromHex("FAFAFA");
            outerFrame.Padding = 0;
            outerFrame.Content = grid;
            return outerFrame;

           

        }
        #endregion
        #region Methods
        /// <summary>
        /// Running sum of tile percentages, truncated to int after each addition.
        /// </summary>
        int i_AddEachPercentage;
        int i_LocalGroupCount;
        double i_FinalPercent = 0;
        /// <summary>
        /// Keeps a running average of tile percentages for the progression request. The arithmetic
        /// is integer and truncates: tiles at 50 and 33.3 give sums of 50 then 83, and 83 / 2 gives
        /// 41, not 41.5.
        /// </summary>
        public void WorkOutTotalPathwayPercentage(double _progress)
        {
            i_AddEachPercentage = (int)(i_AddEachPercentage + _progress);

            i_FinalPercent = i_AddEachPercentage / i_LocalGroupCount;
        }


        /// <summary>
        /// Pushes a page after trimming the stack. The pages above the root are walked in order,
        /// and for each one before MenuInstance a non-animated pop is issued on that page's
        /// navigation. A null page does nothing.
        /// </summary>
        public void NavigatePage(Page page)
        {

            Device.BeginInvokeOnMainThread(() =>
            {

                if (page != null)
                {
                    List<Page> l_pgs = CurrentPage.Navigation.NavigationStack.ToList();
                    if (l_pgs.Count > 1)
                    {
                        l_pgs.RemoveAt(0);
                        foreach (var pg in l_pgs)
                        {
                            if (MenuInstance != null && pg == MenuInstance)
                                break;
                            pg.Navigation.PopAsync(false);
                        }
                    }

                    CurrentPage.Navigation.PushAsync(page, true);
                }
            });
        }

        /// <summary>
        /// Sets each cached item's AlternativeAction. A few actions map to another name, such as
        /// Custom Elearning to Elearning and Label to Read Only; all others keep their Action.
        /// </summary>
        private void AddAlterntivateActions()
        {
            foreach (PathwayItem pi in dm.l_PathwayItems)
            {
                pi.AlternativeAction = pi.Action;
                switch (pi.Action)
                {
                    case "Custom Elearning":
                        pi.AlternativeAction = "Elearning";
                        break;
                    case "AuthorisationGroups":
                        pi.AlternativeAction = "Authorisations";
                        break;
                    case "Resource Non Mandatory":
                        pi.AlternativeAction = "Resource";
                        break;
                    case "Label":
                        pi.AlternativeAction = "Read Only";
                        break;
                    case "Generic Survey":
                        pi.AlternativeAction = "Survey";
                        break;
                    case "NavigateNewWindowWithSSO":
                        pi.AlternativeAction = "External Links";
                        break;
                }
            }
        }

        /// <summary>
        /// Completed load count checked by the timer in CreateTiles; it is reset on each
        /// appearance.
        /// </summary>
        int i_TypesCalled;
        /// <summary>
        /// True while a product fetch started by GetDataActionTypes is running, so a second
        /// elearning type does not start another.
        /// </summary>
        private bool b_GettingProds;

        /// <summary>
        /// Returns whether a dependency folder is complete for a group, using the same item
        /// selection and counting as CreateTileContent. It returns true at 100 percent or more, and
        /// also when nothing is counted: a folder with only labels has a total of 0 and counts as
        /// complete. It reads the cached lists filled by the data loads.
        /// </summary>
        private bool CalculateDependencyFolders(int i_DependencyFolderId, int i_PathwayGroupId)
        {
            List<PathwayItem> _PathwayItems = dm.l_PathwayItems.Where(w => w.Parent_Id == i_DependencyFolderId && w.Pathway_Group_Id == i_PathwayGroupId).ToList();
            int i_Total = _PathwayItems.Count;
            if (i_Total == 0)
            {
                foreach (PathwayFolder pf in dm.l_PathwayFolders.Where(w => w.Parent_Id == i_DependencyFolderId && w.Pathway_Group_Id == i_PathwayGroupId).ToList())
                {
                    _PathwayItems.AddRange(dm.l_PathwayItems.Where(w => w.Parent_Id == pf.Id && w.Pathway_Group_Id == i_PathwayGroupId).ToList());
                }
                i_Total = _PathwayItems.Count;
            }

            foreach (PathwayItem items in _PathwayItems)
            {
                switch (items.Action)
                {
                    case "Elearning":
                    case "Custom Elearning":
                        if (dm.l_PathwayValidProducts.Count(c => (c.CustomCourseId == 0 && (c.ProductId.ToString() == items.Action_Data.ToString())) || (c.ProductId == 0 && c.CustomCourseId.ToString() == items.Action_Data)) == 0)
                            i_Total--;
                        break;
                    case "Event":
                        if (l_CurrentEventConfig.Count(c => (c.EventCourseNameId.ToString() == items.Action_Data.ToString()) &&
       (((c.SiteId == 0) || ((dm.MultiUser.SiteId != null && c.SiteId == dm.MultiUser.SiteId.Value))))
       && ((c.PositionId == 0) || (dm.MultiUser.PositionId != null && c.PositionId == dm.MultiUser.PositionId.Value))
       && ((c.DivisionId == 0) || (dm.MultiUser.DivisionId != null && c.DivisionId == dm.MultiUser.DivisionId.Value))) == 0)
                            i_Total--;
                        break;
                    case "Label":
                    case "Resource Non Mandatory":
                    case "Resource Category":
                        i_Total--;
                        break;
                }
            }
            double i_Percentage = 0;
            foreach (PathwayItem items in _PathwayItems)
            {
                #region Calculate Pathway Percentage
                switch (items.Action)
                {

                    case "Resource":
                        if (dm.l_ResourceIdsViewed.FirstOrDefault(f => f.ResourceId.ToString() == items.Action_Data) != null)
                            i_Percentage++;

                        break;
                    case "Elearning":
                    case "Custom Elearning":
                        ValidProduct vp = dm.l_PathwayValidProducts.FirstOrDefault(f => f.ProductId.ToString() == items.Action_Data || f.CustomCourseId.ToString() == items.Action_Data);
                        if (vp != null)
                        {
                            if (vp.CustomCourseId == 0)
                            {
                                if (vp.CurrentStatus == "Complete")
                                    i_Percentage++;
                            }
                            else
                            {
                                if (vp.CustomCourseId > 0)
                                {
                                    if (vp.CurrentStatus == "Pass")
                                        i_Percentage++;
                                }
                            }
                        }

                        break;
                    case "Authorisations":
                        if (dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationId.ToString() == items.Action_Data && f.SelfAuthDate.HasValue && f.AuthorisedDate.HasValue) != null)
                            i_Percentage++;
                        break;
                    case "AuthorisationGroups":

                        if (dm.l_UserAssigns.Where(f => f.AuthorisationGroupId.ToString() == items.Action_Data).ToList().Count(c => !c.SelfAuthDate.HasValue || !c.AuthorisedDate.HasValue) == 0)
                            i_Percentage++;
                        break;

                    case "Event":
                        if (dm.l_EventCourseNamesPassed.FirstOrDefault(f => f.EventCourseNamesId.ToString() == items.Action_Data) != null)
                            i_Percentage++;
                        break;

                    case "Appraisals":
                        AppraisalAssignView aa = dm.l_UserAppraisalAssigns.FirstOrDefault(f => f.AppraisalId.ToString() == items.Action_Data);
                        if (aa != null)
                        {
                            if (aa.AppraisalStatus == "Complete")
                                i_Percentage++;
                        }
                        break;
                    case "Generic Survey":
                        var surv = dm.l_CurrentSurveys.FirstOrDefault(f => f.SurveyId.ToString() == items.Action_Data);
                        if (surv != null && (new string[] { "Complete", "Submitted" }).Contains(surv.Status))
                            i_Percentage++;

                        break;

                }
                #endregion
            }
            double i_PercentageComplete = 0;
            if (i_Total > 0)
            {
                i_PercentageComplete = i_Percentage / i_Total;
                if (i_PercentageComplete > 0)
                    i_PercentageComplete *= 100;
                if (i_PercentageComplete >= 100)
                    return true;
                else
                    return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Marks the resource viewed on the server and adds it to the cached viewed list at once,
        /// so progress counts it without a refetch. Then, on the main thread, it pushes a page with
        /// a full-screen web view on iOS and Android only. The web view's source is set after the
        /// push.
        /// </summary>
        private void OpenBookshelfItem(int ResourceId, string Url, string Description)
        {
            dm.DataAccess.CallProcedure(dm.SessionId, "MarkResourceViewed",
                   new List<Param> { new Param("MultiUserId", dm.MultiUser.MultiUserId), new Param("ResourceId", ResourceId) }, dm.MarkResourceViewedCompleted);

            // Added only when absent, so the cached list gets no duplicate entry for this id.
            if (dm.l_ResourceIdsViewed.Count(c => c.ResourceId == ResourceId) == 0)
                dm.l_ResourceIdsViewed.Add(new GetMultiUserResourcesViewedResult { ResourceId = ResourceId });

            Device.BeginInvokeOnMainThread(() =>
            {
                ContentPage page = new ContentPage { Title = Description, 
                    BackgroundColor = dm.Options.PageBackground };

                if (Device.RuntimePlatform == Device.iOS ||
                    Device.RuntimePlatform == Device.Android)
                {
                    var webView = new MyWebViewFullScreen { BackgroundColor = dm.Options.PageBackground };
                    page.Content = webView;

                    CurrentPage.Navigation.PushAsync(page);
                    webView.Source = HelperMethods.GetUrl(Url);
                }
            });
        }
        #endregion
    }
}

/*
 * Builds a menu of pathway category tiles for one pathway folder and displays it inside a menu
 * page. The constructor sets up the grid layout and header and registers an appear handler. Only
 * when that handler supplies the Menu instance does CreateTiles sort the categories and build one
 * tile per category through LayoutTile, GenerateButtonClicks and CreateTileContent, then hand this
 * object to the menu for layout. Each tile shows the folder icon and the category name, and, when
 * a folder is set, a progress bar computed from the DataManager's item, resource, course,
 * authorisation, appraisal and survey lists. Tapping a tile records activity and pushes a
 * PathwayCarousel onto the main page's navigation stack, which NavigatePage and CurrentPage also
 * work with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Forms.Renderers;
using Bravatec.Xamarin.Helpers;
using Xamarin.Forms;

using Bravatec.Xamarin.Shell;

namespace Bravatec.Xamarin.Shell
{

    /// <summary>
    /// Menu data for the categories of a single pathway folder; tiles are rebuilt from DataManager
    /// state each time the menu appears.
    /// </summary>
    public class PathwayCategoryMenu : MenuData
    {
        /// <summary>
        /// Shared data source: the pathway items, folders, icons, options and every completion list
        /// read when building tiles.
        /// </summary>
        public DataManager dm;
        /// <summary>
        /// Set only by the appear handler; CreateTiles returns without doing anything while this is
        /// still null.
        /// </summary>
        Bravatec.Xamarin.Forms.Menu.Menu _currentMenu;
        /// <summary>
        /// Separate list from the caller's, but it holds the same category objects, so CreateTiles
        /// overwrites their Order_Index in place.
        /// </summary>
        List<PathwayCategory> l_PathwayCategoriesToDraw = new List<PathwayCategory>();
        /// <summary>
        /// Its Is_Member flag dims the tiles, and it is passed on to the PathwayCarousel opened
        /// from a tile.
        /// </summary>
        PathwayGroup pg_Current;
        /// <summary>
        /// Supplies the header description, the icon for every tile, and the parent and group ids
        /// used to find the category items.
        /// </summary>
        PathwayFolder pf_Folder;
        /// <summary>
        /// True only for the OMS multi id: the progress row grows from 8 to 20 units, a rounded
        /// percentage label is added, and a full bar gets a fixed colour.
        /// </summary>
        bool AddPercentage;



        /// <summary>
        /// Constructor.
        /// </summary>
        public PathwayCategoryMenu(DataManager dataManager, List<PathwayCategory> l_Cats, PathwayFolder pf, PathwayGroup p_PathGroup)
        {
            dm = dataManager;
            pf_Folder = pf;
            pg_Current = p_PathGroup;
            Title = "";
            // The navigation bar and the header back controls below are mutually exclusive:
            // PROD_OMS gets the bar, every other app gets the back arrow.
            HasNavigationBar = dataManager.Options.ApplicationId == (int)Enums.AppId.PROD_OMS;
            HasFooter = false;
            if (dm.MultiUser.MultiId == (int)Enums.Multi.OMS)
            {
                AddPercentage = true;
            }
            this.BackgroundColor = dm.Options.PathwayBackgroundColor;
            l_PathwayCategoriesToDraw = l_Cats.ToList();
            Columns.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Adds one star-height row per category, so the rows share the available height
            // equally.
            for (var i = 0m; i < l_Cats.Count; i++)
            {
                Rows.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
            RowTemplate = new RowDefinition { Height = new GridLength(75) };
            Margin = 0;
            Padding = 10;
            ColumnSpacing = 10;
            RowSpacing = 10;
            // With creation-time rendering off, the tiles come only from the appear handler below.
            RenderOnCreation = false;
            HasHeader = true;
            HeaderRow = new RowDefinition { Height = new GridLength(100) };
            FixedHeader = true;
            // Runs on every appearance, so progress figures are recalculated whenever the user
            // returns to this menu.
            AppearEventHandlers.Add((sender, e) =>
            {
                _currentMenu = e.Menu;
                CreateTiles(l_PathwayCategoriesToDraw);
            });

            if (dataManager.Options.PathwayBackgroundImage != null)
            {
                BackgroundImage = dataManager.Options.PathwayBackgroundImage;
            }

            // Header layout: row 0 (60 units) holds the back controls and the pathway icon, which
            // overlap; row 1 sizes itself to the folder description.
            var menu_Header = new Grid();
            menu_Header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            menu_Header.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var menu_HeaderTapGestureRecognizer = new TapGestureRecognizer();
            // Back arrow, caption and tap target exist only when the app is not PROD_OMS, so in
            // PROD_OMS the header has nothing to tap.
            if (dataManager.Options.ApplicationId != (int)Enums.AppId.PROD_OMS)
            {
                menu_Header.Children.Add(
                    new Image
                    {
                        Source = dataManager.Options.PathwayBackArrow,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(5, 5)
                    }
                    );
                menu_Header.Children.Add(
                    new Label
                    {
                        Text = "Categories",
                        Margin = new Thickness(25, 10),
                        FontSize = dataManager.Options.SmallTextSize,
                        TextColor = dataManager.Options.PathwayBackNavColour,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                    }
                    );
                //Placeholder for the click events
                var clickImagePlaceholder = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 50,
                    WidthRequest = 90,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The transparent box is the only element carrying the tap recognizer; it spans
                // the arrow and caption so a tap on either area navigates back.
                menu_Header.Children.Add(clickImagePlaceholder);
                clickImagePlaceholder.GestureRecognizers.Add(menu_HeaderTapGestureRecognizer);
            }
            // The large side margins keep the centred icon clear of the back controls that share
            // row 0.
            menu_Header.Children.Add(
            new Image
            {
                Source = dataManager.Options.PathwayIcon,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 100,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(100, 15, 100, 0)
            }
            );
            //Set the section description
            menu_Header.Children.Add(
                new Label
                {
                    Text = pf.Description,
                    Margin = new Thickness(15, 0),
                    FontSize = dataManager.Options.LargeTextSize + 2,
                    TextColor = dataManager.Options.Primary,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                }
                , 0, 1);


            // Pops the top page of the main page's navigation stack without awaiting it.
            menu_HeaderTapGestureRecognizer.Tapped += (sender, e) =>
            {
                Application.Current.MainPage.Navigation.PopAsync();
            };

            // The header is built once here; only the tiles are rebuilt on each appearance.
            Header = menu_Header;
        }


        /// <summary>
        /// Recomputes each category's order from its items, builds the tiles, then hands this data
        /// to the current menu; it must run after _currentMenu is set.
        /// </summary>
        void CreateTiles(List<PathwayCategory> l_Cats)
        {
            if (_currentMenu == null)
            {
                return;
            }
            //Get just the Id list of the category IDs
            var l_IntCats = l_Cats.Select(s => s.Id).ToList();
            // Finds the first item of each category within this folder: filter, order by
            // Order_Index, group by category, keep each group's head. Example: category 3 with
            // items at orders 5 and 2 yields the item at 2.
            var chk = dm.l_PathwayItems.Where(w => w.Category_Id != null && w.Parent_Id == pf_Folder.Id && l_IntCats.Contains((int)w.Category_Id)).OrderBy(o => o.Order_Index).GroupBy(g => g.Category_Id).Select(s => s.First()).ToList();
            foreach (var pg in l_PathwayCategoriesToDraw)
            {
                // Categories with no item in the folder keep whatever Order_Index they already
                // had.
                var val = chk.FirstOrDefault(f => f.Category_Id == pg.Id);
                if (val != null)
                {
                    pg.Order_Index = val.Order_Index;
                }
            }

            var stackLayouts = new List<MenuTile>();
            // Sorts by the derived order, with the description as an alphabetical tie-break for
            // equal indexes.
            foreach (var shownGoupp in l_PathwayCategoriesToDraw.OrderBy(o => o.Order_Index).ThenBy(t => t.Description))
            {
                // Looks up the folder's icon, not the category's, so every tile shows the same
                // icon; it is null when the folder or a matching icon is missing.
                var icon = dm.l_PathwayIcons.FirstOrDefault(f => f.Id == pf_Folder?.Icon_Id);

                stackLayouts.Add(LayoutTile(this, shownGoupp, icon));
            }


            // These steps run in order: assign the tiles, attach this data to the menu, configure
            // the page, then lay out the menu.
            Tiles = stackLayouts;
            _currentMenu.MenuData = this;
            MenuContainerPage.SetupPage(_currentMenu, dm.Options, this, dm);
            _currentMenu.CreateMenuLayout();
        }

        /// <summary>
        /// Wraps one category in a clickable MenuTile whose token is the category description.
        /// </summary>
        public MenuTile LayoutTile(PathwayCategoryMenu layout, PathwayCategory tileName, PathwayIcon icon)
        {
            Color customColor = Color.White;

            var tile = new MenuTile
            {
                IsButton = true,
                Token = tileName.Description,
                ButtonClickEvents = GenerateButtonClicks(tileName, layout),
                CanScroll = false,
                IsVisible = true
            };
            tile.Content = CreateTileContent(tile, tileName, customColor, tileName.Description, icon, dm.Options);
            return tile;
        }


        /// <summary>
        /// Returns a single handler; it captures the category and uses this instance's folder and
        /// group, not the layout argument.
        /// </summary>
        public List<EventHandler> GenerateButtonClicks(PathwayCategory tileName, PathwayCategoryMenu layout)
        {
            return new List<EventHandler>
            {
                (sender, e) =>
                {
                    // Record activity for this new screen
                    dm.RecordActivity((int)Enums.Activities.Menu, "Menu Button - "+tileName.Description);

                    // Page navigation is marshalled onto the UI thread because the click may
                    // arrive from elsewhere.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CurrentPage.IsEnabled = true; ;
                        Page page = null;
                        // Opens the carousel for this folder and group, filtered to the clicked
                        // category id, with the OMS flag computed from the current multi id.
                        page = new PathwayCarousel(dm, pf_Folder, pg_Current, tileName.Id, dm.MultiUser.MultiId == (int)Enums.Multi.OMS, "");
                        Application.Current.MainPage.Navigation.PushAsync(page);
                    });
                }
            };
        }


        /// <summary>
        /// Builds a two-by-two grid: the icon spans column 0 on both rows, the name sits in column
        /// 1 of row 0, and the progress bar goes in column 1 of row 1.
        /// </summary>
        public Frame CreateTileContent(MenuTile tile, PathwayCategory tileName, Color color, string id, PathwayIcon icon, Options options)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0),
                BackgroundColor = options.MainPathwayBGColor,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The bottom row holds the progress bar, and also the percentage label when
            // AddPercentage is set, hence the taller row.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(AddPercentage ? 20 : 8) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // A disabled, transparent button spans both columns of the top row behind the icon and
            // the name.
            grid.Children.Add(
           new Button
           {
               BackgroundColor = Color.Transparent,
               ClassId = "colorView",
               BorderRadius = 0,
               IsEnabled = false,
               HorizontalOptions = LayoutOptions.CenterAndExpand,
               VerticalOptions = LayoutOptions.CenterAndExpand,
               FontFamily = options.TextFamily
           },
               0, 2, 0, 1
           );

            grid.Children.Add(
                new FFImageLoading.Forms.CachedImage
                {
                    Source = icon?.CDN_Address,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    DownsampleToViewSize = true,
                    DownsampleWidth = 50,
                    DownsampleHeight = 50,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(5, 5, 5, 0),
                    Aspect = Aspect.AspectFit
                },
                0, 1, 0, 2
                );

            // A 1-unit dark grey divider drawn on the right edge of the icon column, spanning both
            // rows.
            grid.Children.Add(
                new BoxView { WidthRequest = 1, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Fill, BackgroundColor = dm.Options.DarkGrey },
                0, 1, 0, 2
                );
            //Add text
            grid.Children.Add(

                new Label
                {
                    Text = tileName.Description.ToUpper(),
                    ClassId = id,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = options.DarkText,
                    FontSize = options.SecondaryTextSize,
                    FontFamily = options.TextFamily,
                    Margin = new Thickness(2, 5, 2, 0),
                    LineBreakMode = LineBreakMode.WordWrap

                },
                1, 0
            );

            // Tiles are drawn at half opacity when the user is not a member of the current pathway
            // group.
            if (!pg_Current.Is_Member)
            {
                grid.Opacity = 0.5;
            }

            // Without a folder, no progress bar or percentage is added and the tile shows only the
            // icon and the name.
            if (pf_Folder != null)
            {
                // Items belonging directly to this category within the folder and its pathway
                // group.
                var itemList = dm.l_PathwayItems.Where(w => w.Category_Id == tileName.Id && w.Pathway_Group_Id == pf_Folder?.Pathway_Group_Id && w.Parent_Id == pf_Folder?.Id).ToList();
                var total = itemList.Count;
                // Fallback when there are no direct items: gather the items of every folder in the
                // same group whose Parent_Id equals the category id, then recount.
                if (total == 0)
                {
                    foreach (var pf in dm.l_PathwayFolders.Where(w => w.Parent_Id == tileName.Id && w.Pathway_Group_Id == pf_Folder?.Pathway_Group_Id).ToList())
                    {
                        itemList.AddRange(dm.l_PathwayItems.Where(w => w.Parent_Id == pf.Id && w.Pathway_Group_Id == pf_Folder?.Pathway_Group_Id).ToList());
                    }

                    total = itemList.Count;

                }
                //Get the total amount that can be completed
                foreach (var items in itemList)
                {
                    // Removes items that cannot be completed from the total. Example: 5 items
                    // including one Label and one Elearning without a matching valid product gives
                    // a total of 3.
                    switch (items.Action)
                    {
                        case "Elearning":
                        case "Custom Elearning":
                            // An e-learning item counts only if a valid product matches its
                            // Action_Data, either as ProductId with no custom course or as
                            // CustomCourseId with no product.
                            if (dm.l_PathwayValidProducts.Count(c => (c.ProductId.ToString() == items.Action_Data && c.CustomCourseId == 0) || (c.CustomCourseId.ToString() == items.Action_Data && c.ProductId == 0)) == 0)
                            {
                                total = total - 1;
                            }
                            break;
                        case "Label":
                        case "Resource Non Mandatory":
                        case "Resource Category":
                            total = total - 1;
                            break;
                    }
                }

                //Now find out how many are done
                var doneTotal = 0.00;
                foreach (var items in itemList)
                {
                    //Generate the data
                    switch (items.Action)
                    {
                            // A resource item is done once its id appears in the viewed-resources
                            // list.
                            case "Resource":
                        //Get the id
                        var val = dm.l_ResourceIdsViewed.FirstOrDefault(f => f.ResourceId.ToString() == items.Action_Data);
                        //Check to see if this is in the list
                        if (val != null)
                        {
                            //Increment count
                            doneTotal = doneTotal + 1;
                        }
                        break;
                        case "Elearning":
                        case "Custom Elearning":
                        //Get the id
                        var valElearning = dm.l_PathwayValidProducts.FirstOrDefault(f => f.ProductId.ToString() == items.Action_Data || f.CustomCourseId.ToString() == items.Action_Data); //This can also be a custom course
                        if (valElearning != null)
                        {
                            //Normal elearning complete
                            if (valElearning.CustomCourseId == 0 && valElearning.CurrentStatus == "Complete")
                            {
                                doneTotal = doneTotal + 1;
                            }
                            //Custom course complete
                            else if (valElearning.CustomCourseId > 0 && valElearning.CurrentStatus == "Pass")
                            {
                                doneTotal = doneTotal + 1;
                            }

                        }
                        break;
                        // An authorisation is done when the user's matching assignment has both
                        // the self-authorised and authorised dates set.
                        case "Authorisations":
                                //Get the id
                                var valAuth = dm.l_UserAssigns.FirstOrDefault(f => f.AuthorisationId.ToString() == items.Action_Data && f.SelfAuthDate != null && f.AuthorisedDate != null);
                        //Check to see if this is in the list
                        if (valAuth != null)
                        {
                            //Increment count
                            doneTotal = doneTotal + 1;
                        }
                        break;
                    case "AuthorisationGroups":

                        // A group is done when none of its assignments lacks either date; a group
                        // with no assignments therefore also counts as done.
                        if (dm.l_UserAssigns.Where(w => w.AuthorisationGroupId.ToString() == items.Action_Data).ToList().Count(c => (c.SelfAuthDate == null || c.AuthorisedDate == null)) == 0)
                        {
                            //Increment count
                            doneTotal = doneTotal + 1;
                        }
                        break;
                    // An appraisal counts only when its first matching assignment has the status
                    // Complete.
                    case "Appraisals":
                        var valAppraisal = dm.l_UserAppraisalAssigns.FirstOrDefault(f => f.AppraisalId.ToString() == items.Action_Data);
                        //Check to see if this is in the list
                        if (valAppraisal != null && valAppraisal.AppraisalStatus == "Complete")
                        {
                            //Increment count
                            doneTotal = doneTotal + 1;
                        }
                        break;
                    case "Resource Category":
                        //Get the id
                        var valCat = dm.l_ResourcesFromCategory.Where(w => w.ResourceCategoryId.ToString() == items.Action_Data && w.ResourceType != "Category");
                        foreach (var r_Resource in valCat)
                        {
                            if (dm.l_ResourceIdsViewed.Count(c => c.ResourceId == r_Resource.ResourceId) > 0)
                            {
                                continue;
                            }
                            break;
                        }
                        break;
                    // A survey counts when its first matching entry is Complete or Submitted.
                    case "Generic Survey":
                        var valSurvey = dm.l_CurrentSurveys.FirstOrDefault(f=> f.SurveyId.ToString() == items.Action_Data);
                        //Check to see if this is in the list
                        if (valSurvey != null && new [] { "Complete", "Submitted" }.Contains(valSurvey.Status))
                        {
                            //Increment count
                            doneTotal = doneTotal + 1;
                        }
                        break;

                    }
                }
                // Percent stays 0 when total is 0. Example: 2 done of 3 gives 0.6667, scaled to
                // 66.67.
                var percent = 0.00;
                //Calculate percent
                if (total > 0)
                {
                    percent = (doneTotal / total);
                    if (percent > 0.00)
                    {
                        percent = percent * 100;
                    }
                }

                // A 10-unit-high bar holding a two-column fill grid; the column widths set below
                // give the completed and remaining proportions.
                var g_ProgressBar = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 10
                };

                var g_ProgressFill = new Grid
                {
                    Padding = 0,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = options.LightGrey
                };
                g_ProgressFill.ColumnDefinitions.Add(new ColumnDefinition());
                g_ProgressFill.ColumnDefinitions.Add(new ColumnDefinition());


                // The completed segment uses a fixed hex colour only when AddPercentage is set and
                // percent is exactly 100, for example 3 of 3 gives 1.0 × 100; otherwise it uses
                // the primary colour.
                g_ProgressFill.Children.Add(
                    new BoxView
                    {
                        BackgroundColor = AddPercentage && percent == 100 ? Color.FromHex("52EAC1") : options.Primary
                    }
                );
                g_ProgressFill.Children.Add(
                    new BoxView
                    {
                        BackgroundColor = options.LightGrey
                    }
                    , 1, 0);

                g_ProgressBar.Children.Add(g_ProgressFill);

                grid.Children.Add(g_ProgressBar, 1, 2, 1, 2);

                // With nothing done or nothing countable, the completed column collapses to zero
                // width and the grey column fills the bar.
                if (doneTotal == 0 || total == 0)
                {
                    g_ProgressFill.ColumnDefinitions[0].Width = new GridLength(0.00, GridUnitType.Absolute);

                    g_ProgressFill.ColumnDefinitions[1].Width = new GridLength(100, GridUnitType.Star);
                }
                else
                {
                    // Star widths are proportional to done and remaining counts. Example: 2 done
                    // of 5 gives 2* and 3*, so 40% of the bar is filled.
                    g_ProgressFill.ColumnDefinitions[0].Width = new GridLength(doneTotal, GridUnitType.Star);
                    // When everything is done, the grey column is collapsed so the completed
                    // segment fills the whole bar.
                    if (total == doneTotal)
                    {
                        g_ProgressFill.ColumnDefinitions[1].Width = new GridLength(0.00, GridUnitType.Absolute);
                    }
                    else
                    {
                        g_ProgressFill.ColumnDefinitions[1].Width = new GridLength(total - doneTotal, GridUnitType.Star);
                    }
                }

                //Add in the number count text
                if (AddPercentage)
                {
                    // Rounds away from zero for display, so 62.5 shows as 63% and 66.67 as 67%.
                    grid.Children.Add(
                        new Label
                        {
                            Text = $"{Math.Round(percent, 0, MidpointRounding.AwayFromZero)}%",
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            TextColor = options.DarkText,
                            FontSize = options.PrimaryTextSize + 1,
                            FontFamily = options.TextFamily,
                            Margin = 0
                        }
                    , 1, 2, 1, 2);
                }
            }

            // The grid is wrapped in a shadowed frame with a 6-unit margin, which spaces the tiles
            // apart.
            return new Frame
            {
                Margin = 6,
                BackgroundColor = Color.FromHex("FAFAFA"),
                Padding = 0,
                HasShadow = true,
                Content = grid
            };
        }
        /// <summary>
        /// On the UI thread, and ignoring a null page: removes the root from a snapshot of the
        /// stack, walks from the top page down popping one page per step until it reaches
        /// MenuInstance, then pushes the new page. Example: root, menu, A, B pops B and A, then
        /// pushes.
        /// </summary>
        public void NavigatePage(Page page)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (page == null)
                {
                    return;
                }
                var pages = CurrentPage.Navigation.NavigationStack.ToList();
                if (pages.Count > 1)
                {
                    //Remove the main category menu 
                    pages.RemoveAt(0);
                    pages.Reverse();
                    foreach (var _page in pages)
                    {
                        if (MenuInstance != null && _page == MenuInstance)
                        {
                            break;
                        }

                        // Each pop is non-animated and not awaited; if MenuInstance is null or
                        // absent, every page above the root is popped.
                        _page.Navigation.PopAsync(false);
                    }
                }

                CurrentPage.Navigation.PushAsync(page);
            });
        }


        /// <summary>
        /// Returns null when there is no main page or navigation, the main page itself when its
        /// stack is empty, and otherwise the last, topmost stack entry.
        /// </summary>
        public static Page CurrentPage
        {
            get
            {
                var page = Application.Current.MainPage;
                if (page == null || page.Navigation == null) { return null; }
                if (page.Navigation.NavigationStack == null || page.Navigation.NavigationStack.Count == 0)
                {
                    return page;
                }

                return page.Navigation.NavigationStack.LastOrDefault();
            }
        }
    }
}

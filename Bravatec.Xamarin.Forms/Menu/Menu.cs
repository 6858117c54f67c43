using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// The page that shows a <see cref="MenuData"/>: header, tiles laid out in the data's grid,
    /// tile footer and footer. A tap on a button tile runs its click handlers.
    /// </summary>
    public class Menu : MenuContainerPage
    {
        #region Fields
        MenuData md_MenuData;

        /// <summary>
        /// The grid holding the tiles (and the tile footer in its last row), set by each render.
        /// </summary>
        public Grid tileGridInner;
        #endregion

        #region Static properties

        /// <summary>
        /// The session of the menus, shared by the screens opened from them.
        /// </summary>
        public static DataManager DataManager { get; set; }

        /// <summary>
        /// The app's main menu: the first menu opened for the current session.
        /// </summary>
        public static Menu Instance { get; private set; }

        /// <summary>
        /// The menu that last rendered or appeared.
        /// </summary>
        public static Menu MostRecentMenu { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// The data the page shows; setting it makes this page the data's menu instance.
        /// </summary>
        public MenuData MenuData
        {
            get { return md_MenuData; }
            set
            {
                md_MenuData = value;
                md_MenuData.MenuInstance = this;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Sets the page up from <paramref name="menuData"/> for the session, runs the pre-render
        /// handlers and, when the data renders on creation, renders the menu.
        /// </summary>
        public Menu(MenuData menuData, DataManager dataManager) : base(false)
        {
            if (DataManager != dataManager)
            {
                Instance = this;
            }
            DataManager = dataManager;
            MenuData = menuData;
            ShowPageSettings();
            menuData.ResetTilesToRender();

            RunHandlers(menuData.PreRenderEventHandlers);
            if (menuData.RenderOnCreation)
            {
                CreateMenuLayout();
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Takes the page's title, navigation bar, background and sidebar entries (as toolbar
        /// items) from the menu data.
        /// </summary>
        internal void ShowPageSettings()
        {
            Title = MenuData.HideNavigationTitles ? "" : MenuData.Title;
            NavigationPage.SetHasNavigationBar(this, MenuData.HasNavigationBar);
            BackgroundColor = MenuData.BackgroundColor;
            BackgroundImageSource = MenuData.BackgroundImage;

            ToolbarItems.Clear();
            if (MenuData.SidebarData != null)
            {
                foreach (var msi_Item in MenuData.SidebarData.Items)
                {
                    ToolbarItems.Add(new ToolbarItem(msi_Item.Title, null, () =>
                    {
                        foreach (EventHandler eh_Click in msi_Item.ButtonClickEvents)
                        {
                            eh_Click(msi_Item, EventArgs.Empty);
                        }
                    }, ToolbarItemOrder.Secondary));
                }
            }
        }

        /// <summary>
        /// Lays the menu out as the page's content, then runs the render-complete handlers.
        /// Fixed header and footer stay on screen; the rest scrolls when the data can scroll.
        /// </summary>
        public void CreateMenuLayout()
        {
            MostRecentMenu = this;
            var md_Data = MenuData;

            tileGridInner = new Grid
            {
                Padding = md_Data.Padding,
                Margin = md_Data.Margin,
                ColumnSpacing = md_Data.ColumnSpacing,
                RowSpacing = md_Data.RowSpacing
            };
            foreach (var cd_Column in md_Data.Columns)
            {
                tileGridInner.ColumnDefinitions.Add(new ColumnDefinition { Width = cd_Column.Width });
            }
            int i_Columns = Math.Max(1, md_Data.Columns.Count);

            // Tiles flow left to right, each into the first free cells that take its span.
            var l_Taken = new List<bool[]>();
            int i_Row = 0;
            int i_Column = 0;
            foreach (var mt_Tile in md_Data.TilesToRender)
            {
                int i_Width = Math.Min(mt_Tile.Width, i_Columns);
                while (!IsFree(l_Taken, i_Row, i_Column, i_Width, mt_Tile.Height, i_Columns))
                {
                    i_Column++;
                    if (i_Column + i_Width > i_Columns)
                    {
                        i_Column = 0;
                        i_Row++;
                    }
                }
                for (int r = i_Row; r < i_Row + mt_Tile.Height; r++)
                {
                    while (l_Taken.Count <= r)
                    {
                        l_Taken.Add(new bool[i_Columns]);
                    }
                    for (int c = i_Column; c < i_Column + i_Width; c++)
                    {
                        l_Taken[r][c] = true;
                    }
                }
                tileGridInner.Children.Add(CreateTileView(mt_Tile), i_Column, i_Column + i_Width, i_Row, i_Row + mt_Tile.Height);

                i_Column += i_Width;
                if (i_Column >= i_Columns)
                {
                    i_Column = 0;
                    i_Row++;
                }
            }
            for (int r = 0; r < l_Taken.Count; r++)
            {
                var rd_Row = r < md_Data.Rows.Count ? md_Data.Rows[r] : md_Data.RowTemplate;
                tileGridInner.RowDefinitions.Add(new RowDefinition { Height = rd_Row.Height });
            }
            if (md_Data.HasTileFooter && md_Data.TileFooter != null)
            {
                tileGridInner.RowDefinitions.Add(CopyRow(md_Data.TileFooterRow));
                tileGridInner.Children.Add(md_Data.TileFooter, 0, i_Columns, l_Taken.Count, l_Taken.Count + 1);
            }

            var g_Page = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var g_Scrolled = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            bool b_Header = md_Data.HasHeader && md_Data.Header != null;
            bool b_Footer = md_Data.HasFooter && md_Data.Footer != null;

            if (b_Header)
            {
                AddRow(md_Data.FixedHeader ? g_Page : g_Scrolled, md_Data.Header, CopyRow(md_Data.HeaderRow));
            }
            AddRow(g_Scrolled, tileGridInner, new RowDefinition { Height = md_Data.CanScroll ? GridLength.Auto : GridLength.Star });
            if (b_Footer && !md_Data.FixedFooter)
            {
                AddRow(g_Scrolled, md_Data.Footer, CopyRow(md_Data.FooterRow));
            }
            AddRow(g_Page, md_Data.CanScroll ? new ScrollView { Content = g_Scrolled } : (View)g_Scrolled, new RowDefinition { Height = GridLength.Star });
            if (b_Footer && md_Data.FixedFooter)
            {
                AddRow(g_Page, md_Data.Footer, CopyRow(md_Data.FooterRow));
            }

            Content = g_Page;

            RunHandlers(md_Data.RenderCompleteEventHandlers);
        }

        /// <summary>
        /// Wraps a tile's content; a button tile runs its click handlers when tapped.
        /// </summary>
        View CreateTileView(MenuTile tile)
        {
            var cv_Tile = new ContentView { Content = tile.Content };
            if (tile.IsButton)
            {
                var tgr_Tap = new TapGestureRecognizer();
                tgr_Tap.Tapped += (sender, e) =>
                {
                    foreach (EventHandler eh_Click in tile.ButtonClickEvents)
                    {
                        eh_Click(tile, EventArgs.Empty);
                    }
                };
                cv_Tile.GestureRecognizers.Add(tgr_Tap);
            }
            return cv_Tile;
        }

        /// <summary>
        /// Whether a tile of the given span fits at the given cell without leaving the grid or
        /// covering a placed tile.
        /// </summary>
        static bool IsFree(List<bool[]> taken, int row, int column, int width, int height, int columns)
        {
            if (column + width > columns)
            {
                return false;
            }
            for (int r = row; r < row + height && r < taken.Count; r++)
            {
                for (int c = column; c < column + width; c++)
                {
                    if (taken[r][c])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A new row of the given row's height (sized to its content when none is given).
        /// </summary>
        static RowDefinition CopyRow(RowDefinition row)
        {
            return new RowDefinition { Height = row != null ? row.Height : GridLength.Auto };
        }

        /// <summary>
        /// Adds the view in a new last row of the grid.
        /// </summary>
        static void AddRow(Grid grid, View view, RowDefinition row)
        {
            grid.RowDefinitions.Add(row);
            grid.Children.Add(view, 0, grid.RowDefinitions.Count - 1);
        }

        #endregion

        #region Appearing

        /// <summary>
        /// Runs the appear handlers.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            HandleAppearing();
        }

        /// <summary>
        /// Makes this the most recent menu and runs the data's appear handlers (also called when
        /// the app resumes).
        /// </summary>
        public void HandleAppearing()
        {
            MostRecentMenu = this;
            RunHandlers(MenuData.AppearEventHandlers);
        }

        /// <summary>
        /// Runs each handler with this menu and the session.
        /// </summary>
        void RunHandlers(List<EventHandler<MenuEventArgs>> handlers)
        {
            var mea_Args = new MenuEventArgs { Menu = this, DataManager = DataManager };
            foreach (var eh_Handler in handlers)
            {
                eh_Handler(this, mea_Args);
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>
    /// Describes a menu: its tiles and their grid, header, footers, page settings and the
    /// handlers run around rendering. A <see cref="Menu"/> page shows it.
    /// </summary>
    public class MenuData
    {
        #region Fields
        List<MenuTile> l_Tiles = new List<MenuTile>();
        List<MenuTile> l_TilesToRender;
        #endregion

        #region Tiles

        /// <summary>
        /// All tiles of the menu, in grid order. Setting them makes the tiles to render be worked
        /// out again.
        /// </summary>
        public List<MenuTile> Tiles
        {
            get { return l_Tiles; }
            set
            {
                l_Tiles = value;
                l_TilesToRender = null;
            }
        }

        /// <summary>
        /// The same list as <see cref="Tiles"/>, under the name a menu's buttons go by.
        /// </summary>
        public List<MenuTile> MenuButtons
        {
            get { return Tiles; }
            set { Tiles = value; }
        }

        /// <summary>
        /// The tiles the menu lays out. Until set, these are the tiles of <see cref="Tiles"/> that
        /// show for the signed-in user (worked out on first read); pre-render handlers may change
        /// or replace the list.
        /// </summary>
        public List<MenuTile> TilesToRender
        {
            get { return l_TilesToRender ?? (l_TilesToRender = Tiles.Where(IsShown).ToList()); }
            set { l_TilesToRender = value; }
        }

        /// <summary>
        /// Colours that layouts hand out to their tiles in turn.
        /// </summary>
        public Color[] ColorPalette { get; set; } =
        {
            Color.FromHex("#1F77B4"),
            Color.FromHex("#2CA02C"),
            Color.FromHex("#FF7F0E"),
            Color.FromHex("#9467BD"),
            Color.FromHex("#D62728")
        };

        #endregion

        #region Grid

        /// <summary>
        /// Columns of the tile grid; tiles fill them left to right. No columns means one.
        /// </summary>
        public ColumnDefinitionCollection Columns { get; set; } = new ColumnDefinitionCollection();

        /// <summary>
        /// Heights of the first rows of the tile grid; rows beyond them take <see cref="RowTemplate"/>.
        /// </summary>
        public RowDefinitionCollection Rows { get; set; } = new RowDefinitionCollection();

        /// <summary>
        /// Height of each tile row not given by <see cref="Rows"/>.
        /// </summary>
        public RowDefinition RowTemplate { get; set; } = new RowDefinition { Height = GridLength.Auto };

        /// <summary>
        /// Space between tile columns.
        /// </summary>
        public double ColumnSpacing { get; set; }

        /// <summary>
        /// Space between tile rows.
        /// </summary>
        public double RowSpacing { get; set; }

        /// <summary>
        /// Padding inside the tile grid.
        /// </summary>
        public Thickness Padding { get; set; }

        /// <summary>
        /// Margin around the tile grid.
        /// </summary>
        public Thickness Margin { get; set; }

        /// <summary>
        /// Whether the tiles (with the header and footer that are not fixed) scroll.
        /// </summary>
        public bool CanScroll { get; set; }

        #endregion

        #region Header and footers

        /// <summary>
        /// Whether the menu shows its <see cref="Header"/>.
        /// </summary>
        public bool HasHeader { get; set; } = true;

        /// <summary>
        /// View above the tiles.
        /// </summary>
        public View Header { get; set; }

        /// <summary>
        /// Height of the header row (its own height when not set).
        /// </summary>
        public RowDefinition HeaderRow { get; set; }

        /// <summary>
        /// A fixed header stays on screen; otherwise it scrolls with the tiles.
        /// </summary>
        public bool FixedHeader { get; set; }

        /// <summary>
        /// Whether the menu shows its <see cref="Footer"/>.
        /// </summary>
        public bool HasFooter { get; set; } = true;

        /// <summary>
        /// View below the tiles.
        /// </summary>
        public View Footer { get; set; }

        /// <summary>
        /// Height of the footer row (its own height when not set).
        /// </summary>
        public RowDefinition FooterRow { get; set; }

        /// <summary>
        /// A fixed footer stays on screen; otherwise it scrolls with the tiles.
        /// </summary>
        public bool FixedFooter { get; set; }

        /// <summary>
        /// Whether the menu shows its <see cref="TileFooter"/>.
        /// </summary>
        public bool HasTileFooter { get; set; } = true;

        /// <summary>
        /// View in the last row of the tile grid, across all its columns.
        /// </summary>
        public View TileFooter { get; set; }

        /// <summary>
        /// Height of the tile footer row (its own height when not set).
        /// </summary>
        public RowDefinition TileFooterRow { get; set; }

        /// <summary>
        /// Whether the app's pages have a page footer.
        /// </summary>
        public bool HasPageFooter { get; set; }

        /// <summary>
        /// Whether the page footer is shown on the menu as well.
        /// </summary>
        public bool ShowPageFooterOnMenu { get; set; }

        #endregion

        #region Page

        /// <summary>
        /// Title of the menu page.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Whether the menu page shows the navigation bar.
        /// </summary>
        public bool HasNavigationBar { get; set; }

        /// <summary>
        /// Leaves the page title out of the navigation bar.
        /// </summary>
        public bool HideNavigationTitles { get; set; }

        /// <summary>
        /// Background colour of the menu page.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Default;

        /// <summary>
        /// The same as <see cref="BackgroundColor"/>.
        /// </summary>
        public Color Background
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }

        /// <summary>
        /// Background image of the menu page.
        /// </summary>
        public ImageSource BackgroundImage { get; set; }

        /// <summary>
        /// Navigation entries shown at the top right of the menu page.
        /// </summary>
        public MenuSidebarData SidebarData { get; set; }

        #endregion

        #region Rendering

        /// <summary>
        /// Render when the menu page is created; otherwise the menu renders when
        /// <see cref="Menu.CreateMenuLayout"/> is called (by a pre-render or appear handler).
        /// </summary>
        public bool RenderOnCreation { get; set; } = true;

        /// <summary>
        /// Run when the menu page is created, before it renders.
        /// </summary>
        public List<EventHandler<MenuEventArgs>> PreRenderEventHandlers { get; set; } = new List<EventHandler<MenuEventArgs>>();

        /// <summary>
        /// Run each time the menu has rendered.
        /// </summary>
        public List<EventHandler<MenuEventArgs>> RenderCompleteEventHandlers { get; set; } = new List<EventHandler<MenuEventArgs>>();

        /// <summary>
        /// Run each time the menu page appears.
        /// </summary>
        public List<EventHandler<MenuEventArgs>> AppearEventHandlers { get; set; } = new List<EventHandler<MenuEventArgs>>();

        /// <summary>
        /// Named actions of the menu (the shell's menus keep their own and override this).
        /// </summary>
        public virtual Dictionary<string, Action> Actions { get; set; } = new Dictionary<string, Action>();

        /// <summary>
        /// The menu page showing this data.
        /// </summary>
        public Menu MenuInstance { get; internal set; }

        /// <summary>
        /// The session of the menus.
        /// </summary>
        public DataManager DataManager
        {
            get { return Menu.DataManager; }
        }

        #endregion

        #region Single sign-on

        /// <summary>
        /// The service's address, under which the single sign-on requests lie.
        /// </summary>
        public string BaseUri
        {
            get { return DataManager.DataAccess.WEBSERVICE_URL; }
        }

        /// <summary>
        /// Single sign-on request, in the menu's session, for the learner's portfolio (individual
        /// learning plan).
        /// </summary>
        public string IlpSSOUri
        {
            get { return "ILP?Session=" + DataManager.SessionId; }
        }

        /// <summary>
        /// Single sign-on request, in the menu's session, for the learner's plans.
        /// </summary>
        public string MyPlansSSOUri
        {
            get { return "MyPlans?Session=" + DataManager.SessionId; }
        }

        /// <summary>
        /// Single sign-on request, in the menu's session, for the learner's plans without a goal
        /// (the courses view).
        /// </summary>
        public string MyPlansSSONoGoalUri
        {
            get { return "MyPlansNoGoal?Session=" + DataManager.SessionId; }
        }

        /// <summary>
        /// Token the menu's service requests wait on.
        /// </summary>
        public CancellationToken CancellationToken { get; } = CancellationToken.None;

        #endregion

        #region Methods

        /// <summary>
        /// A tile shows when it is visible, its "visibility" delegate does not say no and, when it
        /// has a generic configuration key, its "configOverride" delegate says yes or the user's
        /// configuration has that key set to "1".
        /// </summary>
        bool IsShown(MenuTile tile)
        {
            if (!tile.IsVisible)
            {
                return false;
            }
            BooleanDelegate bd_Action = null;
            if (tile.Actions != null && tile.Actions.TryGetValue("visibility", out bd_Action) && bd_Action != null && !bd_Action())
            {
                return false;
            }
            if (tile.GenericConfigKey == null)
            {
                return true;
            }
            if (tile.Actions != null && tile.Actions.TryGetValue("configOverride", out bd_Action) && bd_Action != null && bd_Action())
            {
                return true;
            }
            var mu_User = DataManager.MultiUser;
            return mu_User != null && mu_User.GenericConfigMultiLevel != null
                && mu_User.GenericConfigMultiLevel.Any(c => c.Generic_Configuration_Key_Id == tile.GenericConfigKey.Value && c.Value == "1");
        }

        /// <summary>
        /// Makes the tiles to render be worked out again on next read.
        /// </summary>
        internal void ResetTilesToRender()
        {
            l_TilesToRender = null;
        }

        #endregion
    }
}

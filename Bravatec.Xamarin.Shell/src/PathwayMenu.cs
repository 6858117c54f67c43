/*
 * Lists the pathways the service returns for the user's MultiId as tappable tiles. When one is
 * tapped, it fetches that pathway's groups, folders and icons in three chained calls before
 * opening the group menu. The page itself is the busy flag: OpenPathway disables and dims it, and
 * Enable undoes both, either after the last call succeeds or through Failed when any step throws.
 * Folders, icons and the chosen pathway are stored on DataManager for the pages opened later
 * (PathwayFolderMenu reads p_CurrentPathway and l_PathwayFolders), while the groups go straight to
 * PathwayGroupMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The career pathways of the user's company; a tap loads the pathway's groups, folders and
    /// icons and opens its group menu.
    /// </summary>
    public class PathwayMenu : MenuContainerPage
    {
        #region Fields

        private DataManager DataManager;
        private StackLayout sl_Pathways;
        private ActivityIndicator ai_Loading;
        /// <summary>
        /// Shown only when the pathway list comes back empty.
        /// </summary>
        private Label lbl_NoPathwaysMsg;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page and asks the service for the pathways (Get_Pathway).
        /// </summary>
        public PathwayMenu(DataManager dataManager) : base(false)
        {
            DataManager = dataManager;

            // A title set in Options.PageTitles under "Career Pathway" wins; otherwise the fixed
            // text is used, including when PageTitles is null.
            Title = DataManager.Options.PageTitles != null && DataManager.Options.PageTitles.Keys.Contains("Career Pathway")
                ? DataManager.Options.PageTitles["Career Pathway"]
                : "Career Pathway";

            BackgroundColor = DataManager.Options.PathwayBackgroundColor;
            Padding = 0;

            if (DataManager.Options.PathwayBackgroundImage != null)
            {
                BackgroundImageSource = DataManager.Options.PathwayBackgroundImage;
            }

            NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);

            var sl_Page = new StackLayout { Padding = 10, Spacing = 10 };

            // The icon, welcome text and sub-header are each optional and are added, in this
            // order, only when set in Options.
            if (DataManager.Options.PathwayMenuIcon != null)
            {
                sl_Page.Children.Add(new Image { Source = DataManager.Options.PathwayMenuIcon, HeightRequest = 100, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Center });
            }
            if (!string.IsNullOrEmpty(DataManager.Options.CareerPathwayWelcome))
            {
                sl_Page.Children.Add(new Label { Text = DataManager.Options.CareerPathwayWelcome, FontSize = DataManager.Options.LargeTextSize, TextColor = DataManager.Options.PathwayBackNavColour, HorizontalTextAlignment = TextAlignment.Center, FontFamily = DataManager.Options.TextFamily });
            }
            if (!string.IsNullOrEmpty(DataManager.Options.CareerPathwaySubHeader))
            {
                sl_Page.Children.Add(new Label { Text = DataManager.Options.CareerPathwaySubHeader, FontSize = DataManager.Options.SmallTextSize, TextColor = DataManager.Options.PathwayBackNavColour, HorizontalTextAlignment = TextAlignment.Center, FontFamily = DataManager.Options.TextFamily });
            }

            // The loader runs from the start because the request is sent at the end of the
            // constructor; GetPathwayCompleted hides it.
            ai_Loading = new ActivityIndicator { IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center };
            lbl_NoPathwaysMsg = new Label { Text = "No Pathway has been assigned to you", IsVisible = false, FontSize = 16, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Center };
            sl_Pathways = new StackLayout { Spacing = 10 };

            sl_Page.Children.Add(ai_Loading);
            sl_Page.Children.Add(lbl_NoPathwaysMsg);
            sl_Page.Children.Add(sl_Pathways);

            Content = new ScrollView { Content = sl_Page };

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway", new List<Param>
            {
                new Param("Id", 0),
                new Param("MultiId", DataManager.MultiUser.MultiId)
            }, GetPathwayCompleted);
        }

        #endregion

        #region Pathways

        /// <summary>
        /// Reads the list and builds one framed tile per pathway, in the order returned, on the
        /// main thread. If reading throws, the loader keeps running and only the generic fault
        /// handling runs.
        /// </summary>
        private void GetPathwayCompleted(IAsyncResult result)
        {
            try
            {
                List<GetPathwayResult> l_Pathways = DataManager.DataAccess.GetList<GetPathwayResult>(result);

                Device.BeginInvokeOnMainThread(() =>
                {
                    ai_Loading.IsVisible = false;
                    ai_Loading.IsRunning = false;
                    // An empty list leaves sl_Pathways empty and shows the message instead.
                    lbl_NoPathwaysMsg.IsVisible = l_Pathways.Count == 0;

                    foreach (GetPathwayResult gpr in l_Pathways)
                    {
                        var g_Tile = new Grid { Padding = 15, BackgroundColor = DataManager.Options.MainPathwayBGColor };
                        g_Tile.Children.Add(new Label { Text = gpr.Description, FontSize = DataManager.Options.PrimaryTextSize, TextColor = DataManager.Options.DarkText, HorizontalTextAlignment = TextAlignment.Center, FontFamily = DataManager.Options.TextFamily });
                        // The foreach variable is a new variable on each pass, so each tile's
                        // command opens its own pathway rather than the last one.
                        g_Tile.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OpenPathway(gpr)) });

                        sl_Pathways.Children.Add(new Frame { Padding = 0, HasShadow = DataManager.Options.PathwayGroupMenuTileShadow, Content = g_Tile });
                    }
                });
            }
            catch (Exception ex)
            {
                DataManager.GenericFaultHandling(ex);
            }
        }

        /// <summary>
        /// Loads the pathway's groups, folders and icons in turn (the lists the group menu reads
        /// from DataManager), then opens the group menu. The page is disabled meanwhile.
        /// </summary>
        private void OpenPathway(GetPathwayResult gpr)
        {
            // A second tap while a pathway is loading is ignored; IsEnabled stays false until
            // Enable runs.
            if (!IsEnabled)
            {
                return;
            }

            IsEnabled = false;
            Opacity = 0.7;
            DataManager.RecordActivity((int)Enums.Activities.Menu, "Menu Button - " + gpr.Description);
            // Set before any call is made, so it names the tapped pathway even if the loading then
            // fails.
            DataManager.p_CurrentPathway = gpr;

            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Group", new List<Param>
            {
                new Param("Pathway_Id", gpr.Id),
                new Param("MultiUserId", DataManager.MultiUser.MultiUserId)
            }, res =>
            {
                try
                {
                    List<PathwayGroup> l_Groups = DataManager.DataAccess.GetList<PathwayGroup>(res);

                    // Each call starts inside the previous one's callback, so folders are asked
                    // for only after the groups are read, and icons only after the folders. A
                    // throw at any level stops the chain there.
                    DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Folder", new List<Param> { new Param("Pathway_Id", gpr.Id) }, res2 =>
                    {
                        try
                        {
                            // Replaces the previous pathway's folders; PathwayFolderMenu picks
                            // from this list by group and parent folder.
                            DataManager.l_PathwayFolders = DataManager.DataAccess.GetList<PathwayFolder>(res2);

                            DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Pathway_Icon", new List<Param> { new Param("Pathway_Id", gpr.Id) }, res3 =>
                            {
                                try
                                {
                                    DataManager.l_PathwayIcons = DataManager.DataAccess.GetList<PathwayIcon>(res3);

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // Re-enabled before the push, so the page is usable again
                                        // when the user comes back to it.
                                        Enable();
                                        Navigation.PushAsync(new Bravatec.Xamarin.Forms.Menu.Menu(new PathwayGroupMenu(DataManager, gpr, l_Groups), DataManager));
                                    });
                                }
                                catch (Exception ex)
                                {
                                    Failed(ex);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            Failed(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Failed(ex);
                }
            });
        }

        /// <summary>
        /// Undoes both changes made by OpenPathway.
        /// </summary>
        private void Enable()
        {
            IsEnabled = true;
            Opacity = 1;
        }

        /// <summary>
        /// Called from the service callbacks, so re-enabling is posted to the main thread before
        /// the fault is passed to DataManager's generic handling.
        /// </summary>
        private void Failed(Exception ex)
        {
            Device.BeginInvokeOnMainThread(Enable);
            DataManager.GenericFaultHandling(ex);
        }

        #endregion
    }
}

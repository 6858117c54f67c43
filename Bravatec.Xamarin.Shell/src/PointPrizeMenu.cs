/*
 * Shows a page of prizes in a two-column grid, loading them through a chain of asynchronous calls.
 * The constructor builds the top bar with the user's picture and point total, then requests
 * configuration entries. That completion requests the prize documents, and each document in turn
 * gets a storage URL, one request at a time, with l_prizes shrinking from the front as URLs
 * arrive. After the last URL, or when no documents come back, DrawPrizes builds one tile per URL
 * on the main thread. kvp_Prizes links each tile to a configuration Id and price, which the tap
 * handler reads before opening the prize page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PointPrizeMenu : MenuContainerPage
    {
        private DataManager dataManager;
        private Options Options;
        private PointsHub PointData;

        private Grid g_main,
           g_buttons,
           g_topbar;
        private ActivityIndicator ai_loading;

        /// <summary>
        /// Recorded by OnSizeAllocated and read by DrawPrizes to size each grid row at half the
        /// page width.
        /// </summary>
        private double d_DeviceWidth;
        private bool b_Landscape;
        /// <summary>
        /// Set in DrawPrizes from the prize count; the loop there places tiles by index and does
        /// not read it.
        /// </summary>
        private double i_rowsNeeded;
        private double i_columnsNeeded;
        private double i_prizeCount;
        private double i_builtRows;

        /// <summary>
        /// Documents still waiting for a storage URL; the front item is handled and then removed at
        /// each step of the URL chain.
        /// </summary>
        private List<Documents> l_prizes;
        private List<Bravatec.Xamarin.Forms.Generic_Configuration> l_config = new List<Generic_Configuration>();
        /// <summary>
        /// One URL per processed document, in processing order; DrawPrizes builds one tile per
        /// entry.
        /// </summary>
        private List<string> l_PrizeURLS = new List<string>();
        /// <summary>
        /// Each entry pairs (configuration Id, configuration Value) with a URL. It is added only
        /// when a configuration's Id equals the document's ItemId, so this list can be shorter than
        /// l_PrizeURLS.
        /// </summary>
        private List<KeyValuePair<KeyValuePair<int, string>, string>> kvp_Prizes = new List<KeyValuePair<KeyValuePair<int, string>, string>>(); 

        private ScrollView sv_MainBody = new ScrollView();
        private TapGestureRecognizer tapped = new TapGestureRecognizer();
        /// <summary>
        /// One recognizer shared by every prize tile; the handler tells tiles apart by the sender's
        /// ClassId and AutomationId.
        /// </summary>
        private TapGestureRecognizer tap_prize = new TapGestureRecognizer(); 


        private ILoadingOverlayControl _overlayController;
        /// <summary>
        /// Resolved from DependencyService on first read and cached. It is null when no
        /// implementation is registered, which is why every caller checks it before use.
        /// </summary>
        public ILoadingOverlayControl OverlayController
        {
            get
            {
                if (this._overlayController == null)
                {
                    this._overlayController = DependencyService.Get<ILoadingOverlayControl>();
                }

                return this._overlayController;
            }
        }
        /// <summary>
        /// Filled in the constructor with the point entries whose Total_Points is below zero.
        /// </summary>
        private List<PointsTotal> l_PrizesRedeemed = new List<PointsTotal>();
        public PointPrizeMenu(DataManager dm, Options options, PointsHub ph_Home) : base(false)
        {
            this.BackgroundColor = Color.FromHex("E5E500");
            this.dataManager = dm;
            this.Options = options;
            this.PointData = ph_Home;
            this.Title = "Prizes";

            // Row 0 is the fixed 60-unit top bar and row 1 holds the scroll view that fills the
            // remaining height.
            this.g_main = new Grid()
            {
                Margin = 0,
                Padding = 0
            };
            g_main.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(60, GridUnitType.Absolute)
            });
            g_main.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            g_main.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            g_main.Children.Add(sv_MainBody, 0, 1);

            #region Top Bar
            this.g_topbar = new Grid()
            {
                Padding = 10,
                BackgroundColor = Color.White
            };
            // Three columns: 40 units for the profile picture, the remaining width for the point
            // total, and 40 units on the right.
            g_topbar.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(40, GridUnitType.Absolute)
            });
            g_topbar.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            g_topbar.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(40, GridUnitType.Absolute)
            });
            // Tapped_Tapped checks this ClassId to decide that the profile page should open.
            Grid g_Profile = new Grid()
            {
                ClassId = "Profile"
            };
            Image i_UserSetting = new Image();
            // Falls back to the embedded placeholder image when the user has no profile picture.
            if(ph_Home.MyProfilePicture == null)
            {
                i_UserSetting.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png");
            }else
            {
                i_UserSetting.Source = ph_Home.MyProfilePicture;
            }
                
            g_Profile.Children.Add(i_UserSetting);
            g_Profile.GestureRecognizers.Add(tapped);
            this.tapped.Tapped += Tapped_Tapped;
            
            // The point total is written once here and is not refreshed when PointData changes
            // later.
            Label l_TotalPoints = new Label()
            {
                Text = this.PointData.i_TotalPoints.ToString(),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 25
            };

            Label l_TextPoints = new Label()
            {
                Text = "miles",
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18
            };

            StackLayout sl_points = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { l_TotalPoints, l_TextPoints }
            };
            Image i_UserBell = new Image();
            i_UserBell.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.cog.png");

            g_topbar.Children.Add(g_Profile, 0, 0);
            g_topbar.Children.Add(sl_points, 1, 0);
            #endregion

            // Two equal columns; DrawPrizes adds the rows as tiles are placed.
            this.g_buttons = new Grid() { Padding = 15 };
            this.g_buttons.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            this.g_buttons.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            this.ai_loading = new ActivityIndicator()
            {
                IsEnabled = true,
                IsRunning = true,
                IsVisible = true,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center

            };
            this.g_main.Children.Add(this.g_topbar, 0, 0);
            this.Content = this.g_main;



            l_PrizesRedeemed = PointData.l_MyPoints.Where(w => w.Total_Points < 0).ToList();

            //call get configurations
            if (this.OverlayController != null)
            {
                this.OverlayController.ShowOverlay();
                this.OverlayController.ChangeOverlayText("Loading Prizes. Please wait...");
            }

            // First link of the loading chain. The call returns at once, and GetConfigCompleted
            // continues once the configuration entries arrive.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_Configuration", new List<Param>()
            {
                new Param("Id", (object)null),
                new Param("Generic_Configuration_Table_Id", (object)1),
                new Param("Generic_Configuration_Key_Id", (object)858),
                new Param("Parent_Id", (object)null)
            }, new AsyncCallback(GetConfigCompleted));
        }

        public void GetConfigCompleted(IAsyncResult r)
        {
            // The whole handler runs on the main thread, so the l_config assignment, the overlay
            // update and the next request are all issued from there.
            Device.BeginInvokeOnMainThread(delegate ()
            {
                try
                {
                l_config = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Generic_Configuration>(r, true, null);

                if (this.OverlayController != null)
                {
                    this.OverlayController.ShowOverlay();
                    this.OverlayController.ChangeOverlayText("Loading Prizes. Nearly there...");
                }

                    // IdList carries every configuration Id received, so only documents tied to
                    // those entries are requested.
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId,
                        "Get_Documents",
                        new List<Param>()
                        {
                                                new Param("MultiUserId", (object)(-1)),
                                                new Param("DocumentType", (object)"Prizes"),
                                                new Param("IdList", "idlist", l_config.Select(s => (object)s.Id).ToArray())
                        },
                        new AsyncCallback(GetDocuments));
                }
                catch (Exception ex)
                {
                    // On failure the overlay is hidden and the error goes to GenericFaultHandling;
                    // no further request is made, so the chain stops here.
                    if (this.OverlayController != null)
                        this.OverlayController.HideOverlay();
                    this.dataManager.GenericFaultHandling(ex);
                }
            });
        }


        /// <summary>
        /// Stores the prize documents and starts the URL chain. Any exception here is reported and
        /// the overlay is hidden.
        /// </summary>
        private void GetDocuments(IAsyncResult result)
        {
            // This runs on the callback's thread, so UI changes are posted through
            // BeginInvokeOnMainThread.
            try
            {
                l_prizes = this.dataManager.DataAccess.GetList<Documents>(result, true, null);

                // With no documents the URL chain is skipped and DrawPrizes builds a grid with no
                // tiles.
                if (l_prizes.Count == 0)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        if (this.OverlayController != null)
                        {
                            this.OverlayController.HideOverlay();
                            this.OverlayController.ChangeOverlayText("");
                        }
                        DrawPrizes();
                    });
                    return;
                }

                this.GetAzureURL();

            }
            catch (Exception ex)
            {
                // Hiding the overlay is posted to the main thread, while GenericFaultHandling runs
                // immediately on the callback thread.
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    if (this.OverlayController != null)
                    {
                        this.OverlayController.HideOverlay();
                        this.OverlayController.ChangeOverlayText("");
                    }
                });
                this.dataManager.GenericFaultHandling(ex);
            }
        }


        private void GetAzureURL()
        {
            // Always asks for the first remaining document, named as DocumentId + "_" + FileName;
            // for example, DocumentId 12 and FileName "car.png" give "12_car.png". Both callers
            // guarantee that l_prizes is not empty here.
            dataManager.DataAccess.GetData(
                "GetAzureStorageUrl",
                new List<Param>()
                {
                        new Param("Session", dataManager.SessionId),
                        new Param("ContainerName", "documents"),
                        new Param("FileName", l_prizes.FirstOrDefault().DocumentId + "_" + l_prizes.FirstOrDefault().FileName)
                },
                new AsyncCallback(GetAzureStorageUrlCompleted));
        }

        private void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                string url = dataManager.DataAccess.GetObject<StringResult>(result).Value;
                l_PrizeURLS.Add(url);
                // The match uses the document still at the front, so it must run before RemoveAt
                // below.
                var config = l_config.FirstOrDefault(f => f.Id == l_prizes[0].ItemId);

                if (config != null)
                {
                    
                    kvp_Prizes.Add(new KeyValuePair<KeyValuePair<int, string>, string>(new KeyValuePair<int, string>(config.Id, config.Value), url));
                }
                

                // While more than one document remains, the front one is dropped and the next URL
                // is requested, so only one request is in flight at a time. With 3 documents there
                // are 3 requests, and the third completion sees Count 1 and draws the grid.
                if (l_prizes.Count > 1)
                {
                    l_prizes.RemoveAt(0);
                    this.GetAzureURL();

                    // The progress text counts against the configuration list. For example, with 5
                    // entries and 5 documents, l_prizes falls from 5 to 4 after the first URL,
                    // giving "Prize 1 of 5".
                    string progressText = "Loading Prizes. Prize " + (l_config.Count - l_prizes.Count) + " of " + l_config.Count.ToString();
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        if (this.OverlayController != null)
                        {
                            this.OverlayController.ShowOverlay();
                            this.OverlayController.ChangeOverlayText(progressText);
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        if (this.OverlayController != null)
                        {
                            this.OverlayController.HideOverlay();
                            this.OverlayController.ChangeOverlayText("");
                        }
                        DrawPrizes();
                    });
                }

            }
            catch (Exception ex)
            {
                // An exception here makes no further request, so DrawPrizes is not reached.
                this.dataManager.GenericFaultHandling(ex);
            }
        }

        private void DrawPrizes()
        {
            
            // With 5 URLs and 2 columns, 5 / 2 = 2.5 rounds away from zero to 3 rows.
            i_prizeCount = l_PrizeURLS.Count();
            i_columnsNeeded = 2;
            i_rowsNeeded = Math.Round(i_prizeCount / i_columnsNeeded, MidpointRounding.AwayFromZero);

            // The first row is added before the loop. Its height is half the width recorded at
            // this moment, and later size changes do not resize existing rows.
            this.g_buttons.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(d_DeviceWidth / 2, GridUnitType.Absolute)
            });
            int column = 0;
            for(var i = 0; i < l_PrizeURLS.Count; i++)
            {
                int intValue = 0;
                // int.TryParse succeeds only when i / 2 prints as a whole number. For i = 1 the
                // text "0.5" fails and intValue stays 0; for i = 2 it is "1", so a new row starts.
                // A new row therefore begins at each even index from 2 on, and index 0 uses the
                // row added above.
                double result = (double)i / (double)i_columnsNeeded;
                int.TryParse(result.ToString(), out intValue);

                if (intValue > 0)
                {

                    this.g_buttons.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = new GridLength(d_DeviceWidth / 2, GridUnitType.Absolute)
                    });

                    // Each new row starts again at the left column.
                    column = 0;
                }

                #region prize display
                Grid g_prize_main = new Grid()
                {
                    Padding = new Thickness(10, 10)
                };
               
                // Star heights of 1:5:2 give the header area 1/8, the image 5/8 and the price
                // button 2/8 of the tile height.
                g_prize_main.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });
                g_prize_main.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(5, GridUnitType.Star)
                });
                g_prize_main.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(2, GridUnitType.Star)
                });

                Image prize_image = new Image()
                {
                    Source = ImageSource.FromUri(new Uri(l_PrizeURLS[i]))
                };
                
                // This button spans all three rows behind the image and price button, so it serves
                // as the tile's white background and border.
                Button b_bordercolor = new Button()
                {
                    BackgroundColor = Color.White
                };

                Button b_bg_prize = new Button()
                {
                    Text = "",
                    BackgroundColor = Color.Yellow,
                    TextColor = Color.Black
                };

                // The tile is matched to its configuration through the URL. With no match, the
                // default pair has a null Value, so the tile shows no price and its ClassId and
                // AutomationId stay unset.
                var prizeOBJPair = kvp_Prizes.FirstOrDefault(f => f.Value == l_PrizeURLS[i]);

                if (prizeOBJPair.Key.Value != null)
                {
                    // The configuration Value is split on ';' and its first part is used as the
                    // price. For example, "500;Cinema" gives the text "500 miles" and an
                    // AutomationId of "500"; a Value with no ';' leaves the tile without a price.
                    var items = prizeOBJPair.Key.Value.Split(';');

                    if (items.ToList().Count > 1)
                    {
                        b_bg_prize.Text = items[0] + " miles";
                        g_prize_main.ClassId = prizeOBJPair.Key.Key.ToString();
                        g_prize_main.AutomationId = items[0];
                    }
                }
               

                
                g_prize_main.Children.Add(b_bordercolor, 0, 0);
                g_prize_main.Children.Add(prize_image, 0, 1);
             
                Grid.SetRowSpan(b_bordercolor, 3);
                g_prize_main.Children.Add(b_bg_prize, 0, 2);
                // The tile goes into the newest row at the current column, 0 or 1.
                this.g_buttons.Children.Add(g_prize_main, column, this.g_buttons.RowDefinitions.Count - 1);

                column++;
                
                g_prize_main.GestureRecognizers.Add(tap_prize);

             
                #endregion

            }

           

            // Subscribed once after all tiles are built, and shared by every tile through
            // tap_prize.
            tap_prize.Tapped += Tap_Prize_Tapped;


            // Replaces the scroll view's content with the filled prize grid.
            this.sv_MainBody.Content = this.g_buttons;

            ai_loading.IsVisible = false;
            ai_loading.IsRunning = false;
        }


        private void Tap_Prize_Tapped(object sender, EventArgs e)
        {
            var btn = sender as Grid;

            // Finds the prize by configuration Id held in the tile's ClassId; with no match, the
            // default pair is passed on to PointPrizes.
            var get_prize = kvp_Prizes.FirstOrDefault(w => w.Key.Key.ToString() == btn.ClassId);

            int get_prize_count = PointData.l_MyPoints.Where(c => c.Generic_Configuration_Table_Id == 17).Count();

            // AutomationId holds the price. Convert.ToInt32 turns a null price into 0, so a tile
            // without a price passes this check, while non-numeric text throws FormatException. A
            // point total equal to the price is enough to continue.
            if (PointData.i_TotalPoints < Convert.ToInt32(btn.AutomationId))
            {
                DisplayAlert("Warning", "You don't have enough miles to redeem this prize", "OK");
                return;
            }


            Navigation.PushAsync(new PointPrizes(dataManager, this.Options, this.PointData, get_prize));
        }

        private void Tapped_Tapped(object sender, EventArgs e)
        {
            // The cast expects a Grid sender; only g_Profile carries this recognizer.
            string btn = ((Grid)sender).ClassId;

            if (btn == "Profile")
            {
                Navigation.PushAsync(new PointProfile(dataManager, this.Options, this.PointData, null));
            }
        }

        /// <summary>
        /// The width is stored for DrawPrizes row heights. b_Landscape becomes true when width is
        /// at least height, so a square size counts as landscape.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            this.d_DeviceWidth = width;
            if (width < height)
            {
                //portrait
                this.b_Landscape = false;
            }
            else
            {
                //landscape
                this.b_Landscape = true;
            }
        }

    }

}

/*
 * Shows a prize the user picked and lets a manager's PIN redeem it by writing a negative points
 * record to the server. The constructor receives the prize as a nested pair. The inner key is an
 * id sent as the record's parent, the inner value is text of the form cost;name, and the outer
 * value is the image source. Redeem checks the typed PIN against a configuration value, then
 * chains three stored-procedure calls, each started from the previous call's callback. The outcome
 * is reported on the main thread, and OnSizeAllocated records the page size and orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Shell
{
    public class PointPrizes : MenuContainerPage
    {
        DataManager dataManager;
        Options Options;
        /// <summary>
        /// The cost parsed from the text before ';'. It is sent negated as the points value.
        /// </summary>
        int i_Prize;
        /// <summary>
        /// Kept so the redeem handler can read the prize id and the full cost;name text after the
        /// constructor returns.
        /// </summary>
        KeyValuePair<KeyValuePair<int, string>, string> kvp_Clicked;
        string s_Prize = "";

        /// <summary>
        /// Updated on every size allocation. b_Landscape is true whenever width is at least height.
        /// </summary>
        double d_DeviceWidth, d_DeviceHeight;
        bool b_Landscape;

        public PointPrizes(DataManager dm, Options options, PointsHub ph_Home, KeyValuePair<KeyValuePair<int, string>, string> kvp)
            : base(false)
        {
            this.Title = "Claim your Prize";
            dataManager = dm;
            this.Options = options;

            this.kvp_Clicked = kvp;

            // The image area and the details share the height equally. The last 50-unit row holds
            // the Redeem button.
            Grid g_OuterGrid = new Grid { RowSpacing = 10 };
            g_OuterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_OuterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g_OuterGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            Grid g_Points = new Grid();
            g_Points.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            // 0.2 : 0.6 : 0.2 columns keep the prize image in the middle 60% of the width.
            g_Points.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            g_Points.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            g_Points.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });


            Image i_PrizeBacking = new Image { Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PointsSystem.giftbacking.png"), Aspect = Aspect.Fill };

            // The outer value is a string, converted implicitly to an ImageSource.
            Image i_BeigeBacking = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Source = kvp_Clicked.Value, Aspect = Aspect.AspectFit };

            g_Points.Children.Add(i_PrizeBacking, 0, 0);
            // The image is placed in row 1, beyond the single Auto row. The spans set below
            // stretch the backing behind it across rows 0 to 2 and all three columns.
            g_Points.Children.Add(i_BeigeBacking, 1, 1);


            Grid.SetColumnSpan(i_PrizeBacking, 3);
            Grid.SetRowSpan(i_PrizeBacking, 3);


            Grid g_RedeemDets = new Grid { RowSpacing = 10 };
            g_RedeemDets.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_RedeemDets.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_RedeemDets.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g_RedeemDets.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            Label l_Congrats = new Label {
                Text = "CONGRATULATIONS",
                TextColor = Color.Black,
                FontSize = 25,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            // For "250;Free Coffee", s_Prize becomes "Free Coffee" and i_Prize becomes 250.
            s_Prize = kvp_Clicked.Key.Value.Substring(kvp_Clicked.Key.Value.IndexOf(';') + 1);
            // The text must contain ';'. Otherwise IndexOf returns -1 and Substring(0, -1) throws,
            // and a non-numeric cost makes Convert.ToInt32 throw.
            i_Prize = Convert.ToInt32(kvp_Clicked.Key.Value.Substring(0, kvp_Clicked.Key.Value.IndexOf(';')));

            Label l_PrizeName = new Label
            {
                Text = s_Prize,
                TextColor = Color.Black,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            Label l_RedeemInstruction = new Label
            {
                Text = "Show this to your manager so they can enter a PIN below for you to redeem your prize",
                TextColor = Color.Gray,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20,0)
            };

            Entry e_PIN = new Entry
            {
                FontFamily = this.Options.TextFamily,
                TextColor = Color.Gray,
                BackgroundColor = Color.White,
                Placeholder = "Enter PIN...",
                Margin = new Thickness(20,0),
                HeightRequest = 50
            };


            // Starts disabled, and only a change to the PIN text enables it.
            Button btn_Redeem = new Button
            {
                FontFamily = this.Options.TextFamily,
                TextColor = this.Options.ButtonText,
                BackgroundColor = options.ButtonBackground,
                Margin = 0,
                Text = "REDEEM",
                IsEnabled = false,
                FontSize = 18,
                BorderRadius = 0,
                HeightRequest = 50
            };

            // Shared by the handlers below. It is true from a correct PIN until a failure resets
            // it, so typing cannot re-enable the button mid-redemption. Nothing resets it on
            // success, so the button stays disabled after a redemption.
            bool b_Redeeming = false;
            e_PIN.TextChanged += (sender, e) =>
            {
                // Any text change, even clearing the box, enables the button unless a redemption
                // is in progress.
                btn_Redeem.IsEnabled = !b_Redeeming;
            };


            btn_Redeem.Clicked += (sender, e) =>
            {
                // With no configuration list, or no entry for key 874, the click does nothing and
                // shows no message.
                if (dataManager.MultiUser.GenericConfigMultiLevel == null)
                {
                    return;
                }

                Generic_Configuration gc_PIN = dataManager.MultiUser.GenericConfigMultiLevel.FirstOrDefault(f => f.Generic_Configuration_Key_Id == 874);

                if (gc_PIN == null)
                {
                    return;
                }

                // The typed text must match the configured value exactly, including case.
                if (e_PIN.Text != gc_PIN.Value)
                {
                    DisplayAlert("Oops!", "Incorrect Code", "OK");
                    return;
                }

                // Disabled before the server call so a second tap cannot start a second
                // redemption.
                btn_Redeem.IsEnabled = false;
                b_Redeeming = true;

                try
                {
                    // Creates the points record. Value is the negated cost, so a cost of 250 is
                    // written as -250. Parent_Id is the prize id, and Notes keeps the full
                    // cost;name text.
                    dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point", new List<Param>
                    {
                        new Param("MultiId", dataManager.MultiUser.MultiId),
                        new Param("Value", -i_Prize),
                        new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                        new Param("Parent_Id", kvp_Clicked.Key.Key),
                        new Param("Generic_Configuration_Table_Id", 17),
                        new Param("Id", 0),
                        new Param("Notes", kvp_Clicked.Key.Value)
                    }, arRes2 =>
                    {
                        List<IdObj> returnObj2 = dataManager.DataAccess.GetList<IdObj>(arRes2, true);

                        // The chain continues only when exactly one id comes back. Any other count
                        // ends it with no alert, and the button stays disabled.
                        if (returnObj2.Count == 1)
                        {
                            int i_PointId = returnObj2[0].Id;

                            try
                            {
                                // Links the new record, by its returned id, to the current user
                                // with table id 2.
                                dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner", new List<Param>
                                    {
                                        new Param("Point_Id", i_PointId),
                                        new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                                        new Param("Parent_Id", dataManager.MultiUser.MultiUserId),
                                        new Param("Generic_Configuration_Table_Id", 2),
                                        new Param("Id", 0),
                                    }, arRes =>
                                    {
                                        var returnObj = dataManager.DataAccess.GetList<IdObj>(arRes, true);

                                        try
                                        {
                                            // A second link, to the user's site, with table id 50.
                                            // If SiteId has no value, .Value throws before the
                                            // call and the catch below reports the failure.
                                            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Create_Generic_League_Point_Earner", new List<Param>
                                            {
                                                new Param("Point_Id", i_PointId),
                                                new Param("Create_Id", dataManager.MultiUser.MultiUserId),
                                                new Param("Parent_Id", dataManager.MultiUser.SiteId.Value),
                                                new Param("Generic_Configuration_Table_Id", 50),
                                                new Param("Id", 0),
                                            }, arRes1 =>
                                            {
                                                // The success alert follows whatever this list
                                                // holds; its contents are not checked.
                                                var returnObj1 = dataManager.DataAccess.GetList<IdObj>(arRes, true);

                                                // Alerts are posted to the main thread because these
                                                // callbacks may run off it.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    DisplayAlert("Success", "Prize has been redeemed", "OK");
                                                });
                                            });


                                        }
                                        catch
                                        {
                                            // Each catch shows a retry message, clears the
                                            // redeeming flag and re-enables the button so the user
                                            // can try again.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                                                b_Redeeming = false;
                                                btn_Redeem.IsEnabled = true;
                                            });
                                        }
                                    });
                            }
                            catch
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                                    b_Redeeming = false;
                                    btn_Redeem.IsEnabled = true;
                                });
                            }
                        }
                    });
                }
                catch
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Oops!", "Something went wrong, please try again", "OK");
                        b_Redeeming = false;
                        btn_Redeem.IsEnabled = true;
                    });
                }
            };

            // Added without a position, so the image grid goes to row 0. The details go in row 1
            // and the button in the 50-unit row 2.
            g_OuterGrid.Children.Add(g_Points);
            g_RedeemDets.Children.Add(l_Congrats);
            g_RedeemDets.Children.Add(l_PrizeName, 0, 1);
            g_RedeemDets.Children.Add(l_RedeemInstruction, 0, 2);
            g_RedeemDets.Children.Add(e_PIN, 0, 3);
            g_OuterGrid.Children.Add(btn_Redeem, 0, 2);
            g_OuterGrid.Children.Add(g_RedeemDets, 0, 1);
            Content = g_OuterGrid;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            d_DeviceWidth = width;
            d_DeviceHeight = height;

            // Equal width and height count as landscape.
            if (width < height)
            {
                b_Landscape = false;
            }
            else
            {
                b_Landscape = true;
            }
        }
    }
}

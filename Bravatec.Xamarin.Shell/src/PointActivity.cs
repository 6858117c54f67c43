/*
 * Shows a list of users with their point totals and point type. The constructor sets up a ListView
 * that uses PointActivityView rows and clears each selection, then requests the league point
 * table. The completion callback converts each returned PointsTotal into a Points item on the main
 * thread and binds the collection as the list's source. Points derives from PointActivityView and
 * carries the values for one row.
 */
using Bravatec.Xamarin.Shell.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Controls;
using Bravatec.Xamarin.Forms.Helpers;
using Bravatec.Xamarin.Forms.Menu;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class PointActivity : MenuContainerPage
    {
        DataManager dataManager;

        Options Options;

        PointsHub PointData;

        /// <summary>
        /// Items are appended to this collection and it is never cleared, so each completed request
        /// adds its rows to the ones already shown.
        /// </summary>
        ObservableCollection<Points> l_Everyones = new ObservableCollection<Points>();

        ListView lv_PointActivity = new ListView();

        public PointActivity(DataManager dm, Options options, PointsHub pointdata) : base(false)
        {
            dataManager = dm;

            this.Options = options;

            PointData = pointdata;

            Title = "Activity";

            Grid mainGrid = new Grid();

            lv_PointActivity.ItemTemplate = new DataTemplate(typeof(PointActivityView));
            // Resetting SelectedItem to null right away stops a tapped row from staying
            // highlighted.
            lv_PointActivity.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; }; // de-select the row
            
            ScrollView AvatarsScroll = new ScrollView() { Content = lv_PointActivity };

            mainGrid.Children.Add(AvatarsScroll);



            GetEveryonePointsTotal();

            Content = mainGrid;

            
        }

        /// <summary>
        /// One row's data: the profile picture, display name, point value and point type.
        /// </summary>
        public class Points : PointActivityView
        {
            public ImageSource ProfilePic {get;set;}

            public string UserName { get; set; }

            public int PointValue { get; set; }

            public string PointType { get; set; }
        }


        /// <summary>
        /// Gets the everyone points total.
        /// </summary>
        private void GetEveryonePointsTotal()
        {
            // The reply arrives later in GetEveryonePointsCompleted; the parameter values are
            // passed as they stand.
            dataManager.DataAccess.CallProcedure(dataManager.SessionId, "Get_Generic_League_Point_Table", new List<Param> { new Param("MultiId", dataManager.MultiUser.MultiId), new Param("Generic_Configuration_Table_Id", 2), new Param("Parent_Id", null), new Param("Additional_Information", true) }, GetEveryonePointsCompleted);
        }

        /// <summary>
        /// Gets the everyone points completed.
        /// </summary>
        /// <param name="result">The result.</param>
        private void GetEveryonePointsCompleted(IAsyncResult result)
        {
            // The list is read before the UI work is queued, so a failed call is caught here.
            try
            {
                List<PointsTotal> l_Points = dataManager.DataAccess.GetList<PointsTotal>(result);
                Device.BeginInvokeOnMainThread(() => 
                {
                    foreach (PointsTotal item in l_Points)
                    {
                        // FullName is shown as UserName and Total_Points as PointValue.
                        l_Everyones.Add(new Points {ProfilePic = item.ProfilePic, UserName = item.FullName, PointValue = item.Total_Points, PointType = item.PointsType});
                    }

                    // Because the source is an ObservableCollection, rows added to it later also
                    // appear in the list without rebinding.
                    lv_PointActivity.ItemsSource = l_Everyones;
                });
            }
            catch (Exception)
            {
                
            }
        }
    }
}

/*
 * Holds one points entry for data binding, with UserPoints read from the JSON "Points" field.
 * Every other displayed property returns a fixed value.
 */
using System.Linq;
using Newtonsoft.Json;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
        public class Points : NotifyChangedProperty
        {
            /// <summary>
            /// Always 0, and it raises no change notification.
            /// </summary>
            public int GlobalRank { get{ return 0; } }
            /// <summary>
            /// Setting the points also raises a change for PointReason, so bound views refresh both
            /// together.
            /// </summary>
            [JsonProperty("Points")]
            public int UserPoints { get { return i_Points; } set { i_Points = value; OnPropertyChanged("UserPoints"); OnPropertyChanged("PointReason"); } }
            public string UserSite { get{ return ""; } }
            public string PointReason { get { return s_Gift; } }
            public string UserName { get{ return user; } }
            public string UserProfileImageURL { get{ return "Bravatec.Xamarin.Shell.Images.PointsSystem.profileimage.png"; } }


            string user = "";
            string s_Gift = "Gift from your manager";

            string s_ExternalAward = "Positive Feebback on Trip Adviser";

            string s_InternalAward = "Employee of the Month";
            int i_Points;
        }

}

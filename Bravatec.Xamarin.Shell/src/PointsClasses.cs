/*
 * Plain data holders for points screens. AchievementItems carries achievement details with no
 * change notification. PointsTotal is a bindable row for points totals: each property setter
 * stores its value and raises OnPropertyChanged, inherited from NotifyChangedProperty, under the
 * property's own name. Firstname and Surname also raise FullName, which is computed and has no
 * backing field.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;
    using Bravatec.Xamarin.Forms;
    using Bravatec.Xamarin.Forms.Menu;
    using global::Xamarin.Forms;

    public class AchievementItems
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Value { get; set; }
        public string CDN_Icon_Address { get; set; }
        public int Achieved { get; set; }
    }

    /// <summary>
    /// Every setter raises its notification even when the new value equals the old one.
    /// </summary>
    public class PointsTotal : NotifyChangedProperty
    {
        private int _parentId;
        private int i_TotalPoints;
        private string s_RankOrder;
        private string _siteName;
        private string _firstName;
        private string _surname;
        private ImageSource _profilePic;
        /// <summary>
        /// Public fields, not properties, so assigning them raises no change notification.
        /// </summary>
        public System.Nullable<int> Generic_Configuration_Table_Id;
        public string PointsType;

        public int Parent_Id
        {
            get { return _parentId; }
            set
            {
                _parentId = value;
                OnPropertyChanged("Parent_Id");
            }
        }

        public int Total_Points
        {
            get { return i_TotalPoints; }
            set
            {
                i_TotalPoints = value;
                OnPropertyChanged("Total_Points");
            }
        }

        public string RankOrder
        {
            get { return s_RankOrder; }
            set
            {
                s_RankOrder = value;
                OnPropertyChanged("RankOrder");
            }
        }

        public string Site_Name
        {
            get { return _siteName; }
            set
            {
                _siteName = value;
                OnPropertyChanged("Site_Name");
            }
        }

        public string Firstname
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged("Firstname");
                // FullName is derived from Firstname and Surname, so bound views learn of its
                // change only through these extra notifications.
                OnPropertyChanged("FullName");
            }
        }

        public string Surname
        {
            get { return _surname; }
            set
            {
                _surname = value;
                OnPropertyChanged("Surname");
                OnPropertyChanged("FullName");
            }
        }

        public string FullName
        {
            // Example: Firstname "Ann" and a null Surname give "Ann " because string concatenation
            // treats null as empty.
            get { return this.Firstname + " " + this.Surname; }
        }

        public ImageSource ProfilePic
        {
            get { return this._profilePic; }
            set
            {
                this._profilePic = value;
                this.OnPropertyChanged("ProfilePic");
            }
        }
    }
}

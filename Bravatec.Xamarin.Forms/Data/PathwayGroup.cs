using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A group of people working through a pathway, with the user's part in it.
    /// </summary>
    public class PathwayGroup
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Pathway group id.</summary>
        public int Pathway_Group_Id { get; set; }

        /// <summary>Group id, as the group lists name it.</summary>
        public int Group_Id { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>True when the user is a member.</summary>
        public bool Is_Member { get; set; }

        /// <summary>True when the user authorises for the group.</summary>
        public bool Is_Authoriser { get; set; }

        /// <summary>The group's authorisation assignments.</summary>
        public List<AuthorisationsAssign_View> l_PathwayAssigns { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A direct descendant of a user in the staff hierarchy.
    /// </summary>
    public class Base_MultiUsersHierarchyInfoLiteExtended
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>Firstname.</summary>
        public string Firstname { get; set; }

        /// <summary>Surname.</summary>
        public string Surname { get; set; }

        /// <summary>Position.</summary>
        public string Position { get; set; }

        /// <summary>1 when the user has descendants of their own.</summary>
        public int HasChildren { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A group of authorisations, possibly nested under a parent group.
    /// </summary>
    public class AuthorisationGroups
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Authorisation group id.</summary>
        public int AuthorisationGroupId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>Parent group id.</summary>
        public int? ParentGroupId { get; set; }

        /// <summary>Pathway item id.</summary>
        public int Pathway_Item_Id { get; set; }
    }
}

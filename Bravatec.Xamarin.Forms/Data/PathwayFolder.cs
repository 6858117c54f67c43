namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A folder on a pathway.
    /// </summary>
    public class PathwayFolder
    {
        /// <summary>Id.</summary>
        public int? Id { get; set; }

        /// <summary>Parent id.</summary>
        public int? Parent_Id { get; set; }

        /// <summary>Pathway group id.</summary>
        public int Pathway_Group_Id { get; set; }

        /// <summary>Category id.</summary>
        public int? Category_Id { get; set; }

        /// <summary>Authorisation group id.</summary>
        public int Authorisation_Group_Id { get; set; }

        /// <summary>Icon id.</summary>
        public int? Icon_Id { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

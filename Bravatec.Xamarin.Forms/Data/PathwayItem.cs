namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An item on a pathway: a course, resource, folder, group, authorisation ...
    /// </summary>
    public class PathwayItem
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Parent id.</summary>
        public int? Parent_Id { get; set; }

        /// <summary>Pathway group id.</summary>
        public int Pathway_Group_Id { get; set; }

        /// <summary>Category id.</summary>
        public int? Category_Id { get; set; }

        /// <summary>Pathway category id.</summary>
        public int PathwayCategoryId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }

        /// <summary>What the item does, e.g. "Course", "Resource", "Group".</summary>
        public string Action { get; set; }

        /// <summary>What the action works on, e.g. a product or group id.</summary>
        public string Action_Data { get; set; }

        /// <summary>Alternative action.</summary>
        public string AlternativeAction { get; set; }

        /// <summary>Category action.</summary>
        public string CategoryAction { get; set; }

        /// <summary>Icon id.</summary>
        public int? Icon_Id { get; set; }

        /// <summary>Pathway icon id.</summary>
        public int? Pathway_Icon_Id { get; set; }

        /// <summary>Custom course id.</summary>
        public int CustomCourseId { get; set; }

        /// <summary>Order index.</summary>
        public int Order_Index { get; set; }

        /// <summary>Arrangment.</summary>
        public int? Arrangment { get; set; }

        /// <summary>Group order.</summary>
        public int GroupOrder { get; set; }

        /// <summary>Set once the user has completed the item.</summary>
        public bool ItemComplete { get; set; }
    }
}

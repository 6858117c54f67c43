namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A link between two generic configuration objects (e.g. a news item and a site).
    /// </summary>
    public class GenericLink
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Object id.</summary>
        public int Object_Id { get; set; }

        /// <summary>Object generic configuration table id.</summary>
        public int Object_Generic_Configuration_Table_Id { get; set; }

        /// <summary>Generic configuration key id.</summary>
        public int Generic_Configuration_Key_Id { get; set; }

        /// <summary>Link id.</summary>
        public int Link_Id { get; set; }

        /// <summary>Link generic configuration table id.</summary>
        public int Link_Generic_Configuration_Table_Id { get; set; }

        /// <summary>Link description.</summary>
        public string Link_Description { get; set; }

        /// <summary>Amend id.</summary>
        public int Amend_Id { get; set; }

        /// <summary>Object_Id as read from a data set row.</summary>
        public int ObjectId { get; set; }

        /// <summary>Object_Generic_Configuration_Table_Id as read from a data set row.</summary>
        public int ObjectGenericConfigurationTableId { get; set; }

        /// <summary>Generic_Configuration_Key_Id as read from a data set row.</summary>
        public int GenericConfigurationKeyId { get; set; }

        /// <summary>Link_Id as read from a data set row.</summary>
        public int LinkId { get; set; }

        /// <summary>Link_Generic_Configuration_Table_Id as read from a data set row.</summary>
        public int LinkGenericConfigurationTableId { get; set; }
    }
}

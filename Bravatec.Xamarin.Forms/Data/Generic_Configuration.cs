namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A configuration value for a key, held at a level (table) for a parent object.
    /// </summary>
    public class Generic_Configuration
    {
        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Generic configuration key id.</summary>
        public int Generic_Configuration_Key_Id { get; set; }

        /// <summary>The level: 1 company, 43 position ...</summary>
        public int Generic_Configuration_Table_Id { get; set; }

        /// <summary>The object at that level.</summary>
        public int Parent_Id { get; set; }

        /// <summary>Value.</summary>
        public string Value { get; set; }
    }
}

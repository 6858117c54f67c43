namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A dependency of an object on another generic configuration object.
    /// </summary>
    public class Generic_Dependency
    {
        /// <summary>Object id.</summary>
        public int Object_Id { get; set; }

        /// <summary>Dependency generic configuration table id.</summary>
        public int Dependency_Generic_Configuration_Table_Id { get; set; }

        /// <summary>Dependency value.</summary>
        public int Dependency_Value { get; set; }

        /// <summary>Kind of the dependent item, e.g. "PathwayItem".</summary>
        public string Item_Type { get; set; }

        /// <summary>The dependent item.</summary>
        public int Item_Id { get; set; }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// An object id with its type, sent as an array parameter to the web service; __type names the
    /// service's contract.
    /// </summary>
    public class Object_Type_Id
    {
        /// <summary>The service's contract name, e.g. "Object_Type_Id:#BravatecMobileDataAccess".</summary>
        public string __type { get; set; }

        /// <summary>Object id.</summary>
        public int? Object_Id { get; set; }

        /// <summary>Type (generic configuration table) of the object.</summary>
        public int Type_Id { get; set; }
    }
}

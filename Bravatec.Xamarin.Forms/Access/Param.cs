namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// One named parameter of a service call (a procedure, data method or stats query).
    /// </summary>
    public class Param
    {
        #region Properties
        /// <summary>
        /// The parameter's name, as the service names it.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The SQL type the caller gives for the value ("int", "datetime", "idlist" ...); the value
        /// itself is what is sent.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The value; null sends a null, an array sends a list.
        /// </summary>
        public object Value { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// An empty parameter whose name and value are set afterwards.
        /// </summary>
        public Param()
        {
        }

        /// <summary>
        /// A parameter with a name and a value (null when left out).
        /// </summary>
        public Param(string name, object value = null)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// A parameter with a name, a type and a value.
        /// </summary>
        public Param(string name, string type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }
        #endregion
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A single text value the service returns (a session id, a URL, "Success" ...).
    /// </summary>
    public class StringResult
    {
        /// <summary>The value.</summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// A single yes/no value the service returns.
    /// </summary>
    public class BoolResult
    {
        /// <summary>The value.</summary>
        public bool Value { get; set; }
    }

    /// <summary>
    /// A single number the service returns.
    /// </summary>
    public class IntResult
    {
        /// <summary>The value.</summary>
        public int Value { get; set; }
    }

    /// <summary>
    /// The id of a row the service saved or found.
    /// </summary>
    public class IdObj
    {
        /// <summary>The row's id.</summary>
        public int Id { get; set; }
    }

    /// <summary>
    /// The id of a row the service has just created.
    /// </summary>
    public class NewIdObj
    {
        /// <summary>The new row's id.</summary>
        public int NewId { get; set; }
    }

    /// <summary>
    /// Who a session belongs to: a multi-user account or a single user.
    /// </summary>
    public class SessionObject
    {
        /// <summary>The multi-user account's id, 0 when the session is a single user's.</summary>
        public int MultiUserId { get; set; }

        /// <summary>The single user's id, 0 when the session is a multi-user account's.</summary>
        public int SingleId { get; set; }
    }

    /// <summary>
    /// A place on the map the service found (e.g. for a postcode).
    /// </summary>
    public class Location
    {
        /// <summary>Height in metres.</summary>
        public int Altitude { get; set; }

        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; set; }

        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; set; }
    }
}

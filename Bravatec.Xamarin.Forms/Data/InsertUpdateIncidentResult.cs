namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Answer of the incident save procedure.
    /// </summary>
    public class InsertUpdateIncidentResult
    {
        /// <summary>Incident id.</summary>
        public int IncidentId { get; set; }
    }
}

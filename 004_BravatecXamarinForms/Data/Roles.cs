namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A role.
    /// </summary>
    public class Roles
    {
        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

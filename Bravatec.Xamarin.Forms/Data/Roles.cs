namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A role.
    /// </summary>
    public class Roles
    {
        /// <summary>Role id.</summary>
        public int RoleId { get; set; }

        /// <summary>Description.</summary>
        public string Description { get; set; }
    }
}

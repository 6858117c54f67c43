namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A single (not company) user.
    /// </summary>
    public class Single
    {
        /// <summary>Single id.</summary>
        public int SingleId { get; set; }

        /// <summary>User name.</summary>
        public string UserName { get; set; }

        /// <summary>Firstname.</summary>
        public string Firstname { get; set; }

        /// <summary>Surname.</summary>
        public string Surname { get; set; }
    }
}

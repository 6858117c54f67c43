namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A recipient of a message.
    /// </summary>
    public class MessageAssign
    {
        /// <summary>Multi user id.</summary>
        public int MultiUserId { get; set; }

        /// <summary>First name.</summary>
        public string FirstName { get; set; }

        /// <summary>Surname.</summary>
        public string Surname { get; set; }
    }
}

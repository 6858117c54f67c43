namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A single sign-on session (Insert_SSO): the guid a handler takes as its SSO parameter.
    /// </summary>
    public class SSO
    {
        /// <summary>The session's guid.</summary>
        public string Session_Guid { get; set; }
    }
}

/*
 * Event data for a successful login, carrying the options, a session id and user details in
 * multi-user and single-user forms.
 */
using System;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using System.Net.Http;

namespace Bravatec.Xamarin.Shell
{
    public class LoginSuccessfulEventArgs : EventArgs
    {
        public Options options { get; set; }
        public String SessionId { get; set; }
        public MultiUserExtended MultiUserInfo { get; set; }
        /// <summary>
        /// Fully qualified because both imported namespaces define Single, and System.Single is the
        /// float type.
        /// </summary>
        public Bravatec.Xamarin.Forms.Single SingleUserInfo { get; set; }
    }
}

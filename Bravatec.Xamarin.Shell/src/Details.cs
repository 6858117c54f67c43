/*
 * Holds an email address that Json.NET reads and writes under the "Email_Address" key.
 */
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell
{
    public class Details
    {
        [JsonProperty("Email_Address")]
        string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }


    }
}

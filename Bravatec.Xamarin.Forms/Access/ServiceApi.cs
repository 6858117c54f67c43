using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The signed-in user's registration with the service; its Api begins the requests that sign
    /// on with the user's own credentials.
    /// </summary>
    public class ServiceRegistration
    {
        /// <summary>
        /// A registration whose requests go through dataAccess in the given session.
        /// </summary>
        public ServiceRegistration(DataAccess dataAccess, string sessionId)
        {
            Api = new ServiceApi(dataAccess, sessionId);
        }

        /// <summary>The requests made with the user's credentials.</summary>
        public ServiceApi Api { get; }
    }

    /// <summary>
    /// Requests to the service made with the user's credentials; each returns the begun request,
    /// which DataAccess.GetObjectAsync calls back on.
    /// </summary>
    public class ServiceApi
    {
        private readonly DataAccess da_DataAccess;
        private readonly string s_SessionId;

        /// <summary>
        /// The requests of a session, sent through dataAccess.
        /// </summary>
        public ServiceApi(DataAccess dataAccess, string sessionId)
        {
            da_DataAccess = dataAccess;
            s_SessionId = sessionId;
        }

        /// <summary>
        /// Begins a single sign-on request (data method "GetSSO") with the user's credentials and
        /// key; the reply is a StringResult holding the sign-on token.
        /// </summary>
        public IAsyncResult GetSSO(string username, string password, string answer, string indexes)
        {
            return da_DataAccess.Post("GetSSO", null, new List<Param>
            {
                new Param("Session", s_SessionId),
                new Param("Username", username),
                new Param("Password", password),
                new Param("Answer", answer),
                new Param("Indexes", indexes)
            }, null);
        }
    }
}

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The key that a single sign-on request sends with the user's credentials: an answer and
    /// the indexes it is read at. The service takes both as they are given.
    /// </summary>
    public class SsoKey
    {
        /// <summary>The answer part of the key.</summary>
        public string Answer { get; set; }

        /// <summary>The indexes part of the key.</summary>
        public string Indexes { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// The app's link to the maker's web service, at the address in the setting (environment
    /// variable) BRAVATEC_SERVICE_URL. A call is begun with a callback (the APM style); the callback
    /// gets an IAsyncResult from which GetList, GetObject or EndCallProcedure read the reply.
    /// Wire format (JSON): a data method, procedure or stats query is a POST to
    /// {address}/{name} with the body {"Session": id or null, "Params": {name: value, ...}}; a GET
    /// request (single sign-on) carries its parameters in the query string. The reply is
    /// {"Result": rows, an object or null} or {"Error": the service's message}.
    /// </summary>
    public class DataAccess
    {
        #region Fields
        private const string s_ServiceUrlSetting = "BRAVATEC_SERVICE_URL";
        private static readonly HttpClient s_Client = new HttpClient();
        #endregion

        #region Properties
        /// <summary>
        /// The web service's address, read from the setting BRAVATEC_SERVICE_URL.
        /// </summary>
        public string WEBSERVICE_URL
        {
            get { return Environment.GetEnvironmentVariable(s_ServiceUrlSetting); }
        }
        #endregion

        #region Calls
        /// <summary>
        /// Calls a data method of the service (sign-in, uploads, storage URLs ...); the session,
        /// where needed, is one of the parameters ("Session").
        /// </summary>
        public void GetData(string method, List<Param> parameters, AsyncCallback callback)
        {
            Post(method, null, parameters, callback);
        }

        /// <summary>
        /// Runs a named procedure of the service in the given session.
        /// </summary>
        public void CallProcedure(string sessionId, string procedure, List<Param> parameters, AsyncCallback callback)
        {
            Post(procedure, sessionId, parameters, callback);
        }

        /// <summary>
        /// Runs a named statistics query (MIRIVO) in the given session.
        /// </summary>
        public void CallMIRIVO(string sessionId, string query, List<Param> parameters, AsyncCallback callback)
        {
            Post(query, sessionId, parameters, callback);
        }

        /// <summary>
        /// Runs a named procedure and completes, with the result that GetList reads, once its reply
        /// (or a failure) is in.
        /// </summary>
        public async Task<IAsyncResult> CallProcedureAsync(string sessionId, string procedure, List<Param> parameters)
        {
            IAsyncResult t_Result = Post(procedure, sessionId, parameters, null);
            await Task.WhenAny((Task)t_Result).ConfigureAwait(false);
            return t_Result;
        }

        /// <summary>
        /// Begins a GET of uri under baseUri, with the parameters in the query string; T is the type
        /// the reply is read as (GetObject). Returns the result that GetObject reads.
        /// </summary>
        public IAsyncResult BeginGetRequest<T>(string baseUri, string uri, List<Param> parameters, AsyncCallback callback)
        {
            string s_Url = baseUri.TrimEnd('/') + "/" + uri.TrimStart('/');
            if (parameters != null && parameters.Count > 0)
            {
                s_Url += (s_Url.Contains("?") ? "&" : "?") + string.Join("&", parameters.Select(p =>
                    Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? "")));
            }

            return Send(new HttpRequestMessage(HttpMethod.Get, s_Url), callback);
        }

        /// <summary>
        /// Calls back when a request already begun (e.g. ServiceApi.GetSSO) has its reply; T is the
        /// type the callback reads with GetObject.
        /// </summary>
        public void GetObjectAsync<T>(IAsyncResult request, Action<IAsyncResult> callback)
        {
            ((Task)request).ContinueWith(t => callback(t), TaskScheduler.Default);
        }

        /// <summary>
        /// Begins a POST of the named call and returns the result the callback also gets.
        /// </summary>
        internal IAsyncResult Post(string name, string sessionId, List<Param> parameters, AsyncCallback callback)
        {
            JObject o_Params = new JObject();
            foreach (Param p in parameters)
            {
                o_Params[p.Name] = p.Value == null ? JValue.CreateNull() : JToken.FromObject(p.Value);
            }

            JObject o_Body = new JObject
            {
                ["Session"] = sessionId,
                ["Params"] = o_Params
            };
            HttpRequestMessage t_Request = new HttpRequestMessage(HttpMethod.Post, WEBSERVICE_URL.TrimEnd('/') + "/" + Uri.EscapeDataString(name))
            {
                Content = new StringContent(o_Body.ToString(Formatting.None), Encoding.UTF8, "application/json")
            };

            return Send(t_Request, callback);
        }

        /// <summary>
        /// Sends the request; when the reply (or a failure) is in, the callback runs on a
        /// background thread with the result (an exception the callback lets out is dropped). The
        /// result's AsyncState is the address asked.
        /// </summary>
        private static IAsyncResult Send(HttpRequestMessage request, AsyncCallback callback)
        {
            Task<JObject> t_Reply = ReadReplyAsync(request).ContinueWith((t, s) => t.GetAwaiter().GetResult(), request.RequestUri.ToString(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            if (callback != null)
            {
                t_Reply.ContinueWith(t => callback(t), TaskScheduler.Default);
            }

            return t_Reply;
        }

        private static async Task<JObject> ReadReplyAsync(HttpRequestMessage request)
        {
            using (request)
            using (HttpResponseMessage t_Response = await s_Client.SendAsync(request).ConfigureAwait(false))
            {
                t_Response.EnsureSuccessStatusCode();
                string s_Body = await t_Response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Dates stay text, so a text value comes back exactly as the service sent it.
                using (JsonTextReader t_Reader = new JsonTextReader(new StringReader(s_Body)) { DateParseHandling = DateParseHandling.None })
                {
                    return JObject.Load(t_Reader);
                }
            }
        }
        #endregion

        #region Reading replies
        /// <summary>
        /// Reads the rows of a reply (waiting for it if need be): a list of rows, a single object as
        /// a list of one, nothing as an empty list. An error the service reports is thrown as an
        /// exception with the service's message, which the screens pass to their fault handling.
        /// </summary>
        public List<T> GetList<T>(IAsyncResult result, bool showError = false, global::Xamarin.Forms.Page page = null)
        {
            JToken t_Result = ReadResult(result);
            if (t_Result == null || t_Result.Type == JTokenType.Null)
                return new List<T>();

            if (t_Result is JArray)
                return t_Result.ToObject<List<T>>();

            return new List<T> { t_Result.ToObject<T>() };
        }

        /// <summary>
        /// Reads the object of a reply (waiting for it if need be): the object, the first row of a
        /// list, or the default of T when there is none. An error the service reports is thrown as
        /// an exception with the service's message.
        /// </summary>
        public T GetObject<T>(IAsyncResult result)
        {
            JToken t_Result = ReadResult(result);
            if (t_Result is JArray)
                t_Result = t_Result.First;

            if (t_Result == null || t_Result.Type == JTokenType.Null)
                return default(T);

            return t_Result.ToObject<T>();
        }

        /// <summary>
        /// As GetObject, but stops waiting with an OperationCanceledException when the token is
        /// cancelled first.
        /// </summary>
        public T GetObject<T>(IAsyncResult result, CancellationToken cancellationToken)
        {
            WaitHandle.WaitAny(new[] { result.AsyncWaitHandle, cancellationToken.WaitHandle });
            cancellationToken.ThrowIfCancellationRequested();

            return GetObject<T>(result);
        }

        /// <summary>
        /// Reads a procedure's reply as a DataSet: on success one table of the rows, otherwise the
        /// service's message with Success false.
        /// </summary>
        public DataSet EndCallProcedure(IAsyncResult result)
        {
            JObject o_Reply = ((Task<JObject>)result).GetAwaiter().GetResult();
            string s_Error = (string)o_Reply["Error"];
            if (s_Error != null)
                return new DataSet(s_Error);

            JToken t_Result = o_Reply["Result"];
            if (t_Result is JArray)
                return new DataSet(t_Result.OfType<JObject>());

            return new DataSet(t_Result is JObject ? new[] { (JObject)t_Result } : new JObject[0]);
        }

        /// <summary>
        /// Waits for the reply and returns its result, throwing the service's error message.
        /// </summary>
        private static JToken ReadResult(IAsyncResult result)
        {
            JObject o_Reply = ((Task<JObject>)result).GetAwaiter().GetResult();
            string s_Error = (string)o_Reply["Error"];
            if (s_Error != null)
                throw new Exception(s_Error);

            return o_Reply["Result"];
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Calls the cognitive services over HTTP: posts the request to the service's endpoint at the
    /// address of the setting BRAVATEC_COGNITIVE_URL and returns the answer's text. A failed call,
    /// or no address set, throws.
    /// </summary>
    public class CognitiveServiceClient : ICognitiveService
    {
        #region Fields

        private static readonly Dictionary<ServiceType, string> d_Paths = new Dictionary<ServiceType, string>
        {
            { ServiceType.Emotion, "emotion/v1.0/recognize" },
            { ServiceType.ComputerVision, "vision/v1.0/analyze" }
        };

        #endregion

        #region Calls

        /// <summary>
        /// Posts a JSON request (e.g. {"url": link of a picture}) to the service.
        /// </summary>
        public Task<string> CallService(ServiceType serviceType, string subscriptionKey, string request, Dictionary<string, string> query = null)
        {
            return Post(serviceType, subscriptionKey, new StringContent(request, Encoding.UTF8, "application/json"), query);
        }

        /// <summary>
        /// Posts raw bytes (e.g. a picture) to the service.
        /// </summary>
        public Task<string> CallService(ServiceType serviceType, string subscriptionKey, byte[] byteData, Dictionary<string, string> query = null)
        {
            ByteArrayContent bac_Content = new ByteArrayContent(byteData);
            bac_Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return Post(serviceType, subscriptionKey, bac_Content, query);
        }

        private static async Task<string> Post(ServiceType serviceType, string subscriptionKey, HttpContent content, Dictionary<string, string> query)
        {
            string s_Url = (Environment.GetEnvironmentVariable("BRAVATEC_COGNITIVE_URL") ?? "").TrimEnd('/') + "/" + d_Paths[serviceType];
            if (query != null && query.Count > 0)
            {
                s_Url += "?" + string.Join("&", query.Select(kvp => Uri.EscapeDataString(kvp.Key) + "=" + Uri.EscapeDataString(kvp.Value)));
            }

            using (HttpClient hc_Client = new HttpClient())
            using (HttpRequestMessage hrm_Request = new HttpRequestMessage(HttpMethod.Post, s_Url) { Content = content })
            {
                hrm_Request.Headers.TryAddWithoutValidation("Ocp-Apim-Subscription-Key", subscriptionKey);
                using (HttpResponseMessage hrm_Response = await hc_Client.SendAsync(hrm_Request))
                {
                    hrm_Response.EnsureSuccessStatusCode();
                    return await hrm_Response.Content.ReadAsStringAsync();
                }
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Reads what a picture shows (faces, categories, tags, size and colours) through the computer
    /// vision service.
    /// </summary>
    public static class ComputerVisionService
    {
        #region Fields

        /// <summary>The parts of the analysis the Emotions page shows; size and format always come.</summary>
        private static readonly Dictionary<string, string> d_Query = new Dictionary<string, string>
        {
            { "visualFeatures", "Categories,Tags,Faces,Color" }
        };

        #endregion

        #region Calls

        /// <summary>
        /// The analysis of the picture at the link; null when the service can't read it.
        /// </summary>
        public static Task<ComputerVisionData> GetComputerVisionData(string subscriptionKey, Uri imageUri)
        {
            return Read(new CognitiveServiceClient().CallService(ServiceType.ComputerVision, subscriptionKey, JsonConvert.SerializeObject(new { url = imageUri.ToString() }), d_Query));
        }

        /// <summary>
        /// The analysis of the picture's bytes; null when the service can't read it.
        /// </summary>
        public static Task<ComputerVisionData> GetComputerVisionData(string subscriptionKey, byte[] imageData)
        {
            return Read(new CognitiveServiceClient().CallService(ServiceType.ComputerVision, subscriptionKey, imageData, d_Query));
        }

        /// <summary>
        /// The service's answer with the answer itself as RAW_JSON; null when the call failed.
        /// </summary>
        private static async Task<ComputerVisionData> Read(Task<string> call)
        {
            try
            {
                string s_Json = await call;
                ComputerVisionData cvd_Data = JsonConvert.DeserializeObject<ComputerVisionData>(s_Json);
                cvd_Data.RAW_JSON = s_Json;
                return cvd_Data;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}

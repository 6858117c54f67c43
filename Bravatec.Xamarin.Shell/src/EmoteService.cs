using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Reads the emotions of the face in a picture through the emotion service.
    /// </summary>
    public static class EmoteService
    {
        #region Calls

        /// <summary>
        /// The emotion scores of the face in the picture at the link; null when the service can't
        /// read it.
        /// </summary>
        public static Task<EmoteData> GetEmoteData(string subscriptionKey, Uri imageUri)
        {
            return Read(new CognitiveServiceClient().CallService(ServiceType.Emotion, subscriptionKey, JsonConvert.SerializeObject(new { url = imageUri.ToString() })));
        }

        /// <summary>
        /// The emotion scores of the face in the picture's bytes; null when the service can't read
        /// it.
        /// </summary>
        public static Task<EmoteData> GetEmoteData(string subscriptionKey, byte[] imageData)
        {
            return Read(new CognitiveServiceClient().CallService(ServiceType.Emotion, subscriptionKey, imageData));
        }

        /// <summary>
        /// The first face of the service's answer (a list of faces) with the answer as RAW_JSON;
        /// null when the call failed or found no face.
        /// </summary>
        private static async Task<EmoteData> Read(Task<string> call)
        {
            try
            {
                string s_Json = await call;
                EmoteData ed_Face = JsonConvert.DeserializeObject<List<EmoteData>>(s_Json).FirstOrDefault();
                if (ed_Face != null)
                {
                    ed_Face.RAW_JSON = s_Json;
                }

                return ed_Face;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}

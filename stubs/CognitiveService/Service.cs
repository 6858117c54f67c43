// Stand-in for the cognitive services (emotion and computer vision), which can't be had here. It
// answers on 127.0.0.1: POST /emotion/v1.0/recognize and POST /vision/v1.0/analyze?visualFeatures=...
// with the picture as bytes (application/octet-stream) or as {"url": link} (the stand-in fetches
// the link itself). No canned answers: it reads the picture's size and format from its header,
// and its colours from its pixels (PNG, decoded here) or, for other formats (no pixel decoder
// here), from the file's bytes read as colour triples. Each pixel is named with one of the
// service's colour names; what comes back is computed from those shares:
// - emotion: the whole picture is taken as one face; each score is the share of its colours
//   (anger red, contempt purple and pink, disgust green and teal, fear black, happiness yellow and
//   orange, neutral grey and brown, sadness blue, surprise white).
// - vision: metadata (width, height, format); color (background: the commonest colour,
//   foreground: the commonest in the middle, dominant: colours over a tenth, accent: the mean
//   colour as hex, black and white: no coloured pixels); tags (colours over a twentieth, by
//   share); one category (dark_/light_ and the background colour); one face (the whole picture:
//   age from the lightness, gender from warm or cool tones). Only the visualFeatures asked for
//   come back (Categories when none).
// The subscription key is not checked. A picture it can't read gets 400 with {"error": ...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CognitiveService
{
    /// <summary>
    /// A running stand-in for the cognitive services at its address.
    /// </summary>
    public class Service : IDisposable
    {
        #region Fields
        private readonly HttpListener hl_Listener = new HttpListener();
        private readonly HttpClient hc_Fetch = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly TextWriter tw_Log;
        #endregion

        #region Properties
        /// <summary>The address to set BRAVATEC_COGNITIVE_URL to, e.g. http://127.0.0.1:5090.</summary>
        public string Address { get; }
        #endregion

        #region Starting and stopping
        private Service(int port, TextWriter log)
        {
            Address = "http://127.0.0.1:" + port;
            tw_Log = log;
            hl_Listener.Prefixes.Add(Address + "/");
        }

        /// <summary>
        /// Starts the stand-in on 127.0.0.1:port (a free port when 0); each call is written to log
        /// when given.
        /// </summary>
        public static Service Start(int port, TextWriter log = null)
        {
            if (port == 0)
            {
                TcpListener t_Free = new TcpListener(IPAddress.Loopback, 0);
                t_Free.Start();
                port = ((IPEndPoint)t_Free.LocalEndpoint).Port;
                t_Free.Stop();
            }

            Service s_Service = new Service(port, log);
            s_Service.hl_Listener.Start();
            s_Service.Listen();
            return s_Service;
        }

        /// <summary>Stops the stand-in.</summary>
        public void Dispose()
        {
            hl_Listener.Close();
            hc_Fetch.Dispose();
        }

        private async void Listen()
        {
            while (hl_Listener.IsListening)
            {
                HttpListenerContext t_Context;
                try
                {
                    t_Context = await hl_Listener.GetContextAsync();
                }
                catch (Exception) when (!hl_Listener.IsListening)
                {
                    return;
                }

                // One task per request, so a picture fetched from this stand-in's own address can
                // be answered while its request waits.
                _ = Task.Run(() => Answer(t_Context));
            }
        }
        #endregion

        #region Requests
        private async Task Answer(HttpListenerContext context)
        {
            using (HttpListenerResponse t_Response = context.Response)
            {
                string s_Path = context.Request.Url.AbsolutePath.Trim('/');
                JToken t_Reply;
                try
                {
                    if (context.Request.HttpMethod != "POST" || (s_Path != "emotion/v1.0/recognize" && s_Path != "vision/v1.0/analyze"))
                    {
                        t_Response.StatusCode = 404;
                        t_Reply = Error("NotFound", "Resource not found");
                    }
                    else if (s_Path == "emotion/v1.0/recognize")
                    {
                        t_Reply = Emotion(Picture.Read(await ReadPicture(context.Request)));
                    }
                    else
                    {
                        t_Reply = Vision(Picture.Read(await ReadPicture(context.Request)), (context.Request.QueryString["visualFeatures"] ?? "Categories").Split(',').Select(f => f.Trim()).ToList());
                    }
                }
                catch (Exception ex)
                {
                    t_Response.StatusCode = 400;
                    t_Reply = Error("InvalidImage", ex.Message);
                }

                tw_Log?.WriteLine("{0} {1} -> {2} {3}", context.Request.HttpMethod, s_Path, t_Response.StatusCode, t_Reply.ToString(Formatting.None));
                byte[] b_Body = Encoding.UTF8.GetBytes(t_Reply.ToString(Formatting.None));
                t_Response.ContentType = "application/json";
                t_Response.OutputStream.Write(b_Body, 0, b_Body.Length);
            }
        }

        /// <summary>The picture's bytes: the body itself, or fetched from the link of a JSON body.</summary>
        private async Task<byte[]> ReadPicture(HttpListenerRequest request)
        {
            MemoryStream ms_Body = new MemoryStream();
            request.InputStream.CopyTo(ms_Body);
            if (request.ContentType == null || !request.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
            {
                return ms_Body.ToArray();
            }

            string s_Url = (string)JObject.Parse(Encoding.UTF8.GetString(ms_Body.ToArray()))["url"];
            try
            {
                return await hc_Fetch.GetByteArrayAsync(s_Url);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Could not download the image from " + s_Url + ": " + ex.Message);
            }
        }

        private static JObject Error(string code, string message)
        {
            return new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } };
        }
        #endregion

        #region Answers
        private static JArray Emotion(Picture picture)
        {
            JObject o_Scores = new JObject
            {
                ["anger"] = picture.Share("Red"),
                ["contempt"] = picture.Share("Purple", "Pink"),
                ["disgust"] = picture.Share("Green", "Teal"),
                ["fear"] = picture.Share("Black"),
                ["happiness"] = picture.Share("Yellow", "Orange"),
                ["neutral"] = picture.Share("Grey", "Brown"),
                ["sadness"] = picture.Share("Blue"),
                ["surprise"] = picture.Share("White")
            };
            return new JArray(new JObject { ["faceRectangle"] = picture.Rectangle(), ["scores"] = o_Scores });
        }

        private static JObject Vision(Picture picture, List<string> features)
        {
            List<KeyValuePair<string, double>> l_Colours = picture.Colours();
            string s_Background = l_Colours[0].Key;
            JObject o_Reply = new JObject();
            if (features.Contains("Categories"))
            {
                o_Reply["categories"] = new JArray(new JObject
                {
                    ["name"] = (picture.Lightness < 0.3 ? "dark_" : "light_") + s_Background.ToLowerInvariant(),
                    ["score"] = l_Colours[0].Value
                });
            }

            if (features.Contains("Tags"))
            {
                o_Reply["tags"] = new JArray(l_Colours.Where(kvp => kvp.Value > 0.05).Select(kvp => new JObject { ["name"] = kvp.Key.ToLowerInvariant(), ["confidence"] = kvp.Value }));
            }

            if (features.Contains("Faces"))
            {
                o_Reply["faces"] = new JArray(new JObject
                {
                    ["age"] = (int)Math.Round(70 - 50 * picture.Lightness),
                    ["gender"] = picture.Warm ? "Female" : "Male",
                    ["faceRectangle"] = picture.Rectangle()
                });
            }

            if (features.Contains("Color"))
            {
                o_Reply["color"] = new JObject
                {
                    ["dominantColorForeground"] = picture.MiddleColour,
                    ["dominantColorBackground"] = s_Background,
                    ["dominantColors"] = new JArray(l_Colours.Where(kvp => kvp.Value > 0.1).Select(kvp => kvp.Key)),
                    ["accentColor"] = picture.MeanHex,
                    ["isBWImg"] = l_Colours.All(kvp => kvp.Key == "Black" || kvp.Key == "White" || kvp.Key == "Grey")
                };
            }

            o_Reply["requestId"] = Guid.NewGuid().ToString();
            o_Reply["metadata"] = new JObject { ["width"] = picture.Width, ["height"] = picture.Height, ["format"] = picture.Format };
            return o_Reply;
        }
        #endregion
    }
}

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
using System.IO.Compression;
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

    /// <summary>
    /// A picture as the stand-in reads it: size and format from the header, and a colour name for
    /// each sampled pixel (with whether it lies in the middle half of the picture).
    /// </summary>
    internal class Picture
    {
        #region Properties
        public int Width { get; private set; }
        public int Height { get; private set; }
        public string Format { get; private set; }
        public double Lightness { get; private set; }
        public bool Warm { get; private set; }
        public string MeanHex { get; private set; }
        public string MiddleColour { get; private set; }
        private List<string> l_Names = new List<string>();
        #endregion

        #region Reading
        /// <summary>Reads a PNG, JPEG, GIF or BMP picture; throws for anything else.</summary>
        public static Picture Read(byte[] data)
        {
            Picture p = new Picture();
            List<(int R, int G, int B)> l_Pixels = null;
            if (data.Length > 28 && data[0] == 0x89 && Encoding.ASCII.GetString(data, 1, 3) == "PNG")
            {
                p.Format = "Png";
                p.Width = BigEndian(data, 16);
                p.Height = BigEndian(data, 20);
                l_Pixels = PngPixels(data, p.Width, p.Height);
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                p.Format = "Jpeg";
                // The frame header (SOF0 to SOF15, but not DHT C4, JPG C8, DAC CC) holds the size.
                for (int i = 2; i + 9 < data.Length; i += 2 + (data[i + 2] << 8 | data[i + 3]))
                {
                    int i_Marker = data[i + 1];
                    if (i_Marker >= 0xC0 && i_Marker <= 0xCF && i_Marker != 0xC4 && i_Marker != 0xC8 && i_Marker != 0xCC)
                    {
                        p.Height = data[i + 5] << 8 | data[i + 6];
                        p.Width = data[i + 7] << 8 | data[i + 8];
                        break;
                    }
                }
            }
            else if (data.Length > 10 && Encoding.ASCII.GetString(data, 0, 4) == "GIF8")
            {
                p.Format = "Gif";
                p.Width = data[6] | data[7] << 8;
                p.Height = data[8] | data[9] << 8;
            }
            else if (data.Length > 26 && data[0] == 'B' && data[1] == 'M')
            {
                p.Format = "Bmp";
                p.Width = BitConverter.ToInt32(data, 18);
                p.Height = Math.Abs(BitConverter.ToInt32(data, 22));
            }
            else
            {
                throw new InvalidDataException("Input data is not a valid image.");
            }

            // Without decoded pixels, the file's bytes are read as colour triples in a row of the
            // picture's width.
            int i_Width = l_Pixels == null ? Math.Max(1, p.Width) : p.Width;
            l_Pixels = l_Pixels ?? Enumerable.Range(0, data.Length / 3).Select(i => ((int)data[3 * i], (int)data[3 * i + 1], (int)data[3 * i + 2])).ToList();
            p.Measure(l_Pixels, i_Width);
            return p;
        }

        private void Measure(List<(int R, int G, int B)> pixels, int width)
        {
            int i_Step = Math.Max(1, pixels.Count / 250000);
            int i_Rows = Math.Max(1, pixels.Count / width);
            List<string> l_Middle = new List<string>();
            double d_R = 0, d_G = 0, d_B = 0;
            for (int i = 0; i < pixels.Count; i += i_Step)
            {
                (int r, int g, int b) = pixels[i];
                string s_Name = Name(r, g, b);
                l_Names.Add(s_Name);
                int x = i % width, y = i / width;
                if (x >= width / 4 && x < width - width / 4 && y >= i_Rows / 4 && y < i_Rows - i_Rows / 4)
                    l_Middle.Add(s_Name);
                d_R += r;
                d_G += g;
                d_B += b;
            }

            d_R /= l_Names.Count;
            d_G /= l_Names.Count;
            d_B /= l_Names.Count;
            Lightness = (0.299 * d_R + 0.587 * d_G + 0.114 * d_B) / 255;
            Warm = d_R >= d_B;
            MeanHex = ((int)d_R).ToString("X2") + ((int)d_G).ToString("X2") + ((int)d_B).ToString("X2");
            MiddleColour = (l_Middle.Count > 0 ? l_Middle : l_Names).GroupBy(n => n).OrderByDescending(grp => grp.Count()).First().Key;
        }

        /// <summary>The service's colour name of a pixel, from its hue, saturation and value.</summary>
        private static string Name(int r, int g, int b)
        {
            double d_Max = Math.Max(r, Math.Max(g, b)) / 255.0, d_Min = Math.Min(r, Math.Min(g, b)) / 255.0;
            double d_Sat = d_Max == 0 ? 0 : (d_Max - d_Min) / d_Max;
            if (d_Max < 0.2)
                return "Black";
            if (d_Sat < 0.15)
                return d_Max > 0.85 ? "White" : "Grey";

            double d_Hue = d_Max == d_Min ? 0
                : d_Max == r / 255.0 ? 60 * ((g - b) / 255.0 / (d_Max - d_Min)) % 360
                : d_Max == g / 255.0 ? 60 * ((b - r) / 255.0 / (d_Max - d_Min) + 2)
                : 60 * ((r - g) / 255.0 / (d_Max - d_Min) + 4);
            d_Hue = (d_Hue + 360) % 360;
            if (d_Hue < 15 || d_Hue >= 340)
                return "Red";
            if (d_Hue < 45)
                return d_Max < 0.6 ? "Brown" : "Orange";
            if (d_Hue < 70)
                return "Yellow";
            if (d_Hue < 165)
                return "Green";
            if (d_Hue < 195)
                return "Teal";
            if (d_Hue < 255)
                return "Blue";
            return d_Hue < 290 ? "Purple" : "Pink";
        }

        /// <summary>The pixels of an 8-bit, non-interlaced PNG; null for other kinds.</summary>
        private static List<(int R, int G, int B)> PngPixels(byte[] png, int width, int height)
        {
            int i_Type = png[25];
            int i_Channels = i_Type == 2 ? 3 : i_Type == 6 ? 4 : i_Type == 4 ? 2 : 1;
            if (png[24] != 8 || png[28] != 0 || i_Type == 1 || i_Type == 5 || i_Type > 6)
                return null;

            MemoryStream ms_Data = new MemoryStream();
            byte[] b_Palette = null;
            for (int i = 8; i + 8 <= png.Length; i += 12 + BigEndian(png, i))
            {
                string s_Chunk = Encoding.ASCII.GetString(png, i + 4, 4);
                if (s_Chunk == "IDAT")
                    ms_Data.Write(png, i + 8, BigEndian(png, i));
                else if (s_Chunk == "PLTE")
                    b_Palette = png.Skip(i + 8).Take(BigEndian(png, i)).ToArray();
            }

            MemoryStream ms_Raw = new MemoryStream();
            ms_Data.Position = 0;
            using (ZLibStream zs_Inflate = new ZLibStream(ms_Data, CompressionMode.Decompress))
                zs_Inflate.CopyTo(ms_Raw);
            byte[] b_Raw = ms_Raw.ToArray();

            int i_Stride = width * i_Channels;
            byte[] b_Previous = new byte[i_Stride], b_Row = new byte[i_Stride];
            List<(int R, int G, int B)> l_Pixels = new List<(int R, int G, int B)>(width * height);
            for (int y = 0; y < height; y++)
            {
                int i_Filter = b_Raw[y * (i_Stride + 1)];
                Array.Copy(b_Raw, y * (i_Stride + 1) + 1, b_Row, 0, i_Stride);
                for (int x = 0; x < i_Stride; x++)
                {
                    int a = x >= i_Channels ? b_Row[x - i_Channels] : 0, b = b_Previous[x], c = x >= i_Channels ? b_Previous[x - i_Channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int i_Add = i_Filter == 1 ? a : i_Filter == 2 ? b : i_Filter == 3 ? (a + b) / 2
                        : i_Filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    b_Row[x] = (byte)(b_Row[x] + i_Add);
                }

                for (int x = 0; x < width; x++)
                {
                    int o = x * i_Channels;
                    l_Pixels.Add(i_Type == 3 ? (b_Palette[3 * b_Row[o]], b_Palette[3 * b_Row[o] + 1], b_Palette[3 * b_Row[o] + 2])
                        : i_Channels >= 3 ? (b_Row[o], b_Row[o + 1], b_Row[o + 2])
                        : (b_Row[o], b_Row[o], b_Row[o]));
                }

                (b_Previous, b_Row) = (b_Row, b_Previous);
            }

            return l_Pixels;
        }

        private static int BigEndian(byte[] data, int offset)
        {
            return data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
        }
        #endregion

        #region Measures
        /// <summary>The share (0 to 1) of the sampled pixels that have one of the colour names.</summary>
        public double Share(params string[] names)
        {
            return Math.Round(l_Names.Count(n => names.Contains(n)) / (double)l_Names.Count, 6);
        }

        /// <summary>Each colour name with its share, commonest first.</summary>
        public List<KeyValuePair<string, double>> Colours()
        {
            return l_Names.GroupBy(n => n).OrderByDescending(grp => grp.Count())
                .Select(grp => new KeyValuePair<string, double>(grp.Key, Math.Round(grp.Count() / (double)l_Names.Count, 6))).ToList();
        }

        /// <summary>The whole picture as a face rectangle.</summary>
        public JObject Rectangle()
        {
            return new JObject { ["left"] = 0, ["top"] = 0, ["width"] = Width, ["height"] = Height };
        }
        #endregion
    }
}

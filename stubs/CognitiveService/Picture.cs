// Stand-in for the cognitive services, which can't be had here: how it reads a picture (see
// Service.cs for what it answers from it).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CognitiveService
{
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
        #endregion

        #region Fields
        private readonly List<string> l_Names = new List<string>();
        #endregion

        #region Reading
        /// <summary>Reads a PNG or JPEG picture; throws for anything else.</summary>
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
            else
            {
                // Only PNG and JPEG are read here, so any other format ends in this exception,
                // unlike the Computer Vision service, which also takes GIF and BMP pictures.
                throw new InvalidDataException("Input data is not a valid image.");
            }

            // Without decoded pixels, the file's bytes are read as colour triples in rows of the
            // picture's width.
            l_Pixels = l_Pixels ?? Enumerable.Range(0, data.Length / 3).Select(i => ((int)data[3 * i], (int)data[3 * i + 1], (int)data[3 * i + 2])).ToList();
            p.Measure(l_Pixels, Math.Max(1, p.Width));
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
            // The face rectangle is always the whole picture, from its header size, unlike the
            // emotion and face services, which locate each face and give an empty list when they
            // find none.
            return new JObject { ["left"] = 0, ["top"] = 0, ["width"] = Width, ["height"] = Height };
        }
        #endregion
    }
}

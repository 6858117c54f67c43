using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Helpers the screens share: links, dates and colours. The shell's HelperMethods derives from
    /// it and adds its own.
    /// </summary>
    public class HelperMethods
    {
        #region Fields

        private static readonly string[] sa_MirivoDateFormats = { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMdd" };
        private static readonly Regex r_ExtParam = new Regex("[?&]ext=");

        #endregion

        #region Links

        /// <summary>
        /// The URL to load a file from: a web view shown from HTML drops a link to a file, so a URL
        /// whose path ends in a file extension gets that extension as an "ext" parameter (e.g.
        /// ".../a.pdf" becomes ".../a.pdf?ext=.pdf"). Other URLs, and URLs that already have the
        /// parameter, come back unchanged.
        /// </summary>
        public static string GetUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url) || r_ExtParam.IsMatch(url))
            {
                return url;
            }

            Uri u_Url;
            string s_Path = Uri.TryCreate(url, UriKind.Absolute, out u_Url) ? u_Url.AbsolutePath : url.Split('?')[0];
            string s_Extension = System.IO.Path.GetExtension(s_Path);
            if (string.IsNullOrEmpty(s_Extension))
            {
                return url;
            }

            return url + (url.Contains("?") ? "&" : "?") + "ext=" + s_Extension;
        }

        /// <summary>
        /// Opens the link in the device's browser, on the main thread. A malformed URL throws
        /// here, before anything opens.
        /// </summary>
        public static void OpenLinkInNewPage(string url)
        {
            Uri u_Link = new Uri(url, UriKind.Absolute);
            Device.BeginInvokeOnMainThread(() => Device.OpenUri(u_Link));
        }

        #endregion

        #region Dates and text

        /// <summary>
        /// Reads a date of the MIRIVO statistics service ("yyyyMMdd", optionally followed by
        /// "HHmm" or "HHmmss"; other standard date forms are read too). Null when the text is empty
        /// or not a date.
        /// </summary>
        public static DateTime? GetMirivoDateTime(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            DateTime dt_Value;
            string s_Value = value.Trim();
            if (DateTime.TryParseExact(s_Value, sa_MirivoDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_Value)
                || DateTime.TryParse(s_Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt_Value))
            {
                return dt_Value;
            }

            return null;
        }

        /// <summary>
        /// The short form of a day or month name: its first three letters ("Monday" gives "Mon",
        /// "September" gives "Sep").
        /// </summary>
        public static string ShortenDayMonthText(string text)
        {
            if (text == null || text.Length <= 3)
            {
                return text;
            }

            return text.Substring(0, 3);
        }

        #endregion

        #region Colours

        /// <summary>
        /// The colour as a CSS colour, e.g. "rgba(255, 255, 255, 1)"; "transparent" for the
        /// default colour.
        /// </summary>
        public static string GetCssRgbString(Color color)
        {
            if (color.IsDefault)
            {
                return "transparent";
            }

            return string.Format(CultureInfo.InvariantCulture, "rgba({0}, {1}, {2}, {3})",
                (int)Math.Round(color.R * 255), (int)Math.Round(color.G * 255), (int)Math.Round(color.B * 255), color.A);
        }

        #endregion
    }
}

using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Bravatec.Xamarin.Forms.Menu.Enums;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Extension methods on text: character escapes, words, file names, e-mail addresses, and the
    /// string forms of <see cref="HelperMethods"/>.
    /// </summary>
    public static class StringExtentions
    {
        #region Fields

        private static readonly Regex r_EncodedCharacter = new Regex(@"\\u(?<Value>[a-fA-F0-9]{4})");
        private static readonly Regex r_Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        #endregion

        #region Characters

        /// <summary>
        /// Turns the HTML character references of text from the web service ("&amp;#8217;",
        /// "&amp;amp;" ...) into the characters they stand for. Null stays null.
        /// </summary>
        public static string ConvertUnicode(this string value)
        {
            return WebUtility.HtmlDecode(value);
        }

        /// <summary>
        /// Writes every character outside ASCII as a "\uXXXX" escape, so the web service stores
        /// plain ASCII. Null stays null.
        /// </summary>
        public static string EncodeNonAsciiCharacters(this string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder sb_Encoded = new StringBuilder();
            foreach (char c in value)
            {
                if (c > 127)
                {
                    sb_Encoded.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb_Encoded.Append(c);
                }
            }

            return sb_Encoded.ToString();
        }

        /// <summary>
        /// Turns the "\uXXXX" escapes written by <see cref="EncodeNonAsciiCharacters"/> back into
        /// their characters. Null stays null.
        /// </summary>
        public static string DecodeEncodedNonAsciiCharacters(this string value)
        {
            if (value == null)
            {
                return null;
            }

            return r_EncodedCharacter.Replace(value, m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }

        #endregion

        #region Words

        /// <summary>
        /// The text with its first letter in upper case (e.g. "people_young" becomes "People_young").
        /// </summary>
        public static string Capitalize(this string value)
        {
            return value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// The text with each underscore made a space (e.g. "People_young" becomes "People young").
        /// </summary>
        public static string ReplaceUnderscores(this string value)
        {
            return value.Replace('_', ' ');
        }

        #endregion

        #region Files and e-mail

        /// <summary>
        /// The extension of the file path, without its dot (e.g. "jpg"); the given default when
        /// the path has none.
        /// </summary>
        public static string FileExtention(this string path, string defaultExtension)
        {
            string s_Extension = System.IO.Path.GetExtension(path);
            return string.IsNullOrEmpty(s_Extension) ? defaultExtension : s_Extension.TrimStart('.');
        }

        /// <summary>
        /// True when the text is an e-mail address (name@domain.tld, spaces around it ignored).
        /// </summary>
        public static bool IsValidEmail(this string value)
        {
            return r_Email.IsMatch(value.Trim());
        }

        /// <summary>
        /// The text as an e-mail address to store: without the spaces around it.
        /// </summary>
        public static string AsEmail(this string value)
        {
            return value.Trim();
        }

        #endregion

        #region Helper forms

        /// <summary>
        /// <see cref="HelperMethods.GetUrl"/> of the text.
        /// </summary>
        public static string GetUrl(this string url)
        {
            return HelperMethods.GetUrl(url);
        }

        /// <summary>
        /// <see cref="HelperMethods.GetMirivoDateTime"/> of the text.
        /// </summary>
        public static DateTime? GetMirivoDateTime(this string value)
        {
            return HelperMethods.GetMirivoDateTime(value);
        }

        /// <summary>
        /// A menu tile's name written as the text type says.
        /// </summary>
        public static string Format(this string value, MenuTileTextType textType)
        {
            switch (textType)
            {
                case MenuTileTextType.Upper:
                    return value.ToUpperInvariant();
                case MenuTileTextType.Lower:
                    return value.ToLowerInvariant();
                default:
                    return value;
            }
        }

        #endregion
    }
}

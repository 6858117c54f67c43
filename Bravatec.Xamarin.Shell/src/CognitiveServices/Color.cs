/*
 * Holds the results of a colour analysis (dominant foreground, background and overall colours, an
 * accent colour and a black-and-white flag) as plain settable properties.
 */
using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json;

namespace Bravatec.Xamarin.Shell.CognitiveServices
{
    public class Color
    {
        public string dominantColorForeground { get; set; }
        public string dominantColorBackground { get; set; }
        public List<string> dominantColors { get; set; }
        public string accentColor { get; set; }
        public bool isBWImg { get; set; }
    }
}

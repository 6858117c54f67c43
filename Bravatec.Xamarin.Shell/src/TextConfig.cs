using System.Collections.Generic;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The shell's configurable texts: keys a brand can set in Options.TextConfig to replace a text
    /// that a screen asks for through DataManager.TextConfig(key, defaultValue).
    /// </summary>
    public static class TextConfig
    {
        /// <summary>
        /// The texts Options.TextConfig starts with. Each screen passes its own text as the default
        /// when it asks for a key, so no key needs a value here: the dictionary starts empty and a
        /// brand adds only the texts it changes.
        /// </summary>
        public static Dictionary<string, string> Defaults()
        {
            return new Dictionary<string, string>();
        }
    }
}

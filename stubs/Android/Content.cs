// Stand-in for Android.Content (Mono.Android): the context, its folders and its shared preferences. Preferences are kept
// as JSON, one file per name, in shared_prefs/ under the app's data folder: the folder the environment
// variable ANDROID_DATA_DIR names, else android-data in the temp folder. Only the string values the Android
// library reads and writes are here (a small form, to grow with Bravatec.Xamarin.Shell.Droid).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Content
{
    /// <summary>
    /// How a preferences file is opened.
    /// </summary>
    public enum FileCreationMode
    {
        /// <summary>Only this app reads and writes it.</summary>
        Private = 0
    }

    /// <summary>
    /// Saved key-value settings.
    /// </summary>
    public interface ISharedPreferences
    {
        /// <summary>
        /// Returns the saved string, or defValue when none is saved.
        /// </summary>
        string GetString(string key, string defValue);

        /// <summary>
        /// Starts a set of changes, saved by Commit.
        /// </summary>
        ISharedPreferencesEditor Edit();
    }

    /// <summary>
    /// A set of changes to saved settings.
    /// </summary>
    public interface ISharedPreferencesEditor
    {
        /// <summary>
        /// Sets a string value.
        /// </summary>
        ISharedPreferencesEditor PutString(string key, string value);

        /// <summary>
        /// Saves the changes; true when they were written.
        /// </summary>
        bool Commit();
    }

    /// <summary>
    /// The app's environment: its data folder and saved settings.
    /// </summary>
    public class Context
    {
        /// <summary>
        /// The app's data folder (ANDROID_DATA_DIR, else android-data in the temp folder).
        /// </summary>
        internal static string DataFolder
        {
            get
            {
                string s_Folder = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
                if (string.IsNullOrEmpty(s_Folder))
                {
                    s_Folder = Path.Combine(Path.GetTempPath(), "android-data");
                }
                Directory.CreateDirectory(s_Folder);
                return s_Folder;
            }
        }

        /// <summary>
        /// The app's own folder of the given kind (e.g. Android.OS.Environment.DirectoryPictures) under the
        /// data folder; it is made when missing.
        /// </summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(Directory.CreateDirectory(Path.Combine(DataFolder, "files", type)).FullName);
        }

        /// <summary>
        /// Returns the saved settings of the given name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferences(Path.Combine(DataFolder, "shared_prefs", name + ".json"));
        }
    }

    /// <summary>
    /// Settings kept as a JSON object in a file.
    /// </summary>
    internal sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly object o_FileLock = new object();
        private readonly string s_Path;

        internal SharedPreferences(string path)
        {
            s_Path = path;
        }

        /// <summary>
        /// Returns the saved string, or defValue when none is saved.
        /// </summary>
        public string GetString(string key, string defValue)
        {
            string s_Value;
            return Read().TryGetValue(key, out s_Value) ? s_Value : defValue;
        }

        /// <summary>
        /// Starts a set of changes, saved by Commit.
        /// </summary>
        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private Dictionary<string, string> Read()
        {
            lock (o_FileLock)
            {
                return File.Exists(s_Path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(s_Path))
                    : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Changes written into the file on Commit.
        /// </summary>
        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences sp_Owner;
            private readonly Dictionary<string, string> d_Changes = new Dictionary<string, string>();

            internal Editor(SharedPreferences owner)
            {
                sp_Owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                d_Changes[key] = value;
                return this;
            }

            public bool Commit()
            {
                lock (o_FileLock)
                {
                    Dictionary<string, string> d_Values = sp_Owner.Read();
                    foreach (KeyValuePair<string, string> kv in d_Changes)
                    {
                        d_Values[kv.Key] = kv.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(sp_Owner.s_Path));
                    File.WriteAllText(sp_Owner.s_Path, JsonSerializer.Serialize(d_Values));
                }
                return true;
            }
        }
    }
}

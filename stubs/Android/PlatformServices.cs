// Stand-in for the platform services of Xamarin.Forms.Platform.Android, which can't be had here: what
// Xamarin.Forms.Init installs so that Xamarin.Forms' own core runs. Android, a phone of 360 x 640 (scale 2),
// the main thread's queue and timers, Device.OpenUri shown on the phone's screen, Android's named font sizes,
// streams fetched over HTTP, files under the app's data folder, and system animations off (Android's
// "animator duration scale" 0), so animations jump to their end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The platform behind Device.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient hc_Client = new HttpClient();

        #region Threads and timers
        public bool IsInvokeRequired
        {
            get { return !MainThread.IsMainThread; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainThread.StartTimer(interval, callback);
        }

        public Ticker CreateTicker()
        {
            return new AnimationsOffTicker();
        }
        #endregion

        #region Platform
        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            get { return OSAppTheme.Light; }
        }

        public void OpenUriAction(Uri uri)
        {
            Phone.Notice("open uri: " + uri);
        }

        public void QuitApplication()
        {
            Phone.Notice("the app quit");
        }

        /// <summary>
        /// The app's assemblies: those loaded and those they reference, as Android loads them all at start.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            List<Assembly> l_Assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            for (int i = 0; i < l_Assemblies.Count; i++)
            {
                foreach (AssemblyName an in l_Assemblies[i].GetReferencedAssemblies())
                {
                    if (an.Name.StartsWith("System", StringComparison.Ordinal) || an.Name.StartsWith("Microsoft", StringComparison.Ordinal)
                        || an.Name == "netstandard" || an.Name == "mscorlib" || l_Assemblies.Any(a => a.GetName().Name == an.Name))
                    {
                        continue;
                    }
                    try
                    {
                        l_Assemblies.Add(Assembly.Load(an));
                    }
                    catch (FileNotFoundException)
                    {
                        // A reference that is not shipped with the app (never loaded on a phone either).
                    }
                }
            }
            return l_Assemblies.ToArray();
        }
        #endregion

        #region Sizes and colours
        /// <summary>
        /// Android's text sizes (sp) for the named sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType)
                        || typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// No native views draw here, so native controls take no room.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }
        #endregion

        #region Resources
        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            HttpResponseMessage hrm_Response = await hc_Client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return hrm_Response.IsSuccessStatusCode ? await hrm_Response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new DataFolderStorage();
        }
        #endregion
    }

    /// <summary>
    /// The phone's screen size.
    /// </summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize
        {
            get { return new Size(720, 1280); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(360, 640); }
        }

        public override double ScalingFactor
        {
            get { return 2; }
        }
    }

    /// <summary>
    /// Animations off: Xamarin.Forms then finishes each animation at once.
    /// </summary>
    internal sealed class AnimationsOffTicker : Ticker
    {
        public override bool SystemEnabled
        {
            get { return false; }
        }

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    /// <summary>
    /// The system resources (none are themed here).
    /// </summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    /// <summary>
    /// Keeps Application.Properties in PropertyStore.forms under the app's data folder.
    /// </summary>
    internal sealed class Deserializer : IDeserializer
    {
        private static string PropertyStore
        {
            get { return Path.Combine(global::Android.Content.Context.DataFolder, "PropertyStore.forms"); }
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> d_Properties = null;
            if (File.Exists(PropertyStore))
            {
                using (FileStream fs = File.OpenRead(PropertyStore))
                {
                    d_Properties = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(fs);
                }
            }
            return Task.FromResult(d_Properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (FileStream fs = File.Create(PropertyStore))
            {
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(fs, new Dictionary<string, object>(properties));
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Xamarin.Forms' file store (its image cache) on the app's data folder.
    /// </summary>
    internal sealed class DataFolderStorage : IIsolatedStorageFile
    {
        private static string Full(string path)
        {
            return Path.Combine(global::Android.Content.Context.DataFolder, path);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }
}

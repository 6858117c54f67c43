// Stand-in for the Plugin.DownloadManager package (namespaces Plugin.DownloadManager,
// Plugin.DownloadManager.Abstractions), which no package registry here serves. A download is fetched with
// HttpClient into the file that PathNameForDownloadedFile names, reporting its status and progress
// through PropertyChanged as it goes.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Plugin.DownloadManager.Abstractions
{
    /// <summary>
    /// Where a download is.
    /// </summary>
    public enum DownloadFileStatus
    {
        /// <summary>Created, not started.</summary>
        INITIALIZED,
        /// <summary>Receiving the file.</summary>
        RUNNING,
        /// <summary>The file is saved.</summary>
        COMPLETED,
        /// <summary>The download failed; StatusDetails says why.</summary>
        FAILED,
        /// <summary>The download was cancelled.</summary>
        CANCELED
    }

    /// <summary>
    /// One download; PropertyChanged reports each change of its status and byte counts.
    /// </summary>
    public interface IDownloadFile : INotifyPropertyChanged
    {
        /// <summary>Address the file is fetched from.</summary>
        string Url { get; }

        /// <summary>Where the download is.</summary>
        DownloadFileStatus Status { get; }

        /// <summary>Why the download failed.</summary>
        string StatusDetails { get; }

        /// <summary>Size of the file in bytes, once the server has said it (0 until then).</summary>
        float TotalBytesExpected { get; }

        /// <summary>Bytes received so far.</summary>
        float TotalBytesWritten { get; }
    }

    /// <summary>
    /// Creates and runs downloads.
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>Gives the full path a download is saved to.</summary>
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        /// <summary>A new download of the given address, not started.</summary>
        IDownloadFile CreateDownloadFile(string url);

        /// <summary>Starts the download in the background.</summary>
        void Start(IDownloadFile file);
    }
}

namespace Plugin.DownloadManager
{
    using Plugin.DownloadManager.Abstractions;

    /// <summary>
    /// Gives the download manager.
    /// </summary>
    public static class CrossDownloadManager
    {
        /// <summary>
        /// The download manager.
        /// </summary>
        public static IDownloadManager Current { get; } = new DownloadManagerImplementation();
    }

    /// <summary>
    /// Runs downloads with HttpClient.
    /// </summary>
    internal sealed class DownloadManagerImplementation : IDownloadManager
    {
        #region Fields
        private static readonly HttpClient s_Client = new HttpClient();
        #endregion

        #region IDownloadManager
        public Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFile(url);
        }

        /// <summary>
        /// Takes the file's path now, then fetches it in the background.
        /// </summary>
        public void Start(IDownloadFile file)
        {
            string s_Path = PathNameForDownloadedFile(file);
            Task.Run(() => ((DownloadFile)file).DownloadAsync(s_Client, s_Path));
        }
        #endregion
    }

    /// <summary>
    /// One download and its progress.
    /// </summary>
    internal sealed class DownloadFile : IDownloadFile
    {
        #region Fields
        private DownloadFileStatus _status;
        private string _statusDetails;
        private float _totalBytesExpected;
        private float _totalBytesWritten;
        #endregion

        #region Ctor
        public DownloadFile(string url)
        {
            Url = url;
        }
        #endregion

        #region IDownloadFile
        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }

        public DownloadFileStatus Status
        {
            get { return _status; }
            private set { _status = value; OnPropertyChanged(nameof(Status)); }
        }

        public string StatusDetails
        {
            get { return _statusDetails; }
            private set { _statusDetails = value; OnPropertyChanged(nameof(StatusDetails)); }
        }

        public float TotalBytesExpected
        {
            get { return _totalBytesExpected; }
            private set { _totalBytesExpected = value; OnPropertyChanged(nameof(TotalBytesExpected)); }
        }

        public float TotalBytesWritten
        {
            get { return _totalBytesWritten; }
            private set { _totalBytesWritten = value; OnPropertyChanged(nameof(TotalBytesWritten)); }
        }
        #endregion

        #region Download
        /// <summary>
        /// Fetches the file into a ".part" file beside the target, then puts it in place (replacing an
        /// older copy), so a failed download leaves no file under the target name.
        /// </summary>
        internal async Task DownloadAsync(HttpClient client, string s_Path)
        {
            string s_PartPath = s_Path + ".part";
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(Url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    TotalBytesExpected = response.Content.Headers.ContentLength ?? 0;
                    Status = DownloadFileStatus.RUNNING;

                    Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
                    using (Stream input = await response.Content.ReadAsStreamAsync())
                    using (FileStream output = File.Create(s_PartPath))
                    {
                        byte[] buffer = new byte[81920];
                        int i_Read;
                        while ((i_Read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, i_Read);
                            TotalBytesWritten += i_Read;
                        }
                    }
                }

                if (File.Exists(s_Path))
                {
                    File.Delete(s_Path);
                }
                File.Move(s_PartPath, s_Path);
                Status = DownloadFileStatus.COMPLETED;
            }
            catch (Exception ex)
            {
                if (File.Exists(s_PartPath))
                {
                    File.Delete(s_PartPath);
                }
                StatusDetails = ex.Message;
                Status = DownloadFileStatus.FAILED;
            }
        }

        private void OnPropertyChanged(string s_PropertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(s_PropertyName));
        }
        #endregion
    }
}

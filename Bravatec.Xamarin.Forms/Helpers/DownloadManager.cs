using System;
using System.ComponentModel;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Downloads a file with the device's download manager (Plugin.DownloadManager) and reports
    /// the download's progress.
    /// </summary>
    public class DownloadManager
    {
        #region Events

        /// <summary>
        /// Raised when a property of the download changes (e.g. "Status",
        /// "TotalBytesWritten"); the sender is the download, an <see cref="IDownloadFile"/>.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> DownloadPropertyChangedEvent;

        #endregion

        #region Methods

        /// <summary>
        /// Starts downloading the URL. The file is saved where
        /// CrossDownloadManager.Current.PathNameForDownloadedFile says; the callers set that to
        /// the gallery path with this same file name before they call.
        /// </summary>
        public void IntializeDownload(string url, string fileName)
        {
            IDownloadFile df_File = CrossDownloadManager.Current.CreateDownloadFile(url);
            df_File.PropertyChanged += (sender, e) => DownloadPropertyChangedEvent?.Invoke(sender, e);
            CrossDownloadManager.Current.Start(df_File);
        }

        #endregion
    }
}

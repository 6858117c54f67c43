using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Progress of a file download.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>True once the download has finished.</summary>
        public bool Complete { get; set; }

        /// <summary>Percentage downloaded so far.</summary>
        public int CurrentPercentage { get; set; }
    }
}

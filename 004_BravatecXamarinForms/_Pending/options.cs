// Stand-ins for types owned by other helpers (the menu framework, the plug-in and Maps stand-ins),
// so that this branch compiles on its own. This file is deleted when the branches are merged.

using System;
using System.ComponentModel;

namespace Bravatec.Xamarin.Forms.Menu
{
    /// <summary>Placeholder for the menu framework's MenuData.</summary>
    public class MenuData
    {
    }

    /// <summary>Placeholder for the menu framework's MenuTile.</summary>
    public class MenuTile
    {
    }
}

namespace Xamarin.Forms.Maps
{
    /// <summary>Placeholder for the Maps stand-in's Position.</summary>
    public struct Position
    {
        /// <summary>Creates a position.</summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>The latitude.</summary>
        public double Latitude { get; }

        /// <summary>The longitude.</summary>
        public double Longitude { get; }
    }
}

namespace Plugin.DownloadManager.Abstractions
{
    /// <summary>Placeholder for the plug-in stand-in's download states.</summary>
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PENDING,
        RUNNING,
        PAUSED,
        COMPLETED,
        CANCELED,
        FAILED
    }

    /// <summary>Placeholder for the plug-in stand-in's download.</summary>
    public interface IDownloadFile : INotifyPropertyChanged
    {
        /// <summary>The state of the download.</summary>
        DownloadFileStatus Status { get; }
    }

    /// <summary>Placeholder for the plug-in stand-in's download manager.</summary>
    public interface IDownloadManager
    {
        /// <summary>Gives the path a download is saved to.</summary>
        Func<IDownloadFile, string> PathNameForDownloadedFile { get; set; }

        /// <summary>Creates a download of the URL.</summary>
        IDownloadFile CreateDownloadFile(string url);

        /// <summary>Starts a download.</summary>
        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}

namespace Plugin.DownloadManager
{
    using Plugin.DownloadManager.Abstractions;

    /// <summary>Placeholder for the plug-in stand-in's entry point.</summary>
    public static class CrossDownloadManager
    {
        /// <summary>The download manager.</summary>
        public static IDownloadManager Current { get; set; }
    }
}

// Stand-in for the Xam.Plugin.Media package (namespaces Plugin.Media, Plugin.Media.Abstractions), which no
// package registry here serves. There is no camera or gallery here: "taking" or "picking" a photo returns
// the file named by the environment variable BRAVATEC_MEDIA_FILE, and a video the file named by
// BRAVATEC_VIDEO_FILE. With neither naming an existing file there is no camera; with no photo (or video)
// file the take/pick calls return null, as when the user cancels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    #region Enums
    /// <summary>
    /// Camera the capture starts with.
    /// </summary>
    public enum CameraDevice
    {
        /// <summary>The camera on the back.</summary>
        Rear,
        /// <summary>The camera on the front.</summary>
        Front
    }

    /// <summary>
    /// Size a photo is scaled to.
    /// </summary>
    public enum PhotoSize
    {
        /// <summary>The photo as it is (the default).</summary>
        Full,
        /// <summary>Half the full size.</summary>
        Medium,
        /// <summary>The percentage given in CustomPhotoSize.</summary>
        Custom
    }

    /// <summary>
    /// Quality a video is recorded in.
    /// </summary>
    public enum VideoQuality
    {
        /// <summary>Medium quality.</summary>
        Medium
    }
    #endregion

    #region Options
    /// <summary>
    /// Settings for taking a photo with the camera.
    /// </summary>
    public class StoreCameraMediaOptions
    {
        /// <summary>Whether the user may crop the photo.</summary>
        public bool AllowCropping { get; set; }

        /// <summary>JPEG quality, 0 to 100.</summary>
        public int CompressionQuality { get; set; }

        /// <summary>Camera the capture starts with.</summary>
        public CameraDevice DefaultCamera { get; set; }

        /// <summary>Folder the capture is stored in.</summary>
        public string Directory { get; set; }

        /// <summary>File name the capture is stored under.</summary>
        public string Name { get; set; }

        /// <summary>Size the photo is scaled to.</summary>
        public PhotoSize PhotoSize { get; set; }

        /// <summary>Whether a copy goes to the phone's album.</summary>
        public bool SaveToAlbum { get; set; }
    }

    /// <summary>
    /// Settings for recording a video with the camera.
    /// </summary>
    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        /// <summary>Quality the video is recorded in.</summary>
        public VideoQuality Quality { get; set; }
    }

    /// <summary>
    /// Settings for picking a photo from the gallery.
    /// </summary>
    public class PickMediaOptions
    {
        /// <summary>JPEG quality, 0 to 100.</summary>
        public int CompressionQuality { get; set; }

        /// <summary>Percentage of the full size, used with <see cref="PhotoSize.Custom"/>.</summary>
        public int CustomPhotoSize { get; set; }

        /// <summary>Size the photo is scaled to.</summary>
        public PhotoSize PhotoSize { get; set; }
    }
    #endregion

    /// <summary>
    /// A photo or video that was taken or picked.
    /// </summary>
    public sealed class MediaFile : IDisposable
    {
        #region Fields
        private readonly List<Stream> l_Streams = new List<Stream>();
        #endregion

        #region Ctor
        /// <summary>
        /// A media file for the file at <paramref name="path"/>.
        /// </summary>
        internal MediaFile(string path)
        {
            Path = path;
        }
        #endregion

        #region Members
        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Opens the file for reading; the stream is closed by <see cref="Dispose"/> if not before.
        /// </summary>
        public Stream GetStream()
        {
            Stream stream = File.OpenRead(Path);
            l_Streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Closes the streams handed out by <see cref="GetStream"/>.
        /// </summary>
        public void Dispose()
        {
            foreach (Stream stream in l_Streams)
            {
                stream.Dispose();
            }
            l_Streams.Clear();
        }
        #endregion
    }

    /// <summary>
    /// Takes and picks photos and videos.
    /// </summary>
    public interface IMedia
    {
        /// <summary>Readies the camera and gallery; true when done.</summary>
        Task<bool> Initialize();

        /// <summary>Whether the phone has a camera.</summary>
        bool IsCameraAvailable { get; }

        /// <summary>Whether photos can be taken.</summary>
        bool IsTakePhotoSupported { get; }

        /// <summary>Whether photos can be picked from the gallery.</summary>
        bool IsPickPhotoSupported { get; }

        /// <summary>Whether videos can be recorded.</summary>
        bool IsTakeVideoSupported { get; }

        /// <summary>Whether videos can be picked from the gallery.</summary>
        bool IsPickVideoSupported { get; }

        /// <summary>Takes a photo; null when none is taken.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        /// <summary>Picks a photo from the gallery; null when none is picked.</summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);

        /// <summary>Records a video; null when none is recorded.</summary>
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);

        /// <summary>Picks a video from the gallery; null when none is picked.</summary>
        Task<MediaFile> PickVideoAsync();
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    /// <summary>
    /// Gives the media picker.
    /// </summary>
    public static class CrossMedia
    {
        /// <summary>
        /// The media picker.
        /// </summary>
        public static IMedia Current { get; } = new MediaImplementation();
    }

    /// <summary>
    /// The media picker over the files named by BRAVATEC_MEDIA_FILE (photos) and BRAVATEC_VIDEO_FILE (videos).
    /// </summary>
    internal sealed class MediaImplementation : IMedia
    {
        #region Settings
        /// <summary>
        /// The existing file named by the environment variable, or null.
        /// </summary>
        private static string FileFromSetting(string s_Variable)
        {
            string s_Path = Environment.GetEnvironmentVariable(s_Variable);
            return !string.IsNullOrEmpty(s_Path) && File.Exists(s_Path) ? s_Path : null;
        }

        private static string PhotoFile => FileFromSetting("BRAVATEC_MEDIA_FILE");

        private static string VideoFile => FileFromSetting("BRAVATEC_VIDEO_FILE");

        private static Task<MediaFile> FileResult(string s_Path)
        {
            return Task.FromResult(s_Path == null ? null : new MediaFile(s_Path));
        }
        #endregion

        #region IMedia
        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => PhotoFile != null || VideoFile != null;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public bool IsTakeVideoSupported => true;

        public bool IsPickVideoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => FileResult(PhotoFile);

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => FileResult(PhotoFile);

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => FileResult(VideoFile);

        public Task<MediaFile> PickVideoAsync() => FileResult(VideoFile);
        #endregion
    }
}

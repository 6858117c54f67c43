// Stand-in for the Xamarin.FFImageLoading.Forms package (namespaces FFImageLoading, FFImageLoading.Work,
// FFImageLoading.Forms, FFImageLoading.Cache, FFImageLoading.Forms.Args), which no package registry here
// serves. CachedImage is a Xamarin.Forms Image: Xamarin.Forms loads and caches its source itself; the
// loading settings callers give are kept as set.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    /// <summary>
    /// Order in which queued images are loaded.
    /// </summary>
    public enum LoadingPriority
    {
        /// <summary>Loaded in turn.</summary>
        Normal,
        /// <summary>Loaded before all others.</summary>
        Highest
    }
}

namespace FFImageLoading.Forms
{
    using FFImageLoading.Work;

    /// <summary>
    /// An image whose source is loaded, cached and downsampled for display.
    /// </summary>
    public class CachedImage : Image
    {
        #region Loading settings
        /// <summary>
        /// Whether the bitmap is decoded in a smaller pixel format.
        /// </summary>
        public bool BitmapOptimizations { get; set; }

        /// <summary>
        /// How long a downloaded source stays in the cache.
        /// </summary>
        public TimeSpan CacheDuration { get; set; }

        /// <summary>
        /// Height the image is downsampled to (0: not downsampled by height).
        /// </summary>
        public double DownsampleHeight { get; set; }

        /// <summary>
        /// Width the image is downsampled to (0: not downsampled by width).
        /// </summary>
        public double DownsampleWidth { get; set; }

        /// <summary>
        /// Whether the image is downsampled to the view's size.
        /// </summary>
        public bool DownsampleToViewSize { get; set; }

        /// <summary>
        /// Whether the downsample sizes are in device-independent units rather than pixels.
        /// </summary>
        public bool DownsampleUseDipUnits { get; set; }

        /// <summary>
        /// Milliseconds to wait before loading starts.
        /// </summary>
        public int LoadingDelay { get; set; }

        /// <summary>
        /// Order of this image among the queued loads.
        /// </summary>
        public LoadingPriority LoadingPriority { get; set; }
        #endregion
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>
    /// Makes the namespace exist for the files that import it; the callers use no type from it.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace FFImageLoading.Forms.Args
{
    /// <summary>
    /// Makes the namespace exist for the files that import it; the callers use no type from it.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

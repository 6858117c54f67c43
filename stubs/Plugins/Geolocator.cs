// Stand-in for the Xam.Plugin.Geolocator package (namespaces Plugin.Geolocator, Plugin.Geolocator.Abstractions),
// which no package registry here serves. There is no GPS here: the phone's position is read from the
// environment variable BRAVATEC_POSITION ("latitude,longitude" in degrees, e.g. "54.6965,-2.5912"). With no
// position set, location is off.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// A position fix.
    /// </summary>
    public class Position
    {
        #region Ctor
        /// <summary>
        /// A fix at the given latitude and longitude, in degrees.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
        #endregion

        #region Members
        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; }

        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; }
        #endregion
    }

    /// <summary>
    /// Finds the phone's position.
    /// </summary>
    public interface IGeolocator
    {
        /// <summary>Accuracy wanted, in metres.</summary>
        double DesiredAccuracy { get; set; }

        /// <summary>Whether location is switched on.</summary>
        bool IsGeolocationEnabled { get; }

        /// <summary>The current position, waiting at most the given milliseconds for a fix.</summary>
        Task<Position> GetPositionAsync(int timeoutMilliseconds);
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    /// <summary>
    /// Gives the geolocator.
    /// </summary>
    public static class CrossGeolocator
    {
        /// <summary>
        /// The geolocator.
        /// </summary>
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    /// <summary>
    /// The geolocator over the position in BRAVATEC_POSITION.
    /// </summary>
    internal sealed class GeolocatorImplementation : IGeolocator
    {
        #region Settings
        /// <summary>
        /// The position in BRAVATEC_POSITION, or null when it holds none.
        /// </summary>
        private static Position PositionFromSetting()
        {
            string[] sa_Parts = (Environment.GetEnvironmentVariable("BRAVATEC_POSITION") ?? string.Empty).Split(',');
            if (sa_Parts.Length == 2
                && double.TryParse(sa_Parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d_Latitude)
                && double.TryParse(sa_Parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d_Longitude))
            {
                return new Position(d_Latitude, d_Longitude);
            }
            return null;
        }
        #endregion

        #region IGeolocator
        public double DesiredAccuracy { get; set; }

        public bool IsGeolocationEnabled => PositionFromSetting() != null;

        /// <summary>
        /// The set position at once; null when none is set.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeoutMilliseconds)
        {
            return Task.FromResult(PositionFromSetting());
        }
        #endregion
    }
}

// Stand-in for the Xamarin.Forms.Maps package (namespace Xamarin.Forms.Maps), which no package registry
// here serves. A Map is a Xamarin.Forms View that keeps its pins, the region it was last moved to and its
// settings; with no map renderer here nothing draws it.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    #region Enums
    /// <summary>
    /// How the map is drawn.
    /// </summary>
    public enum MapType
    {
        /// <summary>A street map.</summary>
        Street
    }

    /// <summary>
    /// What a pin marks.
    /// </summary>
    public enum PinType
    {
        /// <summary>A plain pin (the default).</summary>
        Generic,
        /// <summary>A place.</summary>
        Place
    }
    #endregion

    /// <summary>
    /// A point on the map, in degrees.
    /// </summary>
    public struct Position : IEquatable<Position>
    {
        #region Ctor
        /// <summary>
        /// The point at the given latitude and longitude.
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

        /// <summary>Whether both points are the same.</summary>
        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        /// <summary>Whether the object is the same point.</summary>
        public override bool Equals(object obj) => obj is Position other && Equals(other);

        /// <summary>Hash of the point.</summary>
        public override int GetHashCode() => Latitude.GetHashCode() ^ (Longitude.GetHashCode() * 397);

        /// <summary>Whether both points are the same.</summary>
        public static bool operator ==(Position left, Position right) => left.Equals(right);

        /// <summary>Whether the points differ.</summary>
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        #endregion
    }

    /// <summary>
    /// A distance on the map.
    /// </summary>
    public struct Distance
    {
        #region Fields
        private const double d_MetersPerMile = 1609.344;
        #endregion

        #region Ctor
        /// <summary>
        /// A distance of the given metres.
        /// </summary>
        public Distance(double meters)
        {
            Meters = meters;
        }
        #endregion

        #region Members
        /// <summary>The distance in metres.</summary>
        public double Meters { get; }

        /// <summary>A distance of the given metres.</summary>
        public static Distance FromMeters(double meters) => new Distance(meters);

        /// <summary>A distance of the given miles.</summary>
        public static Distance FromMiles(double miles) => new Distance(miles * d_MetersPerMile);
        #endregion
    }

    /// <summary>
    /// A region of the map: a centre and a radius around it.
    /// </summary>
    public sealed class MapSpan
    {
        #region Ctor
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }
        #endregion

        #region Members
        /// <summary>Centre of the region.</summary>
        public Position Center { get; }

        /// <summary>Distance from the centre to the region's edge.</summary>
        public Distance Radius { get; }

        /// <summary>The region of the given radius around the centre.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
        #endregion
    }

    /// <summary>
    /// A marker on the map.
    /// </summary>
    public class Pin : Element
    {
        #region Members
        /// <summary>Address shown under the label.</summary>
        public string Address { get; set; }

        /// <summary>Text shown for the pin.</summary>
        public string Label { get; set; }

        /// <summary>Where the pin is.</summary>
        public Position Position { get; set; }

        /// <summary>What the pin marks.</summary>
        public PinType Type { get; set; }

        /// <summary>Raised when the pin is tapped.</summary>
        public event EventHandler Clicked;

        /// <summary>
        /// Taps the pin (the map's renderer, here the phone stand-in, calls this); raises Clicked.
        /// </summary>
        public void SendTap()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }

    /// <summary>
    /// A map view holding pins.
    /// </summary>
    public class Map : View
    {
        #region Members
        /// <summary>Whether the user can move the map.</summary>
        public bool HasScrollEnabled { get; set; }

        /// <summary>Whether the user can zoom the map.</summary>
        public bool HasZoomEnabled { get; set; }

        /// <summary>Whether the user's own position is shown.</summary>
        public bool IsShowingUser { get; set; }

        /// <summary>How the map is drawn.</summary>
        public MapType MapType { get; set; }

        /// <summary>The pins on the map.</summary>
        public IList<Pin> Pins { get; } = new List<Pin>();

        /// <summary>The region the map was last moved to (null before the first move).</summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>Moves the map to show the region.</summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }
        #endregion
    }
}

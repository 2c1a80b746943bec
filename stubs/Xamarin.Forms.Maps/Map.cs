// Stand-in for Xamarin.Forms.Maps (not served here): a View that keeps its pins. No tiles are drawn,
// so there is no region to move; the text screen can list the pins.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }
        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public PinType Type { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View, Headless.IShownAsText
    {
        public MapType MapType { get; set; }
        public bool HasScrollEnabled { get; set; } = true;
        public bool HasZoomEnabled { get; set; } = true;
        public IList<Pin> Pins { get; } = new List<Pin>();

        string Headless.IShownAsText.ScreenText => string.Join("; ", Pins.Select(p => "pin " + p.Label + " (" + p.Address + ")"));

        /// <summary>
        /// Does nothing here, unlike Xamarin.Forms.Maps, which moves the shown map to the span.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
        }
    }
}

// Stand-in for Xamarin.Essentials' permissions and location: the device's location is the one the
// launcher was given (none: location is off).
using System;
using System.Threading.Tasks;
using Headless;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    /// <summary>The app imports this class only.</summary>
    public static class Permissions
    {
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync()
        {
            if (Phone.Latitude == null || Phone.Longitude == null)
                throw new FeatureNotEnabledException("Location is off on this device.");
            return Task.FromResult(new Location(Phone.Latitude.Value, Phone.Longitude.Value));
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}

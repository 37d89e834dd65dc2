// Stands in for Xamarin.Essentials Location, Geolocation and its exceptions: the phone's position comes from
// the settings DORVENO_LATITUDE / DORVENO_LONGITUDE (default: Brussels), a moment later as a phone's fix.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
    }

    /// <summary>
    /// Xamarin.Essentials also has Lowest, Low, High and Best.
    /// </summary>
    public enum GeolocationAccuracy { Default, Medium }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) { DesiredAccuracy = accuracy; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The request and its accuracy are ignored, and the call never throws or gives null.
        /// Xamarin.Essentials can throw the exceptions below or return null.
        /// </summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            await Task.Delay(100);
            return new Location(Setting("DORVENO_LATITUDE", 50.8466), Setting("DORVENO_LONGITUDE", 4.3517));
        }

        static double Setting(string name, double fallback)
        {
            double value;
            return double.TryParse(Environment.GetEnvironmentVariable(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}

using System;
using Xamarin.Forms.Maps;

namespace DorveNo.Common.Helpers
{
    public static class GeoHelper
    {
        private const double EarthRadiusInMeters = 6371000;

        /// <summary>
        /// Great-circle (haversine) distance in metres.
        /// </summary>
        public static double CalculateDistance(double lat1, double lng1, double lat2, double lng2)
        {
            var dLat = ToRadians(lat2 - lat1);
            var dLng = ToRadians(lng2 - lng1);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadiusInMeters * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>
        /// True when the map shows the asked region: centres less than a tenth of its radius
        /// apart and radii within a factor 2. A null region (map not ready) is never the same.
        /// </summary>
        public static bool IsSameZone(MapSpan expected, MapSpan actual)
        {
            if (expected == null || actual == null)
                return false;

            var distance = CalculateDistance(expected.Center.Latitude, expected.Center.Longitude, actual.Center.Latitude, actual.Center.Longitude);
            var ratio = actual.Radius.Meters / expected.Radius.Meters;
            return distance <= expected.Radius.Meters / 10 && ratio >= 0.5 && ratio <= 2;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }
    }
}

// Stands in for Xamarin.Forms.Maps (not served): Position, Distance, MapSpan with the library's own arithmetic,
// a Map view that renders nothing, and a Geocoder whose lookups a run supplies (the phone's geocoder is not here).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override bool Equals(object obj) => obj is Position p && Latitude == p.Latitude && Longitude == p.Longitude;
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance
    {
        public Distance(double meters) { Meters = meters; }

        public double Meters { get; }
        public double Kilometers => Meters / 1000;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);

        public override bool Equals(object obj) => obj is Distance d && Meters.Equals(d.Meters);
        public override int GetHashCode() => Meters.GetHashCode();
        public static bool operator ==(Distance left, Distance right) => left.Equals(right);
        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);
    }

    public sealed class MapSpan
    {
        const double EarthCircumferenceKm = 6371 * 2 * Math.PI;
        const double MinimumRangeDegrees = 0.001 / EarthCircumferenceKm * 360; // one metre

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, MinimumRangeDegrees), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, MinimumRangeDegrees), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        public Distance Radius
        {
            get
            {
                double latKm = EarthCircumferenceKm * LatitudeDegrees / 360;
                double lonKm = LatitudeCircumferenceKm(Center) * LongitudeDegrees / 360;
                return new Distance(1000 * Math.Min(latKm, lonKm) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center,
                2 * radius.Kilometers / EarthCircumferenceKm * 360,
                2 * radius.Kilometers / LatitudeCircumferenceKm(center) * 360);
        }

        static double LatitudeCircumferenceKm(Position position) => EarthCircumferenceKm * Math.Cos(position.Latitude * Math.PI / 180.0);

        public override bool Equals(object obj) =>
            obj is MapSpan s && Center.Equals(s.Center) && LatitudeDegrees.Equals(s.LatitudeDegrees) && LongitudeDegrees.Equals(s.LongitudeDegrees);
        public override int GetHashCode() => HashCode.Combine(Center, LatitudeDegrees, LongitudeDegrees);
        public static bool operator ==(MapSpan left, MapSpan right) => Equals(left, right);
        public static bool operator !=(MapSpan left, MapSpan right) => !Equals(left, right);
    }

    /// <summary>
    /// Only IsShowingUser is defined here. The library's Map also draws the map and has pins, a map
    /// type, a visible region and MoveToRegion, none of which this class has.
    /// </summary>
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }
    }

    public class Geocoder
    {
        // Set by whoever plays the phone's geocoder; unset, lookups fail as the library does before FormsMaps.Init.
        public static Func<Position, Task<IEnumerable<string>>> GetAddressesForPositionFuncAsync { get; set; }
        public static Func<string, Task<IEnumerable<Position>>> GetPositionsForAddressAsyncFunc { get; set; }

        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
        {
            if (GetAddressesForPositionFuncAsync == null)
                throw new InvalidOperationException("No geocoder has been set.");
            return GetAddressesForPositionFuncAsync(position);
        }

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            if (GetPositionsForAddressAsyncFunc == null)
                throw new InvalidOperationException("No geocoder has been set.");
            return GetPositionsForAddressAsyncFunc(address);
        }
    }
}

/*
 * Uppercase string codes for six vehicle types; comparisons against them are case-sensitive unless
 * the caller chooses otherwise.
 */
namespace DorveNo.Common.Constants
{
    public class VehicleTypeConstants
    {
        public const string Car = "CAR";
        public const string Motorbike = "MOTORCYCLE";
        public const string Bicycle = "BIKE";
        public const string Scooter = "SCOOTER";
        public const string E_Bike = "E-BIKE";
        public const string E_Scooter = "E-SCOOTER";
    }
}

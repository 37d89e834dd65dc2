/*
 * A GPS fix whose positionTime and gpsSpeed are nullable, so missing values stay null rather than
 * 0.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelGpsPosition
    {
        public double? positionTime { get; set; }
        public string eastWestLongitude { get; set; }
        public string southNorthLatitude { get; set; }
        public SynevelPosition position { get; set; }
        public double? gpsSpeed { get; set; }
    }
}

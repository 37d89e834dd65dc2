/*
 * Latitude and longitude pair used for call locations.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class Location
    {
        public double lat { get; set; }

        public double lng { get; set; }
    }
}

/*
 * Vehicle type id with its description, both strings.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class VehicleType
    {
        public string id { get; set; }
        public string description { get; set; }
    }
}

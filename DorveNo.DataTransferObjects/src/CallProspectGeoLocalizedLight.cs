/*
 * Reduced prospect call: just phone, cause fields, origin and licence plate as flat strings.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class CallProspectGeoLocalizedLight
    {
        public string phone { get; set; }
        public string cause { get; set; }
        public string causeType { get; set; }
        public string causeDescription { get; set; }
        public string origin { get; set; }
        public string licencePlate { get; set; }
    }
}

/*
 * Holds one car record as plain settable properties: its identifiers, make, model and colour, plus
 * a nested location object, a nested diagnostics object, and an error string.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel.DtoApp
{
    public class SynevelCarData
    {
        public string uuid { get; set; }
        public string userUuid { get; set; }
        public string imei { get; set; }
        public string licenseplate { get; set; }
        public string vin { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string color { get; set; }
        public SynevelLocation location { get; set; }
        public SynevelDiagnostics diagnostics { get; set; }
        public string error { get; set; }
        public string obdUrl { get; set; }
    }
}

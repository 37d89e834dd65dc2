/*
 * A Synevel car with identity, vehicle data, an embedded dongle, diagnostics and location. All of
 * its dates are strings, so callers parse them.
 */
using Newtonsoft.Json;
using System;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelCars
    {
        public string uuid { get; set; }
        public string creationDate { get; set; }
        public string modificationDate { get; set; }
        public SynevelDongleEmbedded _embedded { get; set; }
        public string licenseplate { get; set; }
        public string vin { get; set; }
        public string make { get; set; }
        public string model { get; set; }
        public string type { get; set; }
        public string customerUuid { get; set; }
        public string userUuid { get; set; }
        public SynevelDiagnostics diagnostics { get; set; }
        public SynevelLocation location { get; set; }
        public string modificationDateDongle { get; set; }
    }

    public class SynevelDongleEmbedded
    {
        /// <summary>
        /// The "cs:dongle" key is bound through JsonProperty because colons are not allowed in C#
        /// names.
        /// </summary>
        [JsonProperty("cs:dongle")]
        public SynevelDongle dongle { get; set; }
    }

    public class SynevelDongle
    {
        public string uuid { get; set; }
        public string creationDate { get; set; }
        public string modificationDate { get; set; }
        /// <summary>
        /// Int64 because any 15-digit value is larger than Int32's maximum of 2,147,483,647.
        /// </summary>
        public Int64 imei { get; set; }
    }

    public class SynevelDiagnostics
    {
        /// <summary>
        /// The readings are nullable, so a missing reading stays null instead of becoming 0.
        /// </summary>
        public double? batteryVoltage { get; set; }
        public double? fuelLevel { get; set; }
        public double? engineCoolantTemp { get; set; }
        public string diagnosticsTimestamp { get; set; }
    }
}

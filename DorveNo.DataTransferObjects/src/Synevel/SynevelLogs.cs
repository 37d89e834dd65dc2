/*
 * Represents a page of Synevel log events. _embedded groups sixteen event kinds, each under its
 * own "ds:" key, and page carries the paging data. Every list is List<JObject>, so entries stay
 * raw Newtonsoft JSON objects whose fields are read by key at the point of use, with no
 * compile-time checking. An event kind that is absent from the response leaves its list null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelLogs
    {
        public SynevelLogLists _embedded { get; set; }
        public SynevelPage page { get; set; }
    }

    public class SynevelLogLists
    {
        [JsonProperty("ds:drivingTireds")]
        public List<JObject> DrivingTireds { get; set; }
        [JsonProperty("ds:exceedIdles")]
        public List<JObject> ExceedIdles { get; set; }
        /// <summary>
        /// Sharp turns and sudden accelerations and decelerations also have typed classes in
        /// SynevelBehaviorDetail, but here they stay untyped JObjects.
        /// </summary>
        [JsonProperty("ds:sharpTurns")]
        public List<JObject> SharpTurns { get; set; }
        [JsonProperty("ds:suddenAccelerations")]
        public List<JObject> SuddenAccelerations { get; set; }
        [JsonProperty("ds:suddenDecelerations")]
        public List<JObject> SuddenDecelerations { get; set; }
        [JsonProperty("ds:gpsDatas")]
        public List<JObject> GpsDatas { get; set; }
        [JsonProperty("ds:ignitionOffs")]
        public List<JObject> IgnitionOffs { get; set; }
        [JsonProperty("ds:ignitionOns")]
        public List<JObject> IgnitionOns { get; set; }
        [JsonProperty("ds:tripSummaryDatas")]
        public List<JObject> TripSummaryDatas { get; set; }
        [JsonProperty("ds:vehicleDataFlows")]
        public List<JObject> VehicleDataFlows { get; set; }
        [JsonProperty("ds:vinCodes")]
        public List<JObject> VinCodes { get; set; }
        [JsonProperty("ds:deviceDisconnects")]
        public List<JObject> DeviceDisconnects { get; set; }
        [JsonProperty("ds:dtcDatas")]
        public List<JObject> DtcDatas { get; set; }
        [JsonProperty("ds:lowBatteryVoltages")]
        public List<JObject> LowBatteryVoltages { get; set; }
        [JsonProperty("ds:suspectedCollisions")]
        public List<JObject> SuspectedCollisions { get; set; }
        [JsonProperty("ds:vibrationAfterIgnitionOffs")]
        public List<JObject> VibrationAfterIgnitionOffs { get; set; }
    }
}

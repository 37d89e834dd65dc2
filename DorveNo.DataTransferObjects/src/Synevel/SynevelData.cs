/*
 * Models a payload of three lists (trip summaries, GPS positions and vehicle data flows) that
 * Newtonsoft.Json maps from prefixed JSON names such as "ds:gpsDatas". Each trip summary carries
 * raw nullable readings from the JSON alongside display label strings that JSON ignores, so other
 * code must fill the labels after deserialization. Three of those labels write through the base
 * class's SetField; the rest are plain properties.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelData
    {
        /// <summary>
        /// The colon in the JSON names cannot appear in a C# identifier, so each list needs an
        /// explicit JsonProperty name.
        /// </summary>
        [JsonProperty("ds:tripSummaryDatas")]
        public List<TripSummaryData> TripSummaryDataList { get; set; }

        [JsonProperty("ds:gpsDatas")]
        public List<GpsData> GpsDataList { get; set; }

        [JsonProperty("ds:vehicleDataFlows")]
        public List<SynevelVehicleDataFlow> VehicleDataFlows { get; set; }
    }

    public class GpsData
    {
        public SynevelGpsPosition gpsPosition { get; set; }
    }

    public class TripSummaryData : MobileFabric.Infrastructure.Classes.NotifyPropertyChangedViewModel
    {
        public string effectiveData { get; set; }
        public double? ignitionOnTime { get; set; }

        [JsonIgnore]
        public string ignitionOnLabel { get; set; }

        public SynevelGpsPosition ignitionOnLocation { get; set; }
        public double? ignitionOffTime { get; set; }

        [JsonIgnore]
        public string ignitionOffLabel { get; set; }

        public SynevelGpsPosition ignitionOffLocation { get; set; }
        public long? drivingDistance { get; set; }

        [JsonIgnore]
        public string drivingDistanceLabel { get; set; }

        public long? maxSpeed { get; set; }

        [JsonIgnore]
        public string maxSpeedLabel { get; set; }

        [JsonIgnore]
        public string averageSpeedLabel { get; set; }

        /// <summary>
        /// These counts are not nullable, so a count missing from the JSON stays 0, and an absent
        /// count looks the same as a real zero.
        /// </summary>
        public int numberOfRapidAcceleration { get; set; }
        public int numberOfRapidDeceleration { get; set; }
        public int numberOfRapidSharpTurn { get; set; }

        /// <summary>
        /// Unlike the plain label properties above, these three setters go through SetField instead
        /// of assigning the field directly.
        /// </summary>
        private string _numberOfRapidAccelerationLabel;
        [JsonIgnore]
        public string NumberOfRapidAccelerationLabel
        {
            get { return _numberOfRapidAccelerationLabel; }
            set { SetField(ref _numberOfRapidAccelerationLabel, value, nameof(NumberOfRapidAccelerationLabel)); }
        }

        private string _numberOfRapidDecelerationLabel;
        [JsonIgnore]
        public string NumberOfRapidDecelerationLabel
        {
            get { return _numberOfRapidDecelerationLabel; }
            set { SetField(ref _numberOfRapidDecelerationLabel, value, nameof(NumberOfRapidDecelerationLabel)); }
        }

        private string _numberOfRapidSharpTurnLabel;
        [JsonIgnore]
        public string NumberOfRapidSharpTurnLabel
        {
            get { return _numberOfRapidSharpTurnLabel; }
            set { SetField(ref _numberOfRapidSharpTurnLabel, value, nameof(NumberOfRapidSharpTurnLabel)); }
        }
    }
}

/*
 * Models a Synevel driving-behaviour response in HAL form. SynevelBehaviorDetail carries an
 * _embedded block with lists of sharp turns, sudden accelerations and sudden decelerations. Each
 * event repeats the same header fields (effectiveData, deviceId, frameType, frameTime,
 * reportingTime and a GpsPosition) and then adds its own measurement. Keys with prefixes such as
 * "ds:" or "as:" are not valid C# names, so JsonProperty attributes bind them to plain properties.
 * The LinksA family describes a _links block with self, account and curies entries.
 */
using Newtonsoft.Json; 
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Synevel 
{       
    // SELF
    public class SelfA
    {
        public string href { get; set; }
    }

    // ACCOUNT
    public class Account
    {
        public string href { get; set; }
    }

    // CURYA
    public class CuryA
    {
        public string href { get; set; }
        public string name { get; set; }
        public bool templated { get; set; }
    }

    // LINKS
    public class LinksA
    {
        public SelfA self { get; set; }
        [JsonProperty("as:account")]
        public Account account { get; set; }
        /// <summary>
        /// In HAL, curies define the prefixes such as "as:" that appear in link and embed names.
        /// When templated is true, href is a URI template that still has to be filled in.
        /// </summary>
        public List<CuryA> curies { get; set; }
    }

    // SYNEVEL BEHAVIOR DETAIL
    public class SynevelBehaviorDetail : SynevelBehaviorParent
    {
        /// <summary>
        /// An event list that is missing from the JSON stays null rather than empty, so check it
        /// before iterating.
        /// </summary>
        public EmbeddedSynevel _embedded { get; set; }        
    }

    // EMBEDDEDCMC
    public class EmbeddedSynevel
    {
        [JsonProperty("ds:sharpTurns")]
        public List<SharpTurn> sharpTurns { get; set; }
        [JsonProperty("ds:suddenAccelerations")]
        public List<SuddenAcceleration> suddenAccelerations { get; set; }
        [JsonProperty("ds:suddenDecelerations")]
        public List<SuddenDeceleration> suddenDecelerations { get; set; }
    }

    // SHARP TURN
    public class SharpTurn
    {
        public string effectiveData { get; set; }
        public string deviceId { get; set; }
        public string frameType { get; set; }
        public int frameTime { get; set; }
        public int reportingTime { get; set; }
        public GpsPosition gpsPosition { get; set; }
        public double turn { get; set; }
    }

    // SUDDEN ACCELERATION
    public class SuddenAcceleration
    {
        public string effectiveData { get; set; }
        public string deviceId { get; set; }
        public string frameType { get; set; }
        public int frameTime { get; set; }
        public int reportingTime { get; set; }
        public GpsPosition gpsPosition { get; set; }
        /// <summary>
        /// Speeds before and after are whole numbers, while accelerationValue is a double.
        /// </summary>
        public int speedBeforeAcceleration { get; set; }
        public int speedAfterAcceleration { get; set; }
        public double accelerationValue { get; set; }
    }

    // SUDDEN DECELERATION
    public class SuddenDeceleration
    {
        public string effectiveData { get; set; }
        public string deviceId { get; set; }
        public string frameType { get; set; }
        public int frameTime { get; set; }
        public int reportingTime { get; set; }
        public GpsPosition gpsPosition { get; set; }
        public int speedBeforeDeceleration { get; set; }
        public int speedAfterDeceleration { get; set; }
        public double decelerationValue { get; set; }
    }

    // SynevelBehaviorParent
    public class SynevelBehaviorParent
    {
    }

    // GPS POSITION
    public class GpsPosition
    {
        /// <summary>
        /// Times here are integers, unlike the nullable double in SynevelGpsPosition.
        /// </summary>
        public int positionTime { get; set; }
        public string positionSource { get; set; }
        public string dataValidity { get; set; }
        public string eastWestLongitude { get; set; }
        public string southNorthLatitude { get; set; }
        public int numberOfSatellites { get; set; }
        public int height { get; set; }
        /// <summary>
        /// The point can appear in several forms: x/y and a typed coordinates list here, beside the
        /// string longitude and latitude above.
        /// </summary>
        public PositionSynevel position { get; set; }
        public double gpsSpeed { get; set; }
        public int heading { get; set; }
        public double pdop { get; set; }
        public double hdop { get; set; }
        public double vdop { get; set; }
    }

    // POSITION
    public class PositionSynevel
    {
        public double x { get; set; }
        public double y { get; set; }
        public List<double> coordinates { get; set; }
        public string type { get; set; }
    }
}

using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;

namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class Event
    {
        /// <summary>
        /// The four JsonIgnore properties below are view state and never come from the service.
        /// </summary>
        public int eventId { get; set; }
        public string eventType { get; set; }
        public SimpleTimestamp eventDate { get; set; }
        [JsonIgnore]
        public string EventLabel { get; set; }
        [JsonIgnore]
        public bool IsNotLastEvent { get; set; }
        [JsonIgnore]
        public bool IsFirst { get; set; }
        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; } // reference so we can still access properties (like language and eventlabels)
    }
}

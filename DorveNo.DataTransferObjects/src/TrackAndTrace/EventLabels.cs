/*
 * Label texts for one eventType, one per language: libFr, libNl and libUk.
 */
namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class EventLabels
    {
        public string eventType { get; set; }
        public string libFr { get; set; }
        public string libNl { get; set; }
        public string libUk { get; set; }
    }
}

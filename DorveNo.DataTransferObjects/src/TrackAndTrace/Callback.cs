/*
 * A callback record that links an application and an action to a phone number and ETA details.
 */
namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class Callback
    {
        public string id { get; set; }
        public string applicationId { get; set; }
        public string actionId { get; set; }
        public PhoneNumber phoneNumber { get; set; }
        public EtaDetail etaDetail { get; set; }
    }
}

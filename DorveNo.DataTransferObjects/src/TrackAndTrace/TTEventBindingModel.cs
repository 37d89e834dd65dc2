/*
 * Request sent to the track-and-trace service with a cidDos, an origin, a url and the last known
 * event count.
 */
namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * To TNT WS
     * 
     * */
    public class TTEventBindingModel
    {
        public string CidDos { get; set; }
        public string Origin { get; set; }
        public int LastCountEvent { get; set; }
        public string url { get; set; }
    }
}

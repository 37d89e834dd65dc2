/*
 * ETA data: an int promised value and an overdue time as a SimpleTimestamp.
 */
namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class EtaDetail
    {
        public int promised { get; set; }
        public SimpleTimestamp overdueTime { get; set; }
    }
}

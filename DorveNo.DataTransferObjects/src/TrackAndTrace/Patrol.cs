/*
 * A patrol's id, location, internal flag and int arrival figures. The time and distance units are
 * not set by this class.
 */
namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class Patrol
    {
        public string patrolId { get; set; }
        public int timeBeforeArrival { get; set; }
        public int timeToBeOn { get; set; }
        public int distanceBeforeArrival { get; set; }
        public Location location { get; set; }
        public bool intern { get; set; }
    }
}

/*
 * Free and used counts for internal and external, plus each side's total over the last twenty-four
 * hours.
 */
namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class NetworkCoverage
    {
        public int countInterneFree { get; set; }
        public int countInterneUsed { get; set; }
        public int countExterneFree{ get; set; }
        public int countExterneUsed { get; set; }
        public int totalInterneInLastTwentyFourHour { get; set; }
        public int totalExterneInLastTwentyFourHour { get; set; }
    }
}

/*
 * Start and end Date bounding one time range.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class Slot
    {
        public Date start { get; set; }
        public Date end { get; set; }
    }
}

/*
 * On-demand call request with app GUID, phone, and action and function strings.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class SmartCallOnDemand
    {
        public string AppGUID { get; set; }

        public string Phone { get; set; }
        public string action { get; set; }
        public string function { get; set; }
    }
}

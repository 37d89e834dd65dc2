/*
 * Carries the single cid_dos value attached to a notification history entry.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class AdditionalParameterDTO
    {
        public string cid_dos { get; set; }
    }
}

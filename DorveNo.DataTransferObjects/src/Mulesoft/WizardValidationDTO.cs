/*
 * Result of validating a wizard request for a claim. The nullable bools leave guarantee validity
 * and litigiousness unknown when they are not set.
 */
namespace DorveNo.DataTransferObjects.DTO.Mulesoft
{
    public class WizardValidationDTO
    {
        public string requestId { get; set; }
        public string claimUid { get; set; }
        public string cid_dos { get; set; }
        public bool isDigitalAssist { get; set; }
        public bool? isGarantieValidForProduct { get; set; }
        public bool? isCustomerLitigious { get; set; }
        public bool cid_DosExist { get; set; }
        public string reason { get; set; }
    }
}

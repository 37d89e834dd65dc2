/*
 * Verification result that pairs an int code and a token with an ItsmeUser profile.
 */
namespace DorveNo.DataTransferObjects.DTO.Itsme
{
    public class ItsmeVerificationResponse
    {
        public int code { get; set; }
        
        public string token { get; set; }
        
        public ItsmeUser user { get; set; }
    }
}

/*
 * Token response with OAuth 2.0 field names, where expires_in is the token lifetime in seconds.
 */
namespace DorveNo.DataTransferObjects.DTO.Mulesoft
{
    public class MulesoftResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
    }
}

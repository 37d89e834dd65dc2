/*
 * Pairs an itsme authorization code with its redirect URI.
 */
namespace DorveNo.DataTransferObjects.DTO.Itsme
{
    public class ItsmeAuthorizationDTO
    {
        public string AuthorizationCode { get; set; }
        
        public string RedirectURI { get; set; }
    }
}

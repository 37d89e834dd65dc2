/*
 * Holds the url and redirectUrl that come back under data when an itsme authentication starts.
 */
namespace DorveNo.DataTransferObjects.DTO.Itsme
{
    public class ItsmeAuthentificationResponse
    {
        public ItsmeUrl data;
    }

    public class ItsmeUrl
    {
        public string url;
        public string redirectUrl;
    }
}

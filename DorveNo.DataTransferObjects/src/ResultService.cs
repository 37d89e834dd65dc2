/*
 * Status code paired with an access token from a service call.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class ResultService
    {
        public int status { get; set; }
        public string access_token { get; set; }
    }
}

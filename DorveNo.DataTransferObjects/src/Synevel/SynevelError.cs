/*
 * Synevel error body. status and code are strings, not numbers.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelError
    {
        public string status { get; set; }
        public string message { get; set; }
        public string code { get; set; }
        public string exceptionType { get; set; }
    }
}

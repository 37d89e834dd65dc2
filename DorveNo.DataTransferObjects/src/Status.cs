/*
 * Status code with a description and a free comment.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class Status
    {
        public string code { get; set; }
        public string description { get; set; }
        public string comment { get; set; }
    }
}

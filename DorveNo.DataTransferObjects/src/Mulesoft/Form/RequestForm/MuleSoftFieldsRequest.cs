/*
 * One form field in a request. Mandatory is an int flag, not a bool.
 */
namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm
{
    public class MuleSoftFieldsRequest
    {
        public string fieldId { get; set; }
        public string type { get; set; }
        public string value { get; set; }
        public int mandatory { get; set; }
    }
}

/*
 * Response version of a form field. It repeats fieldId, type, value and mandatory, adds an int
 * result, and has two separate error text fields.
 */
namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm
{
    public class MuleSoftFieldsResponse
    {
        public int result { get; set; }
        public string fieldId { get; set; }
        public string type { get; set; }
        public string value { get; set; }
        public int mandatory { get; set; }

        public string message { get; set; }   /* For Error */
        public string messageError { get; set; }
    }
}

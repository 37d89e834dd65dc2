/*
 * A MuleSoft error with type, title, detail and identifier, all as text.
 */
namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Error
{
    public class ErrorMuleSoft
    {
        public string type { get; set; }
        public string title { get; set; }
        public string detail { get; set; }
        public string identifier { get; set; }
    }
}

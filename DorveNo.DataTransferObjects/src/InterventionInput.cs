/*
 * Intervention request input; vin is typed object, so any JSON value type can sit there.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class InterventionInput
    {
        public string source { get; set; }

        public string plate { get; set; }

        public object vin { get; set; }

        public string gsm { get; set; }

        public string lang { get; set; }

    }
}

/*
 * A stored phone number; isVerified is an int, not a bool.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class PhoneNumber
    {
        public string id { get; set; }
        public string number { get; set; }
        public string numberTypeEnum { get; set; }
        public int isVerified { get; set; }
    }

}

/*
 * Request body for creating a user with credentials, contact details, address and names. The bool
 * and int fields cannot be null, so when left unset they serialize as false and 0.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel {
    public class SynevelPostUser {

        public string username { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public PostalAddress address { get; set; }
        public string mobile { get; set; }
        public string language { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public bool sendConfirmationMail { get; set; }
        public int appIndentifier { get; set; }
    }
}

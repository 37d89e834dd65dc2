/*
 * Customer record in the shape used by the prospect call request. It is either built empty for
 * deserialization or filled from a user profile.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class Customer
    {
        public Customer()
        {
        }

        /// <summary>
        /// Copies member number, names and email from the profile and converts its numeric language
        /// id. id, externalId, customerNumber, otherName, genderEnum and birthday stay null, and a
        /// null profile throws at the first read.
        /// </summary>
        public Customer(LorreVikProfile profile)
        {
            this.memberNumber = profile.MemberShipId;
            this.lastName = profile.LastName;
            this.firstName = profile.FirstName;
            switch (profile.LanguageId)
            {
                case 0:
                    preferredLanguageEnum="en";
                    break;
                case 1:
                    preferredLanguageEnum = "nl";
                    break;
                case 2:
                    preferredLanguageEnum = "fr";
                    break;
                // Any other id, e.g. 3 or -1, leaves preferredLanguageEnum null.
                default:
                    break;
            }
            this.email = profile.Email;

        }

        public string id { get; set; }
        public string externalId { get; set; }
        public string customerNumber { get; set; }
        public string memberNumber { get; set; }
        public string lastName { get; set; }
        public string  firstName { get; set; }
        public string otherName { get; set; }
        public string genderEnum { get; set; }
        public SimpleDate birthday { get; set; }
        public string preferredLanguageEnum { get; set; }
        public string email { get; set; }
    }
}

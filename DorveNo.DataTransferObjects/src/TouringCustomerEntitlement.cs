/*
 * Customer data returned with an entitlement. Its fields mirror Customer one for one, but it has
 * no constructor from a profile, so it is filled only by deserialization or direct assignment.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class TouringCustomerEntitlement
    {
        public string id { get; set; }
        public string externalId { get; set; }
        public string customerNumber { get; set; }
        public string memberNumber { get; set; }
        public string lastName { get; set; }
        public string firstName { get; set; }
        public string otherName { get; set; }
        public string genderEnum { get; set; }
        public SimpleDate birthday { get; set; }
        public string preferredLanguageEnum { get; set; }
        public string email { get; set; }
    }
}

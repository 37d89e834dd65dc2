/*
 * Member contract, identity and mailing address details. House number, box and postal code are
 * strings, so leading zeros and letters are kept.
 */
namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Member
{
    public class MemberInfo
    {
        public string contractID { get; set; }
        public string BPNumber { get; set; }
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string sentStreet { get; set; }
        public string sentHouseNumber { get; set; }
        public string sentBox { get; set; }
        public string sentPostalCode { get; set; }
        public string sentCity { get; set; }
        /// <summary>
        /// install, Gift and UseNewAddress are strings, not bools, so callers must agree on the
        /// text values they compare against.
        /// </summary>
        public string install { get; set; }
        public string Gift { get; set; }
        public string UseNewAddress { get; set; }
    }
}

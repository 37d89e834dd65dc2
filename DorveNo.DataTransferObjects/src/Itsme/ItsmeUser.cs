/*
 * Holds an itsme user's profile as plain strings. Even Birthdate is text, so callers have to parse
 * it themselves.
 */
namespace DorveNo.DataTransferObjects.DTO.Itsme
{
    public class ItsmeUser
    {
        public string Sub { get; set; }
        public string Gender { get; set; }
        public string Name { get; set; }
        public string Given_Name { get; set; }
        public string Family_Name { get; set; }
        public string Birthdate { get; set; }
        public string Email { get; set; }
        public string phone_number { get; set; }
    }
}

/*
 * Registration state of a user: ids, status, language id and white-label identifier, built either
 * empty or all at once.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class UserRegistering
    {
        public string UserId { get; set; }
        public string PreUserId { get; set; }
        public int Status { get; set; }
        public int LanguageId { get; set; }
        public int WhiteLabelIdentifier { get; set; }

        public UserRegistering()
        {
        }

        /// <summary>
        /// The parameter order puts preUserId before userId, the reverse of the property order.
        /// Swapped arguments still compile, since both are strings.
        /// </summary>
        public UserRegistering(string preUserId, string userId, int status, int languageId, int whiteLabelIdentifier)
        {
            this.PreUserId = preUserId;
            this.UserId = userId;
            this.Status = status;
            this.LanguageId = languageId;
            this.WhiteLabelIdentifier = whiteLabelIdentifier;
        }
    }
}

/*
 * Wraps a single token string in one settable property.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelToken
    {
        public string Token { get; set; }
    }
}

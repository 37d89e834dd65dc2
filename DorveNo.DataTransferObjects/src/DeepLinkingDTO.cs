/*
 * Holds a deep-link code in a public field, not a property.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class DeepLinkingDTO
    {
        public string code;
    }
}

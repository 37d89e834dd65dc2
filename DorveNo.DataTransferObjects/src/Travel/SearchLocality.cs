/*
 * Carries a search Text and a CodeLanguage as plain strings.
 */
namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class SearchLocality
    {
        public string Text { get; set; }
        public string CodeLanguage { get; set; }
    }
}

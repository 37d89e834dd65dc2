/*
 * A Hozint survival guide entry with a title, three numbered subtitles, content, countries, and an
 * Iso2 code as text.
 */
namespace DorveNo.DataTransferObjects.DTO.Travel.Hozint
{
    /*
     *
     * From HOZINT
     * 
     * */

    public class SurvivalGuide
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Title1 { get; set; }
        public string Title2 { get; set; }
        public string Title3 { get; set; }
        public string Content { get; set; }
        public string Countries { get; set; }
        public string Iso2 { get; set; }
    }
}

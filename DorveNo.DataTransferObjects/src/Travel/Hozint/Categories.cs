/*
 * A Hozint category. parentID links it to its parent category by id.
 */
namespace DorveNo.DataTransferObjects.DTO.Travel.Hozint
{
    /*
     *
     * From HOZINT
     * 
     * */

    public class Categories
    {
        public int id { get; set; }
        public string name { get; set; }
        public int parentID  { get; set; }
    }
}

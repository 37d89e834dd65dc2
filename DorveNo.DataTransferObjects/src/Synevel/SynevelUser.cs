/*
 * Carries just a user uuid as its single property.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelUserData
    {
        public string uuid { get; set; }
    }
}

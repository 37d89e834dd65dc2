/*
 * One claim with id, full date and the interlocutor involved.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class TouringClaims
    {
        public string id { get; set; }
        public CompleteDate date { get; set; }
        public TouringInterlocutor interlocutor { get; set; }
    }
}

/*
 * Request body that ties a licence plate and imei to a user uuid, sent together with a token.
 */
namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelPostLinkDongle
    {
        public string licenseplate { get; set; }

        public string imei { get; set; }

        public string userUuid { get; set; }

        public string tokenSynevel { get; set; }
    }
}

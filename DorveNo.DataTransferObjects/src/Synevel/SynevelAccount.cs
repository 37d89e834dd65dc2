/*
 * A Synevel account with identity, role, state flags, contact details and _links. Creation and
 * modification dates are typed DateTime here, unlike the string dates in SynevelCars.
 */
using Newtonsoft.Json;
using System; 

namespace DorveNo.DataTransferObjects.DTO.Synevel 
{ 
    public class SynevelAccount
    {
        public string uuid { get; set; }
        public string username { get; set; }
        public string passwordEncrypted { get; set; }
        public string email { get; set; }
        public string role { get; set; }
        /// <summary>
        /// active and isBlocked are independent flags, so one account can be both active and
        /// blocked.
        /// </summary>
        public bool active { get; set; }
        public DateTime creationDate { get; set; }
        public DateTime modificationDate { get; set; }
        public bool isBlocked { get; set; }
        public string mobile { get; set; }
        public string language { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public Links _links { get; set; }
    }
}

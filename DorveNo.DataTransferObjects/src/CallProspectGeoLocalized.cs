/*
 * Call request for a prospect rather than a known customer. The caller's details travel as a
 * Customer in prospect, along with vehicle, locations, dealer, proposed appointment slots and
 * cause fields.
 */
using System;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO
{
    public class CallProspectGeoLocalized
    {
        public string id{ get; set; }
        public string callContext { get; set; }
        public string businessId { get; set; }

        public string productGroup { get; set; }
        public String remark { get; set; }
        public bool deafMute { get; set; } = false;
        public PhoneNumber phoneNumber { get; set; }
        public Customer prospect { get; set; }
        public Vehicle vehicle { get; set; }
        public Location location { get; set; }
        public Location realLocation { get; set; }
        public String additionalLocationInformation { get; set; }
        public bool callback { get; set; }
        public String appGuid { get; set; }
        public String synevelUuid { get; set; }
        public string origin { get; set; }
        public int numberOfOccupants { get; set; }
        /// <summary>
        /// Adult and child counts sit beside numberOfOccupants; no rule here makes them add up to
        /// it.
        /// </summary>
        public int numberOfOccupantsAdult { get; set; }
        public int numberOfOccupantsChild { get; set; }
        public string reference { get; set; }
        public SmartCallDealer dealer{ get; set; }
        /// <summary>
        /// Null unless set; each Slot is a start/end pair.
        /// </summary>
        public List<Slot> appointmentSlots { get; set; }
        public string cause { get; set; }
        public string causeType { get; set; }
        public string causeDescription { get; set; }
    }
}

/*
 * Request body for a call from a known customer, carrying ids, context, phone, location, vehicle,
 * dealer and callback data.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class CallCustomerGeoLocalized
    {
        public string id { get; set; }
        public string customerId { get; set; }
        public string callContext { get; set; }
        public string businessId { get; set; }

        public string productGroup { get; set; }
        public String remark { get; set; }
        /// <summary>
        /// Explicit default; stays false unless set, also when the JSON omits it.
        /// </summary>
        public bool deafMute { get; set; } = false;
        public PhoneNumber phoneNumber { get; set; }
        public Location location { get; set; }
        /// <summary>
        /// A second Location beside location; nothing here relates the two.
        /// </summary>
        public Location realLocation { get; set; }
        public String additionalLocationInformation { get; set; }
        public Vehicle vehicle { get; set; }
        public bool callback { get; set; }
        public String appGuid { get; set; }
        public string origin { get; set; }
        public int numberOfOccupants { get; set; }
        public string reference { get; set; }
        public SmartCallDealer dealer { get; set; }
    }
}

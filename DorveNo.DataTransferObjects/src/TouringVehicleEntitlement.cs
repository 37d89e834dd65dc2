/*
 * Vehicle coverage entitlement with product, dates, customer, plate, VIN and status as sent in
 * JSON.
 */
using System;
using Newtonsoft.Json;
using MobileFabric.Infrastructure.Classes;

namespace DorveNo.DataTransferObjects.DTO
{
    public class TouringVehicleEntitlement
    {
        public string id { get; set; }
        public string operationalProductId { get; set; }
        public string description { get; set; }
        public SimpleDate startDate { get; set; }
        public SimpleDate endDate { get; set; }
        public string customerId { get; set; }
        public string plate { get; set; }
        public string statusEnum { get; set; }
        public string vin { get; set; }
        public string externalReference { get; set; }
        /// <summary>
        /// DisplayEndDate, IsCoverageValid and ParentViewModel are ignored by JSON, so after
        /// deserialization they hold null or false until code sets them.
        /// </summary>
        [JsonIgnore]
        public String DisplayEndDate { get; set; }
        [JsonIgnore]
        public Boolean IsCoverageValid { get; set; }
        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }
    }
}

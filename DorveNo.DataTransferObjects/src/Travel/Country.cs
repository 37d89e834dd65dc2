/*
 * Country with id, name, parent id, iso2 code and hozintId; ParentViewModel is kept out of JSON.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class Country
    {
        public long id { get; set; }

        public string name { get; set; }

        public long parentID { get; set; }

        public string iso2 { get; set; }

        public Int32 hozintId { get; set; }
        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }
    }
}

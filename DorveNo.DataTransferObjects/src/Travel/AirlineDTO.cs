/*
 * Airline id, name, description and its IATA and ICAO codes; ParentViewModel is a UI
 * back-reference kept out of JSON.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class AirlineDTO
    {
        public int AirlineID { get; set; }

        public String Name { get; set; }

        public String Description { get; set; }

        public String IATA { get; set; }

        public String ICAO { get; set; }

        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }
    }
}

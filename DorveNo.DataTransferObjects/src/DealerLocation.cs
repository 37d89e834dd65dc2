/*
 * Latitude and longitude of a dealer, as doubles.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class DealerLocation
    {
        public Double Latitude { get; set; }
        public Double Longitude { get; set; }
    }
}

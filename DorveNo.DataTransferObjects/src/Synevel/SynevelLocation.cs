/*
 * Last known car coordinates. locationTimestamp is nullable, while longitude and latitude default
 * to 0.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelLocation
    {
        public double longitude { get; set; }
        public double latitude { get; set; }
        public DateTime? locationTimestamp { get; set; }
    }
}

/*
 * Pairs a flight time in local form with the same time in UTC, as two independent DateTime values.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class DateFlight
    {
        public DateTime dateLocal { get; set; }
        public DateTime dateUtc { get; set; }
    }
}

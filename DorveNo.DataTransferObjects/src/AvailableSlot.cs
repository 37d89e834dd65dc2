/*
 * Holds one offered appointment slot: its date, start/end Slot and status, plus display strings
 * that nothing here keeps in sync with them.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class AvailableSlot
    {
        public Date date { get; set; }

        public String DisplayDate { get; set; }

        public string DisplayHours { get; set; }

        public string DisplayHourStart { get; set; }

        public string DisplayHourEnd { get; set; }

        public Slot slot { get; set; }

        public Status status { get; set; }
    }
}

/*
 * Pairs an agenda's settings with the list of slots offered under it.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO
{
    public class AppointmentSlotInfo
    {
        public Agenda agenda { get; set; }
        public List<AvailableSlot> availableSlots { get; set; }
    }
}

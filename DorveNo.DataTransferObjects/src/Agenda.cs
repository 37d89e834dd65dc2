/*
 * Groups agenda settings: two start/end Slot ranges (validity period and day slot), a visibility
 * flag and two integer limits.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class Agenda
    {
        public string origin { get; set; }
        public Slot validityPeriod { get; set; }
        public bool visibleStatus { get; set; }
        public int minimalDuration { get; set; }
        public int daysProposalLimit { get; set; }
        public Slot daySlot { get; set; }
    }
}

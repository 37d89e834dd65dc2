namespace DorveNo.DataTransferObjects.DTO
{
    /// <summary>
    /// A date and time of day as separate fields, as the appointment agenda sends them.
    /// </summary>
    public class Date
    {
        public int year { get; set; }
        public int month { get; set; }
        public int day { get; set; }
        public int hour { get; set; }
        public int minute { get; set; }
        public int second { get; set; }
    }

    /// <summary>
    /// A calendar date without time of day.
    /// </summary>
    public class SimpleDate
    {
        public int year { get; set; }
        public int month { get; set; }
        public int day { get; set; }
    }

    /// <summary>
    /// The date of a claim; no field of it is read by the app.
    /// </summary>
    public class CompleteDate
    {
    }

    /// <summary>
    /// The contact person of a claim; no field of it is read by the app.
    /// </summary>
    public class TouringInterlocutor
    {
    }
}

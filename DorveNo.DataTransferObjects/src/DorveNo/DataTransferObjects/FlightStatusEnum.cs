/*
 * Flight status codes as static strings. Compare whole values, since codes such as "D", "DL" and
 * "DN" share a first letter.
 */
namespace DorveNo.DataTransferObjects
{
    public static class FlightStatusEnum
    {
        public static string Active = "A";

        public static string Canceled = "C";
        public static string Diverted = "D";
        public static string DataSourceNeeded = "DN";
        public static string Landed = "L";
        public static string NotOperational = "NO";
        public static string Redirected = "R";
        public static string Scheduled = "S";
        public static string Unknown = "U";
        public static string Delayed = "DL";
    }
}

namespace DorveNo.Common.Classes
{
    public class StopLongRunningTaskMessage
    {
        public StopLongRunningTaskMessage()
        {
        }
    }
}

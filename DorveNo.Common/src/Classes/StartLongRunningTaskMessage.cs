namespace DorveNo.Common.Classes
{
    public class StartLongRunningTaskMessage
    {
        public string CidDos { get; set; }
    }
}

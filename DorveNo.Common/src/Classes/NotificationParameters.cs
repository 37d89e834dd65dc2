namespace DorveNo.Common.Classes
{
    public class NotificationParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string ItemType { get; set; }

        public string ItemId { get; set; }
    }
}

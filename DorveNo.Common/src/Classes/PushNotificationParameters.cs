namespace DorveNo.Common.Classes
{
    public class PushNotificationParameters
    {
        public PushNotificationParameters()
        {
        }

        public string customParamType { get; set; }

        public string customParamId { get; set; }

        public string customParamCommentId { get; set; }
    }
}

/*
 * One notification history entry. UnRead is nullable, so null is a third state beside true and
 * false, and AdditionalParameters holds the cid_dos value.
 */
using System;
using Xamarin.Forms;

namespace DorveNo.DataTransferObjects.DTO
{
    public class NotificationHistoryDTO
    {
        public long Id { get; set; }

        public int Type { get; set; }
        public String Message { get; set; }
        public String Title { get; set; }
        public Boolean? UnRead { get; set; }
        public DateTime CreationDate { get; set; }
        public AdditionalParameterDTO AdditionalParameters { get; set; }
        public ImageSource PushTypeImage { get; set; }
    }
}

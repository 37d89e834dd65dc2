/*
 * Carries one trip notification with the same multilingual text, type, trip id and linked
 * transport, accommodation and weather fields as Reportable, plus date_ymd. Text, dateForListing
 * and ColorAlert are JsonIgnore display values that keep their defaults after deserialization.
 */
using System;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using Xamarin.Forms;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class NotificationReportDTO
    {
        /// <summary>
        /// date_ymd is a serialized string beside the DateTime CreationDate. Nothing here keeps the
        /// two in step.
        /// </summary>
        public string date_ymd { get; set; }
        public DateTime CreationDate { get; set; }
        public string TextEN { get; set; }
        public string TextFR { get; set; }
        public string TextNL { get; set; }
        public int Type { get; set; }
        public int IdTrip { get; set; }
        public TransportDTO Transport { get; set; }
        public AccomodationDTO Accomodation { get; set; }
        public Weather Weather { get; set; }
        /// <summary>
        /// Parent view model set for display and not serialized, like the same member on Reportable.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public MobileFabric.Infrastructure.Classes.BaseViewModel parentViewModel { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public String dateForListing { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public String Text { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Color ColorAlert { get; set; }
    }
}

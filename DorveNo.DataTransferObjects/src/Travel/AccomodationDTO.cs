/*
 * Accommodation booked for a trip: dates, check-in and check-out times, confirmation number,
 * reservation picture URLs, an ImageDTO and a place. Place, UrlReservationsPictures and IsNotEdit
 * change through SetField; the rest are plain properties.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class AccomodationDTO : NotifyPropertyChangedViewModel
    {
        public Int64 Id { get; set; }
        public Int64 TripId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan CheckInTime { get; set; }
        public TimeSpan CheckOutTime { get; set; }
        public string ConfirmationNumber { get; set; }
        /// <summary>
        /// Single URL kept beside the UrlReservationsPictures list; nothing here keeps the two
        /// consistent.
        /// </summary>
        public string UrlReservationPicture { get; set;}
        private List<string> _urlReservationsPictures;
        public List<string> UrlReservationsPictures { get => _urlReservationsPictures; set => this.SetField(ref _urlReservationsPictures, value); }
        /// <summary>
        /// HasImage is not serialized while Image is, so HasImage stays false after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public Boolean HasImage { get; set; }
        public ImageDTO Image { get; set; }
        private string _place;
        public string Place { get => _place; set => this.SetField(ref _place, value); }

        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }
        private Boolean _isNotEdit;
        [JsonIgnore]
        public Boolean IsNotEdit { get => _isNotEdit; set => this.SetField(ref _isNotEdit, value); }
    }
}

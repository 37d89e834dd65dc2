/*
 * Describes one transport leg of a trip: flight and reservation numbers, a type, reservation links
 * and pictures, departure and arrival dates and times, an image, a title, and a nested
 * FlightStatusDTO. Alongside these, it keeps many JsonIgnore display booleans for colour and
 * flight state, plus a delay string. Most properties keep a private field and pass new values to
 * SetField under their own name. Id, TripId, HasImage, ParentViewModel and TransportIconSrc are
 * plain auto-properties instead. The JsonIgnore members are not filled by deserialization, so they
 * read false or null until something assigns them.
 */
using MobileFabric.Infrastructure.Classes;
using System;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class TransportDTO : NotifyPropertyChangedViewModel
    {
        /// <summary>
        /// Each backing field is read by its getter and passed to SetField, under the property's
        /// name, in its setter.
        /// </summary>
        private String _flightNumber;
        private String _reservationNumber;
        private String _type;
        private String _urlReservationFlight;
        private List<String> _urlReservationsPictures;
        private DateTime _departureDate;
        private DateTime _arrivalDate;
        private TimeSpan _departureTime;
        private TimeSpan _arrivalTime;
        private ImageDTO _image;
        private string _title;
        private Boolean _isNotEdit;
        private FlightStatusDTO _flighStatus;
        private Boolean _isGreen;
        private Boolean _isOranje;
        private Boolean _isRed;
        private Boolean _isGrey;
        private Boolean _isActive;
        private Boolean _isCancel;
        private Boolean _isDiverted;
        private Boolean _isDataSourceNeeded;
        private Boolean _isNoOperational;
        private Boolean _isRedirect;
        private Boolean _isScheduled;
        private Boolean _isUnknown;
        private Boolean _isLanded;
        private Boolean _isDelayed;
        /// <summary>
        /// Held as a string here, unlike FlightStatusDTO.TimeDelayed, which is an int.
        /// </summary>
        private string _timeDelayed;

        /// <summary>
        /// Id and TripId make no SetField call when set.
        /// </summary>
        public long Id { get; set; }
        public int TripId { get; set; }
        public String FlightNumber
        {
            get { return _flightNumber; }
            set
            {
                SetField(ref _flightNumber, value, "FlightNumber");
            }
        }
        public String ReservationNumber
        {
            get { return _reservationNumber; }
            set
            {
                SetField(ref _reservationNumber, value, "ReservationNumber");
            }
        }
        public String Type
        {
            get { return _type; }
            set
            {
                SetField(ref _type, value, "Type");
            }
        }
        public String UrlReservationFlight
        {
            get { return _urlReservationFlight; }
            set
            {
                SetField(ref _urlReservationFlight, value, "UrlReservationFlight");
            }
        }
        /// <summary>
        /// Replacing the list goes through SetField. Adding to or removing from the List in place
        /// does not, because List&lt;String&gt; raises no change events.
        /// </summary>
        public List<String> UrlReservationsPictures
        {
            get { return _urlReservationsPictures; }
            set
            {
                SetField(ref _urlReservationsPictures, value, "UrlReservationsPictures");
            }
        }
        /// <summary>
        /// The day and the time of day are kept apart: DepartureDate and ArrivalDate are DateTime
        /// values, while DepartureTime and ArrivalTime are TimeSpan values. Nothing in this class
        /// combines them.
        /// </summary>
        public DateTime DepartureDate
        {
            get { return _departureDate; }
            set
            {
                SetField(ref _departureDate, value, "DepartureDate");
            }
        }
        public DateTime ArrivalDate
        {
            get { return _arrivalDate; }
            set
            {
                SetField(ref _arrivalDate, value, "ArrivalDate");
            }
        }

        public TimeSpan DepartureTime
        {
            get { return _departureTime; }
            set
            {
                SetField(ref _departureTime, value, "DepartureTime");
            }
        }
        public TimeSpan ArrivalTime
        {
            get { return _arrivalTime; }
            set
            {
                SetField(ref _arrivalTime, value, "ArrivalTime");
            }
        }
        /// <summary>
        /// A plain JsonIgnore flag with no SetField call. Setting Image leaves it unchanged.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Boolean HasImage { get; set; }
        public ImageDTO Image
        {
            get { return _image; }
            set
            {
                SetField(ref _image, value, "Image");
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                SetField(ref _title, value, "Title");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }

        /// <summary>
        /// A plain JsonIgnore string. This class does not derive it from Type.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string TransportIconSrc { get; set; }

        /// <summary>
        /// Excluded from JSON, but it still goes through SetField like the serialized properties.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsNotEdit {
            get { return _isNotEdit; }
            set { SetField(ref _isNotEdit, value, "IsNotEdit"); }
        }

        /// <summary>
        /// Replacing the whole status object calls SetField here. Changes to its own properties go
        /// through FlightStatusDTO's setters and do not pass through this one.
        /// </summary>
        public FlightStatusDTO FlighStatus {
            get { return _flighStatus; }
            set
            {
                SetField(ref _flighStatus, value, "FlighStatus");
            }
        }


        /// <summary>
        /// IsGreen, IsOranje, IsRed and IsGrey are independent JsonIgnore booleans. A deserialized
        /// instance has all four false, and nothing in this class derives them from FlighStatus or
        /// limits how many are true at once.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsGreen
        {
            get { return _isGreen; }
            set
            {
                SetField(ref _isGreen, value, "IsGreen");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsOranje
        {
            get { return _isOranje; }
            set
            {
                SetField(ref _isOranje, value, "IsOranje");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsRed
        {
            get { return _isRed; }
            set
            {
                SetField(ref _isRed, value, "IsRed");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsGrey
        {
            get { return _isGrey; }
            set
            {
                SetField(ref _isGrey, value, "IsGrey");
            }
        }
        /// <summary>
        /// IsActive through IsDelayed follow the same pattern: one JsonIgnore boolean each, set one
        /// at a time. Setting one never clears the others, so code that switches state must reset
        /// the previous flag itself.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsActive
        {
            get { return _isActive; }
            set
            {
                SetField(ref _isActive, value, "IsActive");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsCancel
        {
            get { return _isCancel; }
            set
            {
                SetField(ref _isCancel, value, "IsCancel");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsDiverted
        {
            get { return _isDiverted; }
            set
            {
                SetField(ref _isDiverted, value, "IsDiverted");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsDataSourceNeeded
        {
            get { return _isDataSourceNeeded; }
            set
            {
                SetField(ref _isDataSourceNeeded, value, "IsDataSourceNeeded");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsNoOperational
        {
            get { return _isNoOperational; }
            set
            {
                SetField(ref _isNoOperational, value, "IsNoOperational");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsRedirect
        {
            get { return _isRedirect; }
            set
            {
                SetField(ref _isRedirect, value, "IsRedirect");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsScheduled
        {
            get { return _isScheduled; }
            set
            {
                SetField(ref _isScheduled, value, "IsScheduled");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsUnknown
        {
            get { return _isUnknown; }
            set
            {
                SetField(ref _isUnknown, value, "IsUnknown");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsLanded
        {
            get { return _isLanded; }
            set
            {
                SetField(ref _isLanded, value, "IsLanded");
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public Boolean IsDelayed
        {
            get { return _isDelayed; }
            set
            {
                SetField(ref _isDelayed, value, "IsDelayed");
            }
        }
        /// <summary>
        /// The delay as text. Being JsonIgnore, it is null after deserialization until assigned.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public String TimeDelayed
        {
            get { return _timeDelayed; }
            set
            {
                SetField(ref _timeDelayed, value, "TimeDelayed");
            }
        }
    }

}

/*
 * Carries a flight's status: an id, a status string, departure and arrival airport codes,
 * departure and arrival times, a delay as an int, and a gate. Each of these eight properties keeps
 * a private field and stores new values through SetField, passing the property's own name.
 * StatusText and StatusColor are plain JsonIgnore strings: they stay out of the JSON, are null
 * after deserialization, and make no SetField call.
 */
using MobileFabric.Infrastructure.Classes;
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class FlightStatusDTO : NotifyPropertyChangedViewModel
    {
        private int _id;
        private string _status;
        private string _departureAirportFsCode;
        private string _arrivalAirportFsCode;
        /// <summary>
        /// Both DateTime fields hold DateTime.MinValue until a value is assigned or deserialized.
        /// </summary>
        private DateTime _arrivalDateTime;
        private DateTime _departureDateTime;
        /// <summary>
        /// The delay is an int here, while TransportDTO keeps its TimeDelayed as a string. Nothing
        /// in either class converts between the two.
        /// </summary>
        private int _timeDelayed;
        private string _airportGate;

        public int Id
        {
            get { return _id; }
            set
            {
                // The string passed to SetField is the property's name. Renaming the property
                // leaves that string unchanged unless it is edited too.
                SetField(ref _id, value, "Id");

            }
        }
        public string Status
        {
            get { return _status; }
            set
            {
                SetField(ref _status, value, "Status");

            }
        }
        public string DepartureAirportFsCode
        {
            get { return _departureAirportFsCode; }
            set
            {
                SetField(ref _departureAirportFsCode, value, "DepartureAirportFsCode");

            }
        }
        public string ArrivalAirportFsCode
        {
            get { return _arrivalAirportFsCode; }
            set
            {
                SetField(ref _arrivalAirportFsCode, value, "ArrivalAirportFsCode");

            }
        }
        public DateTime ArrivalDateTime
        {
            get { return _arrivalDateTime; }
            set
            {
                SetField(ref _arrivalDateTime, value, "ArrivalDateTime");

            }
        }
        public DateTime DepartureDateTime
        {
            get { return _departureDateTime; }
            set
            {
                SetField(ref _departureDateTime, value, "DepartureDateTime");

            }
        }
        public int TimeDelayed
        {
            get { return _timeDelayed; }
            set
            {
                SetField(ref _timeDelayed, value, "TimeDelayed");

            }
        }
        public string AirportGate
        {
            get { return _airportGate; }
            set
            {
                SetField(ref _airportGate, value, "AirportGate");

            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string StatusText { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string StatusColor { get; set; }
    }
}

/*
 * Describes a trip: id, title, start and end dates, a group string, a country, age strings, and
 * lists of accommodations and transports. The Accomodations and Transports setters store the
 * incoming List and then build an ObservableCollection copy of it in AccomodationsList or
 * TransportsList. Those two copies and weather are JsonIgnore, so only the Lists go to and come
 * from JSON, and deserialization fills the copies through those setters.
 */
using MobileFabric.Infrastructure.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class Trip : NotifyPropertyChangedViewModel
    {

        /// <summary>
        /// Id and Title are plain auto-properties with no SetField call, unlike StartDate, EndDate
        /// and GroupStr.
        /// </summary>
        public int Id { get; set; }
        public String Title { get; set; }
        private DateTime _startDate;
        private DateTime _endDate;
        private String _groupStr;
        private List<AccomodationDTO> _accomodations;
        private ObservableCollection<AccomodationDTO> _accomodationsList;
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                SetField(ref _startDate, value, "StartDate");
            }
        }
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                SetField(ref _endDate, value, "EndDate");
            }
        }
        public String GroupStr
        {
            get { return _groupStr; }
            set
            {
                SetField(ref _groupStr, value, "GroupStr");
            }
        }
        public Country Country { get; set; }
        public List<String> AgesStr { get; set; }

        /// <summary>
        /// JsonIgnore, so a deserialized Trip has weather null until it is set.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Weather weather { get; set; }

        private List<TransportDTO> _transports;
        private ObservableCollection<TransportDTO> _transportsList;

        public List<AccomodationDTO> Accomodations
        {
            get { return _accomodations; }
            set
            {
                SetField(ref _accomodations, value, "Accomodations");
                // The ObservableCollection constructor copies the items. For example, assigning a
                // list of three accommodations gives AccomodationsList three items, and a fourth
                // added later to that List stays out of AccomodationsList until Accomodations is
                // assigned again. Assigning null makes this constructor throw
                // ArgumentNullException.
                AccomodationsList = new ObservableCollection<AccomodationDTO>(_accomodations);
            }
        }

        /// <summary>
        /// Setting AccomodationsList directly does not change Accomodations, so the two can hold
        /// different items.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<AccomodationDTO> AccomodationsList
        {
            get { return _accomodationsList; }
            set
            {
                SetField(ref _accomodationsList, value, "AccomodationsList");
            }
        }

        public List<TransportDTO> Transports
        {
            get {  return _transports; }
            set
            {
                SetField(ref _transports, value, "Transports");
                // This mirrors Accomodations: TransportsList receives a copy of _transports,
                // in-place changes to the List do not reach it, and null throws
                // ArgumentNullException.
                TransportsList = new ObservableCollection<TransportDTO>(_transports);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public ObservableCollection<TransportDTO> TransportsList
        {
            get { return _transportsList; }
            set
            {
                SetField(ref _transportsList, value, "TransportsList");
            }
        }

    }
}

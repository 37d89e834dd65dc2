/*
 * Holds bindable state for a trip dashboard: the current Trip, report and notification
 * collections, the accommodation and transport to show, several empty and not-empty flags, and
 * five Infos strings that start as "-". Most properties store their value through SetField under
 * their own name. Three setters, IsTrip, HasNoReports and ShowToggleTwoStates, also call
 * UpdateTogglesOpacity. That method reads ShowToggleTwoStates and HasNoReports to decide whether
 * the two-state or the three-state toggle is visible, and writes the matching opacities and input
 * flag. IsTrip also sets the title opacity and the toggle input flag before that call.
 */
using MobileFabric.Infrastructure.Classes;
using System;
using System.Collections.ObjectModel;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class Dashboard : NotifyPropertyChangedViewModel
    {
        private Boolean _isTrip;
        private ObservableCollection<Report> _reports;
        private ObservableCollection<Report> _noHozintReports;
        private ObservableCollection<Report> _reportsForList;
        private ObservableCollection<Reportable> _reportableList;
        private ObservableCollection<NotificationReportDTO> _notificationList;
        private Boolean _hasNoTransport;
        private Boolean _hasNoAccomodation;
        private Boolean _hasNoReports;
        private TransportDTO _transportToShow;
        private AccomodationDTO _accomodationToShow;
        /// <summary>
        /// Each Empty flag starts true and its IsNot counterpart starts false, so before any data
        /// is set the empty state is what shows. Nothing in this class keeps a pair opposite: each
        /// flag has its own field and setter.
        /// </summary>
        private Boolean _isEmptyAccommodation = true;
        private Boolean _isNotEmptyAccommodation;
        private Boolean _isEmptyTransport = true;
        private Boolean _isNotEmptyTransport;
        private Boolean _isEmptyTripSpan = true;
        private Boolean _isNotEmptyTripSpan;
        private Boolean _showToggleTwoStates;
        private Boolean _isMoreThan4Transport;
        private ObservableCollection<Icons> _iconsTransport;
        private int _nbrAccomodation;
        /// <summary>
        /// Defaulting to "-" rather than null gives a bound label a dash to show until a real value
        /// is assigned.
        /// </summary>
        private string _infosCountry = "-";
        private string _infosRequiredDocuments = "-";
        private string _infosRisk = "-";
        private string _infosVaccinations = "-";
        private string _infosAmbassade = "-";
        
        public Boolean IsTrip
        {
            get { return _isTrip; }
            set
            {
                // The field is written directly, not through SetField, so this setter makes no
                // SetField call for IsTrip itself.
                _isTrip = value;
                // True gives TitleOpacity 1 and ToggleInputTransparent false. False gives
                // TitleOpacity 0 and ToggleInputTransparent true.
                if (value == true)
                {
                    TitleOpacity = 1;
                    ToggleInputTransparent = false;
                }
                else
                {
                    TitleOpacity = 0;
                    ToggleInputTransparent = true;
                }
                // The toggle state is recomputed here, but UpdateTogglesOpacity reads only
                // ShowToggleTwoStates and HasNoReports, so IsTrip does not change its outcome.
                UpdateTogglesOpacity();
            }
        }
        public String Country { get; set; }

        public Trip Trip { get; set; }

        /// <summary>
        /// Assigning a new collection goes through SetField. Adding items to the existing
        /// ObservableCollection or removing them does not call this setter.
        /// </summary>
        public ObservableCollection<Report> Reports
        {
            get { return _reports; }
            set
            {
                SetField(ref _reports, value, "Reports");

            }
        }

        public ObservableCollection<Report> NoHozintReports
        {
            get { return _noHozintReports; }
            set
            {
                SetField(ref _noHozintReports, value, "NoHozintReports");

            }
        }

        public ObservableCollection<Report> ReportsForList
        {
            get { return _reportsForList; }
            set
            {
                SetField(ref _reportsForList, value, "ReportsForList");
            }
        }

        public ObservableCollection<Reportable> ReportableList
        {
            get { return _reportableList; }
            set
            {
                SetField(ref _reportableList, value, "ReportableList");
            }
        }

        public ObservableCollection<NotificationReportDTO> NotificationList
        {
            get { return _notificationList; }
            set { SetField(ref _notificationList, value, "NotificationList"); }
        }

        public Boolean HasNoTransport
        {
            get { return _hasNoTransport; }
            set
            {
                SetField(ref _hasNoTransport, value, "HasNoTransport");
            }
        }

        public Boolean HasNoAccomodation
        {
            get { return _hasNoAccomodation; }
            set
            {
                SetField(ref _hasNoAccomodation, value, "HasNoAccomodation");
            }
        }

        public Boolean HasNoReports
        {
            get { return _hasNoReports; }
            set
            {
                SetField(ref _hasNoReports, value, "HasNoReports");
                // The toggle rule runs after the new value is stored, so UpdateTogglesOpacity sees
                // the updated HasNoReports.
                UpdateTogglesOpacity();
            }
        }

        public TransportDTO TransportToShow
        {
            get { return _transportToShow; }
            set
            {
                SetField(ref _transportToShow, value, "TransportToShow");
            }
        }

        public AccomodationDTO AccomodationToShow
        {
            get { return _accomodationToShow; }
            set
            {
                SetField(ref _accomodationToShow, value, "AccomodationToShow");
            }
        }
        public Boolean IsEmptyAccommodation
        {
            get { return _isEmptyAccommodation; }
            set
            {
                SetField(ref _isEmptyAccommodation, value, "IsEmptyAccommodation");
            }
        }
        public Boolean IsNotEmptyAccommodation
        {
            get { return _isNotEmptyAccommodation; }
            set
            {
                SetField(ref _isNotEmptyAccommodation, value, "IsNotEmptyAccommodation");
            }
        }
        public Boolean IsEmptyTransport
        {
            get { return _isEmptyTransport; }
            set
            {
                SetField(ref _isEmptyTransport, value, "IsEmptyTransport");
            }
        }
        public Boolean IsNotEmptyTransport
        {
            get { return _isNotEmptyTransport; }
            set
            {
                SetField(ref _isNotEmptyTransport, value, "IsNotEmptyTransport");
            }
        }
        public Boolean IsEmptyTripSpan
        {
            get { return _isEmptyTripSpan; }
            set
            {
                SetField(ref _isEmptyTripSpan, value, "IsEmptyTripSpan");
            }
        }
        public Boolean IsNotEmptyTripSpan
        {
            get { return _isNotEmptyTripSpan; }
            set
            {
                SetField(ref _isNotEmptyTripSpan, value, "IsNotEmptyTripSpan");
            }
        }

        public Boolean ShowToggleTwoStates
        {
            get { return _showToggleTwoStates; }
            set
            {
                SetField(ref _showToggleTwoStates, value, "ShowToggleTwoStates");
                // As with HasNoReports, the new value is stored before UpdateTogglesOpacity reads
                // it.
                UpdateTogglesOpacity();
            }
        }

        /// <summary>
        /// A stored flag only. Nothing in this class computes it from the number of transports.
        /// </summary>
        public Boolean IsMoreThan4Transport
        {
            get { return _isMoreThan4Transport; }
            set
            {
                SetField(ref _isMoreThan4Transport, value, "IsMoreThan4Transport");
            }
        }

        public ObservableCollection<Icons> IconsTransport
        {
            get { return _iconsTransport; }
            set
            {
                SetField(ref _iconsTransport, value, "IconsTransport");
            }
        }
        /// <summary>
        /// A stored count. Nothing here derives it from Trip.Accomodations.
        /// </summary>
        public int NbrAccomodation
        {
            get { return _nbrAccomodation; }
            set
            {
                SetField(ref _nbrAccomodation, value, "NbrAccomodation");
            }
        }
        public string InfosCountry
        {
            get { return _infosCountry; }
            set
            {
                SetField(ref _infosCountry, value, "InfosCountry");
            }
        }

        public string InfosRequiredDocuments
        {
            get { return _infosRequiredDocuments; }
            set
            {
                SetField(ref _infosRequiredDocuments, value, "InfosRequiredDocuments");
            }
        }

        public string InfosRisk
        {
            get { return _infosRisk; }
            set
            {
                SetField(ref _infosRisk, value, "InfosRisk");
            }
        }
        public string InfosVaccinations
        {
            get { return _infosVaccinations; }
            set
            {
                SetField(ref _infosVaccinations, value, "InfosVaccinations");
            }
        }
        public string InfosAmbassade
        {
            get { return _infosAmbassade; }
            set
            {
                SetField(ref _infosAmbassade, value, "InfosAmbassade");
            }
        }
        #region Notes Not Serialized

        [Newtonsoft.Json.JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }

        /// <summary>
        /// A plain auto-property with no SetField call. In this class only the IsTrip setter writes
        /// it, with 1 or 0.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double TitleOpacity { get; set; }

        /// <summary>
        /// UpdateTogglesOpacity writes this and ThreeStatesOpacity in every branch, always as
        /// opposite values, 1 and 0 or 0 and 1.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double TwoStatesOpacity { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public double ThreeStatesOpacity { get; set; }
        /// <summary>
        /// Set by IsTrip: false when IsTrip is true, true otherwise.
        /// </summary>
        public Boolean ToggleInputTransparent { get; set; }
        /// <summary>
        /// Set by UpdateTogglesOpacity: false when the two-state toggle is shown, true in the
        /// three-state case.
        /// </summary>
        public Boolean TwoStateInputTransparent { get; set; }
        #endregion

        /// <summary>
        /// ShowToggleTwoStates is checked first, then HasNoReports. If either is true, the
        /// two-state toggle is chosen, and the three-state toggle is chosen only when both are
        /// false. For example, ShowToggleTwoStates false and HasNoReports true gives
        /// TwoStatesOpacity 1, ThreeStatesOpacity 0 and TwoStateInputTransparent false. Both false
        /// gives 0, 1 and true. The first two branches write identical values.
        /// </summary>
        private void UpdateTogglesOpacity()
        {
            // 2 States
            if (ShowToggleTwoStates == true)
            {
                TwoStatesOpacity = 1;
                ThreeStatesOpacity = 0;
                TwoStateInputTransparent = false;
            }
            // The trip has no Hozint Reports
            else if (HasNoReports == true)
            {
                TwoStatesOpacity = 1;
                ThreeStatesOpacity = 0;
                TwoStateInputTransparent = false;
            }
            // 3 States
            else
            {

                TwoStatesOpacity = 0;
                ThreeStatesOpacity = 1;
                TwoStateInputTransparent = true;
            }
        }
    }
}

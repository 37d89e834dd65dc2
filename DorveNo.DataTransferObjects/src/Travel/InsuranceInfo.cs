/*
 * Holds ten boolean options for an insurance request, such as single trip, travelling alone, ski
 * coverage and baggage insurance. Each option keeps a private field right above its property.
 * Every getter returns its field, and every setter passes the new value to SetField with the
 * property's own name. All ten start false, because no field has an initializer.
 */
using MobileFabric.Infrastructure.Classes;
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class InsuranceInfo : NotifyPropertyChangedViewModel
    {
        /// <summary>
        /// When adding an option, keep the same shape: a field, a property, and the property's name
        /// as the SetField string. A wrong string would tie the value to a different name than the
        /// property it belongs to.
        /// </summary>
        private Boolean _singleTrip;
        public Boolean SingleTrip
        {
            get { return _singleTrip; }
            set { SetField(ref _singleTrip, value, "SingleTrip"); }
        }

        private Boolean _bestValue;
        public Boolean BestValue
        {
            get { return _bestValue; }
            set { SetField(ref _bestValue, value, "BestValue"); }
        }

        private Boolean _alone;
        public Boolean Alone
        {
            get { return _alone; }
            set { SetField(ref _alone, value, "Alone"); }
        }

        private Boolean _skiCoverage;
        public Boolean SkiCoverage
        {
            get { return _skiCoverage; }
            set { SetField(ref _skiCoverage, value, "SkiCoverage"); }
        }
        /// <summary>
        /// The setters touch only their own field, so turning one coverage on never clears or sets
        /// another. Any rule linking options, for example between BestValue and the coverage flags,
        /// has to be applied by the code that sets them.
        /// </summary>
        private Boolean _unlimitedHospitalisationCosts;
        public Boolean UnlimitedHospitalisationCosts
        {
            get { return _unlimitedHospitalisationCosts; }
            set { SetField(ref _unlimitedHospitalisationCosts, value, "UnlimitedHospitalisationCosts"); }
        }

        private Boolean _naturalDisastersCoverage;
        public Boolean NaturalDisastersCoverage
        {
            get { return _naturalDisastersCoverage; }
            set { SetField(ref _naturalDisastersCoverage, value, "NaturalDisastersCoverage"); }
        }

        private Boolean _roadsideAssistance;
        public Boolean RoadsideAssistance
        {
            get { return _roadsideAssistance; }
            set { SetField(ref _roadsideAssistance, value, "RoadsideAssistance"); }
        }

        private Boolean _annulationInsurance;
        public Boolean AnnulationInsurance
        {
            get { return _annulationInsurance; }
            set { SetField(ref _annulationInsurance, value, "AnnulationInsurance"); }
        }

        private Boolean _baggageInsurance;
        public Boolean BaggageInsurance
        {
            get { return _baggageInsurance; }
            set { SetField(ref _baggageInsurance, value, "BaggageInsurance"); }
        }

        private Boolean _compensationLostDays;
        public Boolean CompensationLostDays
        {
            get { return _compensationLostDays; }
            set { SetField(ref _compensationLostDays, value, "CompensationLostDays"); }
        }
    }
    
}

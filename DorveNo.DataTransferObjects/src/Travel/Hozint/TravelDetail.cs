/*
 * Hozint travel advice for one country: risk level, health, documents, vaccinations, driving
 * rules, speed limits, emergency contacts and embassy details, plus the country's name and ISO
 * codes. Many sections pair a text field with a show flag. Contacts pair a single string with a
 * list of phone numbers.
 */
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Travel.Hozint
{
    /*
     *
     * From HOZINT
     * 
     * */

    public class TravelDetail
    {
        public int Id { get; set; }
        #region New Diplomacy Page
        public string travelRiskLevel { get; set; }
        public string specificHealthProblems { get; set; }

        public string specificNaturalRisks { get; set; }
        /// <summary>
        /// Show flags and their texts are set independently, and nothing here derives one from the
        /// other.
        /// </summary>
        public bool showSpecificNaturalRisks { get; set; }

        public string importLimitations { get; set; }

        /// <summary>
        /// The detailed diplomacy page is stored in French and in Dutch as separate strings.
        /// </summary>
        public string detailedDiplomacyPageFR { get; set; }

        public string detailedDiplomacyPageNL { get; set; }

        public string basicPrecautionMeasures { get; set; }
        /// <summary>
        /// basicPrecautionMeasures holds the text form and the list holds the items. Nothing here
        /// keeps the two consistent.
        /// </summary>
        public List<string> basicPrecautionMeasuresList { get; set; }

        //Required Travel Documents For Travel
        public string minimumAgeAlcoholConsumption { get; set; }

        public string requiredTravelDocuments { get; set; }
        public bool showRequiredTravelDocuments { get; set; }

        public string requiredTravelDocumentsWithChildren { get; set; }
        public bool showRequiredTravelDocumentsWithChildren { get; set; }

        public string requiredTravelDocumentsForKidsAlone { get; set; }
        public bool showRequiredTravelDocumentsForKidsAlone { get; set; }

        public string requiredTravelDocumentsWithAnimals { get; set; }
        public bool showRequiredTravelDocumentsWithAnimals { get; set; }

        public string requiredVaccinations { get; set; }
        public bool showRequiredVaccinations { get; set; }

        public string requiredMedicalInsurance { get; set; }
        //End

        public string drivingLicenseRequirements { get; set; }
        //Driving Conditions

        public string specificDrivingConditions { get; set; }

        //Speeding Limits
        public string speedingLimits { get; set; }

        public string withinTowns { get; set; }
        public bool showWithinTowns { get; set; }

        /// <summary>
        /// singleCarriageWay and speedingLimits have no show flag, unlike withinTowns, highway,
        /// truck and trailers.
        /// </summary>
        public string singleCarriageWay { get; set; }

        public string highway { get; set; }
        public bool showHighway { get; set; }

        public string truck { get; set; }
        public bool showTruck { get; set; }

        /// <summary>
        /// automobilesWithTrailers is paired with showTrailers, whose name differs.
        /// </summary>
        public string automobilesWithTrailers { get; set; }
        public bool showTrailers { get; set; }
        //End Speeding Limits

        //Useful Contacts In Case Of Emergency
        public string firstAid { get; set; }
        /// <summary>
        /// Each emergency service keeps a text and a phone list. touristPhones belongs to
        /// touristPolice, the only one of these services with a show flag.
        /// </summary>
        public List<string> firstAidPhones { get; set; }

        public string police { get; set; }
        public List<string> policePhones { get; set; }

        public string touristPolice { get; set; }
        public List<string> touristPhones { get; set; }
        public bool showTouristPolice { get; set; }

        public string fireBrigade { get; set; }
        public List<string> fireBrigadePhones { get; set; }
        //End


        #region Belgian Embassy In Country

        public string BEembassyAddress { get; set; }
        /// <summary>
        /// The Belgian embassy has both a single BEembassyPhone and a BEembassyPhones list.
        /// </summary>
        public string BEembassyPhone { get; set; }
        public List<string> BEembassyPhones { get; set; }
        public string BEembassyEmail { get; set; }
        public string BEembassyWebsite { get; set; }
        public string BEembassyInCountry { get; set; }

        #endregion
        

        #region Embassy In Be
        public string embassyInBeAddress { get; set; }
        public string embassyInBePhone { get; set; }
        public List<string> embassyInBePhones { get; set; }
        public string embassyInBeEmail { get; set; }
        public string embassyInBeWebsite { get; set; }

        #endregion

        #endregion

        public string lastRevision { get; set; }

        #region Country 
        public string name { get; set; }
        public string iso2 { get; set; }
        public string iso3 { get; set; }
        public string unm49 { get; set; }
        /// <summary>
        /// iso2, iso3 and unm49 are strings, and wpcountryid is the only numeric country id.
        /// </summary>
        public int wpcountryid { get; set; }
        #endregion
    }
}

/*
 * Describes one opt-in application as read from JSON: its credit counters, its feature flags, and
 * a nested Links object holding self, "ps:application" and a list of Cury entries. On top of that
 * data it keeps state that the JSON does not supply: a list of AppAccess texts and two acceptance
 * flags, each written through the base class's SetField.
 */
using MobileFabric.Infrastructure.Classes;
using System;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelOptInDetail : NotifyPropertyChangedViewModel
    {
        public string uuid { get; set; }
        public string name { get; set; }
        public string icon { get; set; }
        public string description { get; set; }
        public string type { get; set; }
        public long? totalCredits { get; set; }
        public string optInCost { get; set; }
        public int? apiCallCreditCounter { get; set; }
        public int? optInCreditCounter { get; set; }
        public string linkTermsOfUse { get; set; }
        public bool? isSubscribed { get; set; }
        public bool? isCustomerSpecific { get; set; }
        public bool? isAnonymous { get; set; }
        public bool? hasProfile { get; set; }
        public bool? hasCarDiagnostics { get; set; }
        public bool? hasCarLocation { get; set; }
        public bool? hasDrivingBehavior { get; set; }
        public bool? hasLoginData { get; set; }
        public bool? hasCarIdentification { get; set; }
        public string partnerUuid { get; set; }
        /// <summary>
        /// These dates are not nullable, so a date missing from the JSON stays at DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime creationDate { get; set; }
        public DateTime modificationDate { get; set; }

        /// <summary>
        /// The property is named _links so that Newtonsoft.Json matches the JSON member of that
        /// name without a mapping attribute.
        /// </summary>
        public Links _links { get; set; }

        /// <summary>
        /// The list starts empty, so readers need no null check unless a caller assigns null.
        /// </summary>
        private System.Collections.Generic.List<AppAccess> _appAccessList = new System.Collections.Generic.List<AppAccess>();
        public System.Collections.Generic.List<AppAccess> AppAccessList
        {
            get { return _appAccessList; }
            set { SetField(ref _appAccessList, value); }
        }

        /// <summary>
        /// Both flags start false and, lacking JsonIgnore, are written out whenever this object is
        /// serialized.
        /// </summary>
        private bool _optin1Accepted = false;
        public bool Optin1Accepted
        {
            get { return _optin1Accepted; }
            set { SetField(ref _optin1Accepted, value); }
        }

        private bool _optin2Accepted = false;
        public bool Optin2Accepted
        {
            get { return _optin2Accepted; }
            set { SetField(ref _optin2Accepted, value); }
        }
    }
    public class Self
    {
        public string href { get; set; }
    }

    public class PsApplication
    {
        public string href { get; set; }
    }

    public class Cury
    {
        public string href { get; set; }
        public string name { get; set; }
        public bool? templated { get; set; }
    }

    public class Links
    {
        public Self self { get; set; }

        [Newtonsoft.Json.JsonProperty("ps:application")]
        public PsApplication application { get; set; }
        public System.Collections.Generic.List<Cury> curies { get; set; }
    }

    public class AppAccess
    {
        /// <summary>
        /// There is no parameterless constructor, so each AppAccess is built with its text passed
        /// in.
        /// </summary>
        public AppAccess(string t)
        {
            text = t;
        }

        public string text { get; set; }
    }
}

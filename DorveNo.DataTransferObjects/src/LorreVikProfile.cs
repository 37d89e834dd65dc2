using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DorveNo.DataTransferObjects.DTO
{
    /// <summary>
    /// Member profile exchanged with the back end, covering identity, login providers, phones,
    /// vehicles, skins and GDPR options.
    /// </summary>
    public class LorreVikProfile
    {
        public String HashedId { get; set; }
        public String MemberShipId { get; set; }
        public String Email { get; set; }
        /// <summary>
        /// Password and ConfirmPassword have no JsonIgnore, so they are serialized whenever they
        /// are set.
        /// </summary>
        public String Password { get; set; }
        public String ConfirmPassword { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public Int32 Deaf_Mute { get; set; }
        /// <summary>
        /// Customer(LorreVikProfile) reads this value: 0, 1 and 2 map to en, nl and fr.
        /// </summary>
        public Int32 LanguageId { get; set; }
        public Int32 ContractType { get; set; }
        public Boolean IsTester { get; set; }
        public Boolean IsMember { get; set; }
        public Boolean IsBusiness { get; set; }
        public Boolean IsNotMember { get; set; }
        public String SynevelUuid { get; set; }
        public String SynevelPassEncrypted { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays distinct from false.
        /// </summary>
        public bool? SynevelSaveOptinDone { get; set; }

        /// <summary>
        /// List of phone numbers associated to the user's profile
        /// </summary>
        public List<PhoneNumber> Phones { get; set; }

        /// <summary>
        /// List of vehicles associated to the user
        /// </summary>
        public List<VehicleToStore> Vehicles { get; set; }

        /// <summary>
        /// Runtime Vehicle objects built from Vehicles. They are not serialized, so only the
        /// VehicleToStore list persists.
        /// </summary>
        [JsonIgnore]
        public List<Vehicle> VehiclesList { get; set; }

        public Boolean IsFacebook { get; set; }
        public Boolean IsGoogle { get; set; }
        public Boolean IsApple { get; set; }
        public String GoogleId { get; set; }
        public String AppleId { get; set; }
        public Boolean IsItsMe { get; set; }
        public String ItsMeUserCode { get; set; }

        public int AppId { get; set; }

        /// <summary>
        /// List of skins associated to the app
        /// </summary>
        public List<Skin> Skins { get; set; }

        /// <summary>
        /// List of GDPR options for the user
        /// </summary>
        public List<GDPROptionDTO> GDPROptions { get; set; }
        public string Gender { get; set; }
        public Boolean TwoFactorEnabled { get; set; }
        public DateTime CreationDate { get; set; }
    }
}

/*
 * Holds one report entry: multilingual texts, a type, a trip id, linked transport, accommodation
 * and weather, plus many lowercase fields. These cover date strings, category and country lists,
 * coordinates, counts named dead, killed, wounded, hostages, missing and arrested, a title,
 * content and publication stamps. Every member is a plain auto-property, so none calls SetField.
 * ColorAlert, dateForListing, parentViewModel and Distance are JsonIgnore values that stay at
 * their defaults after deserialization.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class Reportable
    {
        public DateTime CreationDate { get; set; }
        public string TextEN { get; set; }
        public string TextFR { get; set; }
        public string TextNL { get; set; }
        public int Type { get; set; }
        public int IdTrip { get; set; }
        public TransportDTO Transport { get; set; }
        public AccomodationDTO Accomodation { get; set; }
        public Weather Weather { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public Color ColorAlert { get; set; }




        public string Text { get; set; }
        public int ID { get; set; }
        public string date { get; set; }
        public string date_ymd { get; set; }
        public string date_ym { get; set; }
        public string permalink { get; set; }
        /// <summary>
        /// categories and categories_id are separate lists, and categoriesAsText is a separate
        /// string. Nothing in this class builds one from another.
        /// </summary>
        public List<int> categories { get; set; }
        public List<int> categories_id { get; set; }
        public string categoriesAsText { get; set; }
        public string impact { get; set; }
        public string country { get; set; }
        public List<int> countries_id { get; set; }
        public List<string> countries_iso2 { get; set; }
        /// <summary>
        /// Coordinates appear twice: as strings in latitude and longitude, and as doubles in
        /// LatitudeAsDouble and LongitudeAsDouble. All four are serialized, and nothing here
        /// converts one form into the other.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        public Double LatitudeAsDouble { get; set; }
        public Double LongitudeAsDouble { get; set; }
        public int dead { get; set; }
        public int killed { get; set; }
        public int wounded { get; set; }
        public int hostages { get; set; }
        public int missing { get; set; }
        public int arrested { get; set; }
        public string posttype { get; set; }
        public string posttype_id { get; set; }
        public string title { get; set; }
        public string content { get; set; }
        /// <summary>
        /// publication_ts is an int, so any timestamp it holds is limited to the Int32 range.
        /// publication_ymdhms carries its own string form independently.
        /// </summary>
        public int publication_ts { get; set; }
        public string publication_ymdhms { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public String dateForListing { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        public MobileFabric.Infrastructure.Classes.BaseViewModel parentViewModel { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        public Double Distance { get; set; }


        /// <summary>
        /// A plain serialized flag. Nothing in this class derives it from the other fields.
        /// </summary>
        public Boolean IsHozint { get; set; }

    }
    
}

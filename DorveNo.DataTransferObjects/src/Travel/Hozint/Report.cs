/*
 * A Hozint report that mixes fields from the service with fields the app fills in itself.
 * Coordinates arrive as strings with double copies beside them. Dates come in several text forms,
 * plus an int publication_ts.
 */
using System.Collections.Generic;

/*
 * 
 * From HOZINT WS
 * */

using Newtonsoft.Json;

using MobileFabric.Infrastructure.Classes;


namespace DorveNo.DataTransferObjects.DTO.Travel.Hozint
{
    public class Report
    {
        public int ID { get; set; }
        public string date { get; set; }
        public string date_ymd { get; set; }
        public string date_ym { get; set; }
        public string permalink { get; set; }
        public List<int> categories { get; set; }
        public List<int> categories_id { get; set; }
        public string categoriesAsText { get; set; }


        public string impact { get; set; }
        public string country { get; set; }
        public List<int> countries_id { get; set; }
        public List<string> countries_iso2 { get; set; }


        public string latitude { get; set; }
        public string longitude { get; set; }
        /// <summary>
        /// The AsDouble copies are separate properties, so they must be set from latitude and
        /// longitude in code. Nothing here keeps them in sync.
        /// </summary>
        public double LatitudeAsDouble { get; set; }
        public double LongitudeAsDouble { get; set; }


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
        
        public int publication_ts { get; set; }
        public string publication_ymdhms { get; set; }
        public string textNotif { get; set; }

        public int objectType { get; set; }

        #region to convert timestamp to date DDMM 
        /// <summary>
        /// JsonIgnore keeps dateForListing out of Newtonsoft reading and writing, so it is only
        /// ever set in code.
        /// </summary>
        [JsonIgnore]
        public string dateForListing { get; set; }
        #endregion

        #region to add translate on listview    
        public BaseViewModel parentViewModel { get; set; }
        #endregion

        #region to transmit the distance between user and event to detail page
        /// <summary>
        /// Distance is also marked JsonIgnore, so it never comes from the service payload.
        /// </summary>
        [JsonIgnore]
        public double Distance { get; set; }
        #endregion
    }
}

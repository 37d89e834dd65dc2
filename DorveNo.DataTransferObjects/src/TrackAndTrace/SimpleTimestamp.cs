using Newtonsoft.Json;
using System;
using System.Linq;

namespace DorveNo.DataTransferObjects.DTO.TrackAndTrace
{
    /*
     * 
     * From TNT WS
     * 
     * */
    public class SimpleTimestamp
    {
        /// <summary>
        /// Timestamp sent as separate parts; an unset part is zero.
        /// </summary>
        public int year { get; set; }
        public int month { get; set; }
        public int day { get; set; }
        public int hour { get; set; }
        public int minute { get; set; }
        public int second { get; set; }
        public int millisecond { get; set; }

        #region Property added by us
        /// <summary>
        /// Date built from year, month, day, hour, minute, second and millisecond
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Display text filled in by the app, also not ignored when serializing.
        /// </summary>
        public string DateDisplay { get; set; }

        #endregion
    }
}

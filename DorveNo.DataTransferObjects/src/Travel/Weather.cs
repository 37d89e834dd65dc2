/*
 * Holds a weather reading: temperature, icon, precipitation probability, humidity, wind speed,
 * minimum and maximum temperature, and a unit string. TemperatureToString is JsonIgnore, and
 * nothing here fills it from Temperature.
 */
using System;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class Weather
    {
        public float Temperature { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public String TemperatureToString { get; set; }

        public String Icon { get; set; }
        public float PrecipProbability { get; set; }
        public float Humidity { get; set; }
        public float WindSpeed { get; set; }
        public float TempMinimum { get; set; }
        public float TempMaximum { get; set; }
        public String Unit { get; set; }
    }
}

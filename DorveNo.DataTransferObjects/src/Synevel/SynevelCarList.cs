/*
 * Binds the "cs:cars" key, which is not a valid C# name, to the cars list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Synevel
{
    public class SynevelCarList
    {
        [JsonProperty("cs:cars")]
        public List<SynevelCars> cars { get; set; }
    }

}

/*
 * Vehicle model id and description; ParentViewModel is a UI back-reference kept out of JSON.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;

namespace DorveNo.DataTransferObjects.DTO
{
    public class Model
    {
        public string id { get; set; }
        public string description { get; set; }
        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }
    }
}

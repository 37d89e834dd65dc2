/*
 * Describes a destination: country, locality, numeric country id, texts and an IS02 code.
 * ParentViewModel and the Xamarin.Forms FormattedString are marked JsonIgnore, so they stay out of
 * the JSON.
 */
using MobileFabric.Infrastructure.Classes;
using Xamarin.Forms;

namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class DestinationIso
    {
        public string Country {get;set;}
        public string Locality { get; set; }
        public int IdCountry { get; set; }
        public string Description { get; set; }
        public string NewVersionDescription { get; set; }
        public string Title { get; set; }
        public string IS02 { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public FormattedString FormattedString { get; set; }
    }
}

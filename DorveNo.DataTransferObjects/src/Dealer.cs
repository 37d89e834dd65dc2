/*
 * Dealer details for display and selection: contact data, address and a DealerLocation for
 * serialization, plus images, image URLs and a parent view model that are kept out of JSON. Only
 * isFavoriteDealer goes through the base class's SetField; every other property is a plain
 * auto-property.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace DorveNo.DataTransferObjects.DTO
{
    public class Dealer: NotifyPropertyChangedViewModel
    {

        public int DealerId { get; set; }
        public string DealerName { get; set; }
        public string DealerFullName { get; set; }
        public string DealerLastName { get; set; }
        public string DealerFirstName { get; set; }
        public int Language { get; set; }
        public string DealerTitle { get; set; }
        public string DealerEmail { get; set; }
        public string Street { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string PhoneNumber { get; set; }
        public string FaxNumber { get; set; }
        private Boolean _isFavoriteDealer;
        public Boolean isFavoriteDealer { get => _isFavoriteDealer; set => this.SetField(ref _isFavoriteDealer, value); }
        public DealerLocation Location { get; set; }
        [JsonIgnore]
        public ImageSource Logo { get; set; }
        [JsonIgnore]
        public ImageSource Icon { get; set; }
        /// <summary>
        /// The image URLs are also ignored by JSON, so they are null after deserialization until
        /// code sets them.
        /// </summary>
        [JsonIgnore]
        public String ImageUrlLogo { get; set; }
        [JsonIgnore]
        public String ImageUrlIcon { get; set; }
        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }
    }
}

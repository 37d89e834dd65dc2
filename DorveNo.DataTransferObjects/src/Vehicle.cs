/*
 * User vehicle, used both as a JSON payload and as a selectable list item. Identity, plate, model,
 * brand, Tbs, Vip and reference fields are serialized; display strings, type flags, selection
 * state and the parent view model are ignored by JSON. This class's constructor from
 * VehicleToStore and VehicleToStore's reverse constructor convert between the two forms.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class Vehicle: NotifyPropertyChangedViewModel
    {
        public Vehicle()
        {

        }

        /// <summary>
        /// Copies every VehicleToStore property. model, brand and vehicleTypeEntry are shared
        /// references, not clones, and firstInscriptionDate and the UI flags stay at their defaults
        /// because VehicleToStore has no such fields.
        /// </summary>
        public Vehicle(VehicleToStore v)
        {
            this.id = v.Id;
            this.vin = v.vin;
            this.licencePlate = v.licencePlate;
            this.model = v.model;
            this.brand = v.brand;
            this.color = v.color;
            this.vehicleTypeEntry = v.vehicleTypeEntry;
            this.Name = v.Name;
            this.Contract = v.Contract;
            this.Tbs = v.Tbs;
            this.TbsNumber = v.TbsNumber;
            this.TbsPartnerId = v.TbsPartnerId;
            this.Vip = v.Vip;
            this.VipNumber = v.VipNumber;
            this.ReferenceNumber = v.ReferenceNumber;
            this.IsSynevel = v.IsSynevel;
        }

        public int id { get; set; }
        public string vin { get; set; }
        public string licencePlate { get; set; }
        public Model model { get; set; }
        public Brand brand { get; set; }
        public string color { get; set; }
        public VehicleType vehicleTypeEntry { get; set; }
        public SimpleDate firstInscriptionDate { get; set; }

        public bool Tbs { get; set; }
        public string TbsNumber { get; set; }
        public int TbsPartnerId { get; set; }

        public bool Vip { get; set; }
        public string VipNumber { get; set; }

        public string ReferenceNumber { get; set; }

        public bool IsSynevel { get; set; }

        /// <summary>
        /// Friendly name, not sent by the backend
        /// </summary>
        [JsonIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Like Name, ignored by JSON here but serialized on VehicleToStore, so a stored copy keeps
        /// it.
        /// </summary>
        [JsonIgnore]
        public ContractType Contract { get; set; }

        /// <summary>
        /// IsCar, IsMotorbike and IsBicycle are independent booleans; nothing here stops more than
        /// one being true.
        /// </summary>
        [JsonIgnore]
        public Boolean IsCar { get; set; }

        [JsonIgnore]
        public Boolean IsMotorbike { get; set; }

        [JsonIgnore]
        public Boolean IsBicycle { get; set; }

        [JsonIgnore]
        public BaseViewModel ParentViewModel { get; set; }

        [JsonIgnore]
        public string ModelAndColorStr { get; set; }
        [JsonIgnore]
        public string NameAndLicencePlateStr { get; set; }

        [JsonIgnore]
        private Boolean _isSelected;
        [JsonIgnore]
        public Boolean IsSelected { get => _isSelected; set => this.SetField(ref _isSelected, value); }

        private Boolean _isAddVehicle;
        [JsonIgnore]
        public Boolean IsAddVehicle { get => _isAddVehicle; set => this.SetField(ref _isAddVehicle, value); }
    }
}

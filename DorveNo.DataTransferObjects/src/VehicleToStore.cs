/*
 * Storage form of a vehicle that, unlike Vehicle, serializes Name and Contract and has no UI
 * state. Its constructor from Vehicle and Vehicle's constructor from it copy the same fields both
 * ways.
 */
namespace DorveNo.DataTransferObjects.DTO
{
    public class VehicleToStore
    {
        public VehicleToStore()
        {
        }

        /// <summary>
        /// Copies field by field. Vehicle's firstInscriptionDate and all its ignored UI properties
        /// are dropped, model, brand and vehicleTypeEntry stay shared references, and a null
        /// vehicle throws at the first read.
        /// </summary>
        public VehicleToStore(Vehicle v)
        {
            this.Id = v.id;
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
            this.Vip = v.Vip;
            this.VipNumber = v.VipNumber;
            this.ReferenceNumber = v.ReferenceNumber;
            this.IsSynevel = v.IsSynevel;
            this.TbsPartnerId = v.TbsPartnerId;
        }

        public int Id { get; set; }
        public string vin { get; set; }
        public string licencePlate { get; set; }
        public Model model { get; set; }
        public Brand brand { get; set; }
        public string color { get; set; }
        public VehicleType vehicleTypeEntry { get; set; }
        public string Name { get; set; }
        public ContractType Contract { get; set; }

        public bool Tbs { get; set; }
        public string TbsNumber { get; set; }
        public int TbsPartnerId { get; set; }
        public bool Vip { get; set; }
        public string VipNumber { get; set; }

        public string ReferenceNumber { get; set; }

        public bool IsSynevel { get; set; }
    }
}

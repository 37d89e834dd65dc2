/*
 * Models the claims payload. ClaimsRoot holds a list of Claim, and each claim has an id, a
 * first-contact date, one Objects record for the item involved (licence plate, VIN and vehicle
 * data) and a list of Services. Vehicle data nests from Objects into VehicleDetails, PowerTrain
 * and VehicleFaults, and a model reaches its brand through CarModel and CarBrand. A service
 * reaches its driver through ServicePatrol and InterventionDriver. Several members are typed
 * object, so whatever JSON value arrives is kept without conversion, and consumers must check its
 * runtime type.
 */
using System;
using System.Collections.Generic;

namespace DorveNo.DataTransferObjects.DTO.Mulesoft.Claim
{
    public class CarBrand
    {
        public string label { get; set; }
    }

    public class CarModel
    {
        public string label { get; set; }
        public CarBrand CarBrand { get; set; }
    }

    public class Claim
    {
        public string claimId { get; set; }
        /// <summary>
        /// Not nullable, so a claim that arrives without this date holds DateTime.MinValue.
        /// </summary>
        public DateTime firstContactDate { get; set; }
        public Objects objects { get; set; }
        public List<Service> Services { get; set; }
    }

    public class ClaimsRoot
    {
        public List<Claim> Claims { get; set; }
    }

    public class Dimension
    {
        public object height { get; set; }
        public object width { get; set; }
        public object length { get; set; }
    }

    public class InterventionDriver
    {
        public string interventionDriverId { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
    }

    public class Objects
    {
        public string _type { get; set; }
        public object physicalObjectType { get; set; }
        public object weight { get; set; }
        public Dimension dimension { get; set; }
        public string licensePlate { get; set; }
        public string vin { get; set; }
        
        /// <summary>
        /// VehicleDetails, PowerTrain and VehicleFaults are single objects, not lists, so each
        /// Objects record carries at most one fault.
        /// </summary>
        public VehicleDetails VehicleDetails { get; set; }
        public PowerTrain PowerTrain { get; set; }
        public VehicleFaults VehicleFaults { get; set; }
    }

    public class PowerTrain
    {
        public string transmissionType { get; set; }
        public object propulsionType { get; set; }
        public object driveTrainType { get; set; }
    }

    public class Service
    {
        public string _type { get; set; }
        public ServicePatrol servicePatrol { get; set; }
    }

    public class ServicePatrol
    {
        public InterventionDriver interventionDriver { get; set; }
    }

    public class VehicleDetails
    {
        public object lastDateOfInspection { get; set; }
        public string lastServiceMileage { get; set; }
        public object lastDateOfService { get; set; }
        /// <summary>
        /// The make and model text sit beside the CarModel/CarBrand chain, and nothing here keeps
        /// the two in step.
        /// </summary>
        public string make { get; set; }
        public string model { get; set; }
        public CarModel CarModel { get; set; }
    }

    public class VehicleFaults
    {
        public string componentCode { get; set; }
        public string faultCode { get; set; }
        public DateTime faultTimestamp { get; set; }
        public string symptomDescription { get; set; }
        public string OutcomeCode { get; set; }
    }
}

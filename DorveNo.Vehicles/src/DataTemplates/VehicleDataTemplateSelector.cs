/*
 * Chooses the list-item template for each Vehicle from its IsCar, IsMotorbike and IsBicycle flags.
 * MyVehiclesViewModel.loadVehiclesIcon sets these flags from the vehicle type id.
 */
using Xamarin.Forms;
using MobileFabric.Communication.Classes;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Vehicles.DataTemplates
{
    public class VehicleDataTemplateSelector : DataTemplateSelector
    {       
        readonly DataTemplate templateCar;
        readonly DataTemplate templateMotorbike;
        readonly DataTemplate templateBicyle;

        /// <summary>
        /// The three templates are built once and the same instances are returned for every item,
        /// rather than new ones per call.
        /// </summary>
        public VehicleDataTemplateSelector()
        {
            templateCar = new DataTemplate(typeof(VehicleCarTemplate));
            templateMotorbike = new DataTemplate(typeof(VehicleMotorbikeTemplate));
            templateBicyle = new DataTemplate(typeof(VehicleBicycleTemplate));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {           
            var v = item as Vehicle;

            // The flags are tested in this order, so a vehicle with several flags set gets the
            // first match, with car first.
            if (v.IsCar)
            {               
                return templateCar;
            }
            else if (v.IsMotorbike)
            {
                return templateMotorbike;
            }
            else if (v.IsBicycle)
            {
                return templateBicyle;
            }

            // A vehicle with no flag set, for example one whose type id is missing or unknown, is
            // shown with the car template.
            return templateCar;
        }
    }
}

using DorveNo.Common.Converters;
using Xamarin.Forms;

namespace DorveNo.Vehicles.DataTemplates
{
    /// <summary>
    /// Rows of the MyVehicles list, one per vehicle type: the type's listing icon from the
    /// white-label vehicle buttons, the name, the plate and "brand | model | colour".
    /// </summary>
    public class VehicleCarTemplate : ViewCell
    {
        public VehicleCarTemplate()
        {
            View = VehicleRow.Create("carButton");
        }
    }

    public class VehicleMotorbikeTemplate : ViewCell
    {
        public VehicleMotorbikeTemplate()
        {
            View = VehicleRow.Create("motorbikeButton");
        }
    }

    public class VehicleBicycleTemplate : ViewCell
    {
        public VehicleBicycleTemplate()
        {
            View = VehicleRow.Create("bikeButton");
        }
    }

    static class VehicleRow
    {
        /// <summary>
        /// The icon is read through the vehicle's ParentViewModel, which MyVehiclesViewModel sets.
        /// </summary>
        public static View Create(string vehicleButton)
        {
            var icon = new Image { WidthRequest = 40 };
            icon.SetBinding(Image.SourceProperty, "ParentViewModel.ShellViewModel.WhiteLabelSettings.vehicle." + vehicleButton + ".listingIcon", converter: new WhiteLabelImageToImageSourceConverter());
            var name = new Label();
            name.SetBinding(Label.TextProperty, "Name");
            var plate = new Label();
            plate.SetBinding(Label.TextProperty, "licencePlate");
            var detail = new Label();
            detail.SetBinding(Label.TextProperty, "ModelAndColorStr");

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { icon, new StackLayout { Children = { name, plate, detail } } }
            };
        }
    }
}

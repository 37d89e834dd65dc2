/*
 * Code-behind for a XAML-compiled ContentView; its constructor only loads the markup through
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Vehicles.CustomControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehicleSearchCell : ContentView
    {
        public VehicleSearchCell()
        {
            InitializeComponent();
        }
    }
}

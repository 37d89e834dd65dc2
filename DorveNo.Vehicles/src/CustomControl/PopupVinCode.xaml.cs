using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Vehicles.CustomControl
{
    /// <summary>
    /// Help popup of the VIN field, shown in AddVehiclePage's ShowVinPopupGrid; its binding
    /// context is the page's AddVehiclePageViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class PopupVinCode : ContentView
    {
        public PopupVinCode()
        {
            InitializeComponent();
        }
    }
}

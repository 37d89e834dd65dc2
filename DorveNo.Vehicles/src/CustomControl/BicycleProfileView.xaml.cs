using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Vehicles.CustomControl
{
    /// <summary>
    /// Bicycle form of AddVehiclePage (bike type, plate, frame identification, brand, colour); its
    /// binding context is the page's AddVehiclePageViewModel. The Droid class has its own XAML.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class BicycleProfileView : ContentView
    {
        public BicycleProfileView()
        {
            InitializeComponent();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class BicycleProfileViewDroid : ContentView
    {
        public BicycleProfileViewDroid()
        {
            InitializeComponent();
        }
    }
}

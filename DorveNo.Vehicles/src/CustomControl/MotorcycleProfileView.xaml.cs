/*
 * Code-behind for the motorbike form in two variants, a default one and a Droid one, each loading
 * its own XAML and wiring the same handlers. Leaving either the plate entry or the VIN entry asks
 * the AddVehiclePageViewModel bound to the content to check coverage with both current values, and
 * the coverage list gets a highlight effect resolved by name.
 */
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Vehicles.CustomControl
{
    /// <summary>
    /// Motorbike form of AddVehiclePage, wired as CarProfileView (the Droid class over its own XAML).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MotorcycleProfileView : ContentView
    {
        public MotorcycleProfileView()
        {
            InitializeComponent();

            // Either field losing focus checks both together, so the check always uses the latest
            // plate and VIN.
            LicencePlateEntry.Unfocused += LicencePlateEntry_Unfocused;
            VINCodeEntry.Unfocused += VINCodeEntry_Unfocused;
            ListCoverage.Effects.Add(Effect.Resolve("MyEffects.ListViewHighlightEffect"));
        }

        void LicencePlateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // The view model is read from Content's binding context at each focus loss rather than
            // kept in a field.
            var viewModel = Content.BindingContext as AddVehiclePageViewModel;
            viewModel.CheckVehicleCoverage(VINCodeEntry.Text, LicencePlateEntry.Text);
        }

        void VINCodeEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var viewModel = Content.BindingContext as AddVehiclePageViewModel;
            viewModel.CheckVehicleCoverage(VINCodeEntry.Text, LicencePlateEntry.Text);
        }
    }

    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MotorcycleProfileViewDroid : ContentView
    {
        public MotorcycleProfileViewDroid()
        {
            InitializeComponent();

            LicencePlateEntry.Unfocused += LicencePlateEntry_Unfocused;
            VINCodeEntry.Unfocused += VINCodeEntry_Unfocused;
            ListCoverage.Effects.Add(Effect.Resolve("MyEffects.ListViewHighlightEffect"));
        }

        void LicencePlateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var viewModel = Content.BindingContext as AddVehiclePageViewModel;
            viewModel.CheckVehicleCoverage(VINCodeEntry.Text, LicencePlateEntry.Text);
        }

        void VINCodeEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var viewModel = Content.BindingContext as AddVehiclePageViewModel;
            viewModel.CheckVehicleCoverage(VINCodeEntry.Text, LicencePlateEntry.Text);
        }
    }
}

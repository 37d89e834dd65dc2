/*
 * Code-behind for two coverage-entry views, CarProfileView and CarProfileViewDroid, which do the
 * same work. Each builds its XAML, then watches the licence plate and VIN entries. When either
 * field loses focus, the view asks the bound AddVehiclePageViewModel to check coverage, passing
 * the current text of both fields. It also attaches a named highlight effect to the coverage list.
 */
using DorveNo.Common.CustomControls;
using DorveNo.Common.Helpers;
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Vehicles.CustomControl
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class CarProfileView : ContentView
    {
        public CarProfileView()
        {
            InitializeComponent();

            // Handlers are attached after InitializeComponent because the named entries only exist
            // once the XAML is loaded.
            LicencePlateEntry.Unfocused += LicencePlateEntry_Unfocused;
            VINCodeEntry.Unfocused += VINCodeEntry_Unfocused;
            // The effect is looked up by its registered "group.name" identifier, so the string
            // must match the platform-side export.
            ListCoverage.Effects.Add(Effect.Resolve("MyEffects.ListViewHighlightEffect"));
        }

        void LicencePlateEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // The view model is read from the Content's binding context, not from this view's own
            // context.
            var viewModel = Content.BindingContext as AddVehiclePageViewModel;
            // Both current values are sent whichever field lost focus, so the check always sees
            // the plate and the VIN as a pair.
            viewModel.CheckVehicleCoverage(VINCodeEntry.Text, LicencePlateEntry.Text);
        }

        void VINCodeEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var viewModel = Content.BindingContext as AddVehiclePageViewModel;
            viewModel.CheckVehicleCoverage(VINCodeEntry.Text, LicencePlateEntry.Text);
        }
    }

    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class CarProfileViewDroid : ContentView
    {
        public CarProfileViewDroid()
        {
            InitializeComponent();

            // Same wiring as CarProfileView, so a change to one class's handlers usually needs the
            // same change here.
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

/*
 * Scan popup view whose only code sets the selected indicator dot's colour from white-label
 * settings, when the shell view model provides them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Interfaces;

namespace DorveNo.Vehicles.CustomControl
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class PopupScan : ContentView
    {
        public PopupScan()
        {
            InitializeComponent();

            // When the shell view model does not implement IWhiteLabelSettings, the dot keeps the
            // colour set in XAML.
            IWhiteLabelSettings whiteLabelVehicule = MobileFabricApplication.ShellViewModel as IWhiteLabelSettings;
            if (whiteLabelVehicule != null)
            {
                // Color.FromHex parses the configured scanPopupTitelColor string.
                indicatorDotSelected.DotColor = Color.FromHex(whiteLabelVehicule.WhiteLabelSettings.vehicle.scanPopupTitelColor);
            }
        }
    }
}

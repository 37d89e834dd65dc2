/*
 * Loads a tab view from compiled XAML. Only on iOS, and only when the IDisplay dependency service
 * reports isIPhoneX, it adds 20 units of bottom padding and takes its background colour from the
 * white-label settings.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapStatusTabs : ContentView
    {
        public MapStatusTabs(IShellViewModel ShellViewModel)
        {
            //Init
            InitializeComponent();

            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                // The shell view model is cast to IWhiteLabelSettings, and its trackAndTrace
                // backgroundColor must be a hex string that Color.FromHex can parse.
                BackgroundColor = Color.FromHex((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.trackAndTrace.backgroundColor);
                Padding = new Thickness(0, 0, 0, 20);
            }
        }
    }
}

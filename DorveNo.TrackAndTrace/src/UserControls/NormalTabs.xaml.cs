/*
 * Loads a tab view from compiled XAML. Only on iOS, when IDisplay reports isIPhoneX, it adds 20
 * units of bottom padding and leaves the background as the XAML sets it.
 */
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NormalTabs : ContentView
    {
        public NormalTabs()
        {
            //Init
            InitializeComponent();

            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                Padding = new Thickness(0, 0, 0, 20);
            }
        }
    }
}

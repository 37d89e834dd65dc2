/*
 * Creates a tab view from its compiled XAML; the constructor receives a shell view model and calls
 * InitializeComponent.
 */
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapStatusCanceTabs : ContentView
    {
        public MapStatusCanceTabs(IShellViewModel ShellViewModel)
        {
            //Init
            InitializeComponent();
        }
    }
}

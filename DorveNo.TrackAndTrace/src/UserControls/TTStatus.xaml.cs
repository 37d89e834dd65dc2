/*
 * Creates the status view described by its compiled XAML; the constructor only calls
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TTStatus : ContentView
    {

        public TTStatus()
        {
            //Init
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.ConnnectedCar.UserControls
{
	/// <summary>
	/// Reduced tab bar of the connected-car dashboard (no technical info): location and trips.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TabBarViewAG : ContentView
    {
        public TabBarViewAG()
		{
			InitializeComponent();
        }
    }
}

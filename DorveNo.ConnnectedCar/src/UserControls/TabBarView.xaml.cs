using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.ConnnectedCar.UserControls
{
	/// <summary>
	/// Full tab bar of the connected-car dashboard (white label shows technical info): location, trips, engine.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TabBarView : ContentView
    {
        public TabBarView()
		{
			InitializeComponent();
        }
    }
}

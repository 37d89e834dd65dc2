using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.ConnnectedCar.UserControls
{
	/// <summary>
	/// Tab bar of the connected-car dashboard for testers: location, trips, engine and the raw logs.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TesterTabBarView : ContentView
    {
        public TesterTabBarView()
		{
			InitializeComponent();
        }
    }
}

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.ConnnectedCar.UserControls
{
	/// <summary>
	/// Logs tab of the connected-car dashboard: the log types; a tap opens that type's logs. BindingContext is the MainViewModel.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LogsView : ContentView
    {
        public LogsView()
		{
			InitializeComponent();
        }
    }
}

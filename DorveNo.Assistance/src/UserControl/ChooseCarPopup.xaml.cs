using Xamarin.Forms;

namespace DorveNo.Assistance.UserControl
{
    /// <summary>
    /// Vehicle picker shown as the assistance page's popup; it binds to that page's view model.
    /// </summary>
    public partial class ChooseCarPopup : ContentView
    {
        public ChooseCarPopup()
        {
            InitializeComponent();
        }
    }
}

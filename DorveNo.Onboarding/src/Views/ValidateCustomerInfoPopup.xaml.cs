/*
 * Code-behind for a content view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Onboarding.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidateCustomerInfoPopup : ContentView
    {
        public ValidateCustomerInfoPopup()
        {
            // Loads the XAML layout; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

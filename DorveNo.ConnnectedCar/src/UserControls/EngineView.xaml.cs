/*
 * Hosts the engine properties list and clears its selection as soon as a row is picked, so rows
 * never stay highlighted.
 */
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.ConnnectedCar.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.ConnnectedCar.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EngineView : ContentView
    {
        public EngineView()
		{
			InitializeComponent();
            engineProperties.ItemSelected += engineProperties_ItemSelected;
        }

        void engineProperties_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
                return;
            // Setting SelectedItem to null raises ItemSelected again with no selection, and this
            // check makes that second pass do nothing.
            if (((ListView)sender).SelectedItem != null)
            {
                ((ListView)sender).SelectedItem = null;
            }

        }
    }
}

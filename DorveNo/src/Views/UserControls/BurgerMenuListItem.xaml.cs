using Xamarin.Forms;

namespace DorveNo.Views.UserControls
{
    /// <summary>
    /// One entry of the sliding menu; its BindingContext is a SlidingMenuViewModel.MenuItem.
    /// </summary>
    public partial class BurgerMenuListItem : ContentView
    {
        public BurgerMenuListItem()
        {
            InitializeComponent();
        }
    }
}

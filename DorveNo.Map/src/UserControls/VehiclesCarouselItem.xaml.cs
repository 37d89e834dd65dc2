/*
 * Carousel item view whose layout and bindings are loaded from its XAML markup.
 */
using Xamarin.Forms;

namespace DorveNo.Map.UserControls
{
    public partial class VehiclesCarouselItem : ContentView
    {
        public VehiclesCarouselItem()
        {
            InitializeComponent();
        }
    }
}

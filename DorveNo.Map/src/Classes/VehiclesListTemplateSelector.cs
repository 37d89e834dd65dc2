/*
 * Gives every item of a vehicles list the same carousel item template, built once in the
 * constructor.
 */
using Xamarin.Forms;
using DorveNo.Map.UserControls;

namespace DorveNo.Map.Classes
{
    public class VehiclesListTemplateSelector : DataTemplateSelector
    {
        public VehiclesListTemplateSelector()
        {
            template = new DataTemplate(typeof(VehiclesCarouselItem));
        }

        readonly DataTemplate template;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Item and container are ignored.
            return template;
        }

    }
}

/*
 * List cell for dealer search results that refreshes its bindings only when its binding context is
 * a Dealer.
 */
using DorveNo.Common.Converters;
using DorveNo.DataTransferObjects.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.FavoriteDealer.UserControl
{
    public partial class SearchListCell : ViewCell
    {
        public SearchListCell()
        {
            this.InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Null or non-Dealer contexts skip the base call.
            if (!(BindingContext is Dealer))
                return;

            base.OnBindingContextChanged();
        }
    }
}

/*
 * Code-behind for a list cell whose layout comes from its XAML; it only loads that layout and
 * keeps the base binding behavior.
 */
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.TrackAndTrace.UserControls
{
    public partial class ShareListViewCell : ViewCell
    {
        public ShareListViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}

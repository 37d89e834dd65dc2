/*
 * Page that binds to the injected GetCidDosViewModel and attaches a named highlight effect to its
 * list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.TrackAndTrace.ViewModels;

namespace DorveNo.TrackAndTrace.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetCidDos : GenericPage, IView
    {
        public IViewModel ViewModel {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public GetCidDos(GetCidDosViewModel viewModel)
        {
            this.InitializeComponent();
            this.ViewModel = viewModel;
            // This runs after InitializeComponent because ListCiddos is created by the XAML; the
            // effect is looked up by its registered name.
            ListCiddos.Effects.Add(Xamarin.Forms.Effect.Resolve("MyEffects.ListViewHighlightEffect"));
        }
    }
}

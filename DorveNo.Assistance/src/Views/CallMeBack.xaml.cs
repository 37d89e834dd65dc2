/*
 * Page that reports itself to the analytics service as "CallMeBack" and shows the
 * SmartCallViewModel it is given, which it stores as its binding context.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using Xamarin.Forms;

namespace DorveNo.Assistance.Views
{
  public partial class CallMeBack : GenericPage, IView
  {
    public IViewModel ViewModel
    {
      get
      {
        return (IViewModel)BindingContext;
      }
      set
      {
        BindingContext = value;
      }
    }
    public CallMeBack(SmartCallViewModel viewModel)
    {
      DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("CallMeBack", typeof(CallMeBack).AssemblyQualifiedName);
      // Set before InitializeComponent, so the bindings created from XAML find this context at
      // once.
      ViewModel = viewModel;
      InitializeComponent();
    }
  }
}

/*
 * View model for the FlyZen main page that adds no state or behaviour of its own. It only passes
 * the Unity container and shell view model to MyViewModel.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using Xamarin.Forms;
using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;

namespace DorveNo.FlyZen.ViewModel
{
    public class MainPageViewModel : MyViewModel
    {
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            
        }

        
    }
}

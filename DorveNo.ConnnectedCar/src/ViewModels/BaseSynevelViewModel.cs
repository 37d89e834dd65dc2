/*
 * Adds nothing to MyViewModel: its only constructor passes the Unity container and shell view
 * model straight to the base class.
 */
using DorveNo.Common.Classes;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;


namespace DorveNo.ConnnectedCar.ViewModels
{
    public class BaseSynevelViewModel : MyViewModel
    {
        public BaseSynevelViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
        }
    }
}

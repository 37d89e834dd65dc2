/*
 * View model for the feedback page that adds nothing and hands the container and shell view model
 * to its base.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;

namespace DorveNo.UserFeedback.ViewModels
{
    public class MainPageViewModel : MyViewModel
    {
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel) { }
    }
}

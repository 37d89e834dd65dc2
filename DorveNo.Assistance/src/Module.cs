/*
 * Registers the Assistance module: the AppModule base gets the Unity container, and the module
 * sets its title, MainPage as start page, an icon and three default settings ("ToLoad" false, two
 * empty image entries).
 */
using DorveNo.Assistance.ViewModels;
using MobileFabric.Communication.Implementations;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Communication.Interfaces;
using DorveNo.Assistance.Views;

namespace DorveNo.Assistance
{
    public class Module : AppModule
    {
        public Module(IUnityContainer container) : base(container)
        {
            Title = "Assistance";
            StartPage = typeof(MainPage);
            IconSource = "modules_icon.png";
            Settings.Add("ToLoad", false);
            Settings.Add("ImageNotSelected", "");
            Settings.Add("ImageSelected", "");
        }
    }
}

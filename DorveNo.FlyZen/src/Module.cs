/*
 * Registers FlyZen as an app module, with its title, icon and MainPage as start page, plus
 * settings for loading, order and login. The selected and unselected states share one image.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using DorveNo.FlyZen.Views;

namespace DorveNo.FlyZen
{
    public class Module : AppModule
    {
        public Module(IUnityContainer container) : base(container)
        {
            Title = "FlyZen";
            StartPage = typeof(MainPage);
            IconSource = "modules_icon.png";

            Settings.Add("ToLoad", true);
            Settings.Add("Order", 6);
            Settings.Add("NeedToBeLoggedIn", true);
            Settings.Add("ImageSelected", "TouringServicesIcon_yellow.png");
            Settings.Add("ImageNotSelected", "TouringServicesIcon_yellow.png");

        }
    }
}

/*
 * Sets up an AppModule on a Unity container: its constructor gives the module a title, two start
 * page types, an icon and keyed settings.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using DorveNo.ConnnectedCar.ViewModels;
using DorveNo.ConnnectedCar.Views;

namespace DorveNo.ConnnectedCar
{
    public class Module: AppModule
    {
        public Module(IUnityContainer container) : base(container)
        {
            Title = "SYNEVEL";
            StartPage = typeof(MainPage);
            SecondaryStartPage = typeof(SYNEVELLoginPage);
            IconSource = "modules_icon.png";
            this.Settings.Add("ToLoad", true);
            // Both the selected and not-selected image settings name the same file, so the icon
            // looks the same in either state.
            this.Settings.Add("ImageNotSelected", "cmcnavbar.png");
            this.Settings.Add("ImageSelected", "cmcnavbar.png");
            Settings.Add("Order", 15);
            Settings.Add("NeedToBeLoggedIn", true);                                
        }

    }
}

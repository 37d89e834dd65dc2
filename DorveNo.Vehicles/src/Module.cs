/*
 * Registers the vehicles module with the app shell: title, start and secondary pages, icon and
 * settings flags. Once the shell's white-label resources are ready, it also adds the unselected
 * menu icon taken from those resources.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Linq;
using DorveNo.Common.Interfaces;
using DorveNo.Vehicles.Views;

namespace DorveNo.Vehicles
{
    public class Module : AppModule
    {
        private IUnityContainer _container;

        public Module(IUnityContainer container) : base(container)
        {
            _container = container;

            Title = "MyVehiclesMin";
            StartPage = typeof(MyVehicles);
            SecondaryStartPage = typeof(AddVehiclePage);
            IconSource = "modules_icon.png";
            Settings.Add("ToLoad", true);
            Settings.Add("NeedToBeLoggedIn", true);

            IWhiteLabelSettings wlsvm = (container.Resolve<IShellViewModel>() as IWhiteLabelSettings);
            Settings.Add("ImageSelected", "VehiclesIcon_yellow.png");
            Settings.Add("Order", 2);
            // The unselected icon exists only after the white-label settings load, so it is added
            // in this handler rather than in the constructor.
            wlsvm.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        private void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            IWhiteLabelSettings wlsvm = (_container.Resolve<IShellViewModel>() as IWhiteLabelSettings);
            // Title doubles as the key matching this module's menu item, and the x3 icon variant
            // is stored.
            Settings.Add("ImageNotSelected", wlsvm.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == this.Title).icon.x3);
        }
    }
}

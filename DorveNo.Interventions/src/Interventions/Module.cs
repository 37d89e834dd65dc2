/*
 * Registers the interventions feature as an app module. The constructor sets its title, start
 * page, icon and loader settings, then subscribes to the shell's ResourcesReady event. When
 * resources arrive, the handler finds the white-label menu item whose moduleId equals the module
 * title and, if that item has an icon, stores its x3 image as the unselected icon.
 */
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Classes;

namespace DorveNo.Interventions
{
    public class Module : AppModule
    {
        IUnityContainer _container;

        public Module(IUnityContainer container)
			: base(container)
        {
            _container = container;
            this.Title = "Interventions";
            this.StartPage = typeof(Views.MainPage);
            this.IconSource = "modules_icon.png";
            this.Settings.Add("ToLoad", true);
            this.Settings.Add("Order", 1);
            this.Settings.Add("NeedToBeLoggedIn", true);
            // The shell view model is cast to IWhiteLabelSettings only to hook its resource event;
            // the handler resolves it again when it runs.
            IWhiteLabelSettings wlsvm = container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            this.Settings.Add("ImageSelected", "VehiclesIcon_yellow.png");           
            wlsvm.ResourcesReady += ShellViewModel_ResourcesReady;;
           }

        private void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            // The lookup matches on Title, so renaming the module breaks the icon match.
            var menuItem = (_container.Resolve<IShellViewModel>() as IWhiteLabelSettings).WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == this.Title);
            if (menuItem != null)
            {
                if (menuItem.icon != null)
                {
                    this.Settings.Add("ImageNotSelected", menuItem.icon.x3);
                }
            }
        }
    }
}

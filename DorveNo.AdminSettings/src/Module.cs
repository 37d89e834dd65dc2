/*
 * Sets up the "adminSettings" app module, with MainPage as its start page and its menu icon, order
 * and load flag stored in Settings. The constructor subscribes to the shell's ResourcesReady
 * event, and the handler adds the "ImageNotSelected" icon only once white-label resources are
 * available.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Linq;
using DorveNo.AdminSettings.Views;
using DorveNo.Common.Interfaces;

namespace DorveNo.AdminSettings
{
    public class Module : AppModule
    {
        private IUnityContainer _container;

        public Module(IUnityContainer container)
            : base(container)
        {
            _container = container;

            // The shell view model must also implement IWhiteLabelSettings, because the "as" cast
            // gives null otherwise and the subscription below would fail.
            var whiteLabelService = container.Resolve<IShellViewModel>() as IWhiteLabelSettings;

            this.Title = "adminSettings";
            this.StartPage = typeof(MainPage);

            this.IconSource = "modules_icon.png";
            this.Settings.Add("ToLoad", true);
            this.Settings.Add("ImageSelected", "PracticalAdvicesIcon_yellow.png");

            this.Settings.Add("Order", 30);

            whiteLabelService.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        private void ShellViewModel_ResourcesReady(object sender, System.EventArgs e)
        {
            var whiteLabelService = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;

            // Takes the x3 icon of the white-label menu item whose moduleId equals Title
            // ("adminSettings"), so such an item must exist when ResourcesReady fires.
            this.Settings.Add("ImageNotSelected", whiteLabelService.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == this.Title).icon.x3);
        }
    }
}

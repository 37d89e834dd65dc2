/*
 * Registers the Profile module with the app shell by setting its title, MyProfile as the start
 * page, its icon and its initial settings. The constructor resolves the shell view model as
 * white-label settings and subscribes to ResourcesReady. The handler then adds the
 * "ImageNotSelected" setting, taken from the x3 icon of the menu item whose moduleId equals Title
 * ("Profile").
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Linq;
using DorveNo.Common.Classes;
using DorveNo.Profile.Views;
using Xamarin.Forms;

namespace DorveNo.Profile
{
    public class Module : AppModule
    {
        /// <summary>
        /// Kept so the ResourcesReady handler can resolve the shell view model again after the
        /// constructor returns.
        /// </summary>
        private IUnityContainer _container;

        public Module(IUnityContainer container) : base(container)
        {
            _container = container;
            Title = "Profile";
            StartPage = typeof(Views.MyProfile);
            IconSource = "modules_icon.png";
            Settings.Add("ToLoad", false);

            var whiteLabelSettings = container.Resolve<IShellViewModel>() as Common.Interfaces.IWhiteLabelSettings;

            Settings.Add("ImageSelected", "");
            Settings.Add("Order", -1);
            whiteLabelSettings.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        private void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            var whiteLabelSettings = _container.Resolve<IShellViewModel>() as Common.Interfaces.IWhiteLabelSettings;
            Settings.Add("ImageNotSelected", whiteLabelSettings.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == this.Title).icon.x3);
        }
    }
}

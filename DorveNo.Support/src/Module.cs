/*
 * Registers the support screen as a menu module with a fixed order, start page and icons. Once the
 * shell raises ResourcesReady, it finds the white-label menu item whose moduleId equals Title and
 * adds that item's x3 icon as the unselected image.
 */
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Interfaces;
using DorveNo.Support.Views;

namespace DorveNo.Support
{
    /// <summary>
    /// Registers the support request screen as a menu module; Title is the white-label menu item's
    /// moduleId, named like the white-label supportRequest settings of the screen.
    /// </summary>
    public class Module : AppModule
    {
        /// <summary>
        /// Kept so the ResourcesReady handler can resolve the shell again later.
        /// </summary>
        IUnityContainer _container;

        public Module(IUnityContainer container) : base(container)
        {
            _container = container;
            Title = "supportRequest";
            StartPage = typeof(MainPage);
            IconSource = "modules_icon.png";
            Settings.Add("ToLoad", true);
            Settings.Add("Order", 8);
            Settings.Add("ImageSelected", "SupportIcon_yellow.png");

            (container.Resolve<IShellViewModel>() as IWhiteLabelSettings).ResourcesReady += ShellViewModel_ResourcesReady;
        }

        void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            var menuItem = (_container.Resolve<IShellViewModel>() as IWhiteLabelSettings).WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == Title);
            // The ContainsKey check stops a repeated ResourcesReady from adding the key a second
            // time, and the null checks skip menus with no matching item or icon.
            if (menuItem != null && menuItem.icon != null && !Settings.ContainsKey("ImageNotSelected"))
            {
                Settings.Add("ImageNotSelected", menuItem.icon.x3);
            }
        }
    }
}

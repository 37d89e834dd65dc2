/*
 * Registers a module with the shell: the constructor sets its title, start page, icon and load
 * settings, then subscribes to the shell's resources-ready event. When that event fires, the
 * handler finds the white-label menu item whose module id equals the title and, if it has an icon,
 * stores that icon's x3 image as the not-selected image.
 */
using Microsoft.Practices.Unity;
using System.Linq;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.UserFeedback.Views;

namespace DorveNo.UserFeedback
{
    public class Module : MobileFabric.Infrastructure.Classes.AppModule
    {
        IUnityContainer _container;
        public Module(IUnityContainer container) : base(container)
        {
            _container = container;
            Title = "userFeedback";
            StartPage = typeof(MainPage);
            IconSource = "modules_icon.png";
            Settings.Add("ToLoad", true);
            Settings.Add("Order", 51);
            Settings.Add("NeedToBeLoggedIn", true);

            IWhiteLabelSettings shellViewModel = (container.Resolve<MobileFabric.Infrastructure.Interfaces.IShellViewModel>() as IWhiteLabelSettings);

            Settings.Add("ImageSelected", "VehiclesIcon_yellow.png");
            shellViewModel.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        void ShellViewModel_ResourcesReady(object sender, System.EventArgs e)
        {
            // FirstOrDefault gives null when no menu item's moduleId matches Title, and the check
            // below then skips adding the image setting.
            MenuItem moduleMenuItem = (_container.Resolve<MobileFabric.Infrastructure.Interfaces.IShellViewModel>() as IWhiteLabelSettings).WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == Title);
            if (moduleMenuItem != null && moduleMenuItem.icon != null)
            {
                Settings.Add("ImageNotSelected", moduleMenuItem.icon.x3);
            }
        }
    }
}

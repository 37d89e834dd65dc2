/*
 * Registers the accessibility module with the app shell. The constructor sets its title, start
 * page, icon and menu settings. The unselected menu icon is added later, once the shell raises its
 * resources-ready event.
 */
using System;
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;
using DorveNo.Accessibility.Views;
using DorveNo.Common;
using DorveNo.Common.Interfaces;
using MobileFabric.Infrastructure.Interfaces;
using System.Linq;

namespace DorveNo.Accessibility
{
    public class Module : AppModule
    {
        IUnityContainer _container;

        public Module(IUnityContainer container)
            : base(container)
        {
            _container = container;
            Title = "AccessibilityInfoMin";
            StartPage = typeof(MainPage);
            IconSource = "modules_icon.png";

            Settings.Add("ToLoad", true);

            var shellViewModel = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;

            Settings.Add("ImageSelected", "AccessibilityIcon_yellow.png");
            Settings.Add("Order", 7);

            // Subscribing here delays the ImageNotSelected setting until the shell raises
            // ResourcesReady.
            shellViewModel.ResourcesReady += ShellViewModel_ResourcesReady;
        }



        void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            var shellViewModel = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            // The menu entry is matched by comparing its moduleId with Title, so the title set in
            // the constructor must equal the id used in the white-label menu items.
            Settings.Add("ImageNotSelected", shellViewModel.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == this.Title).icon.x3);
        }
    }
}

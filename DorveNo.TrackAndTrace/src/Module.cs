/*
 * Registers the track-and-trace module with the app shell. The constructor sets its title, two
 * start page types, icon and settings, then subscribes to the shell view model's ResourcesReady
 * event. The ImageNotSelected setting is added only once that event fires, taken from the
 * white-label menu entry that matches the module.
 */
using System;
using System.Linq;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.TrackAndTrace.Views;

namespace DorveNo.TrackAndTrace
{
    public class Module : AppModule
    {
        IUnityContainer _container;
        public Module(IUnityContainer container) : base(container)
        {
            _container = container;
            Title = "enterIncidentID";
            StartPage = typeof(MainTabbedPage);
            SecondaryStartPage = typeof(GetCidDos);
            IconSource = "modules_icon.png";
            Settings.Add("ToLoad", true);
            Settings.Add("NeedToBeLoggedIn", true);

            var shellViewModelWL = container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            Settings.Add("ImageSelected", "VehiclesIcon_yellow.png");
            Settings.Add("Order", 25);
            shellViewModelWL.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            var shellViewModelWL = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            // Picks the first white-label menu item whose moduleId equals Title and stores that
            // item's x3 icon.
            Settings.Add("ImageNotSelected", shellViewModelWL.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == Title).icon.x3);
        }
    }
}

using System;
using System.Linq;
using DorveNo.Common.Interfaces;
using DorveNo.Map.Views;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;

namespace DorveNo.Map
{
    /// <summary>
    /// Home module: the map from which assistance is asked. The sliding menu recognises it by
    /// the title "Homepage".
    /// </summary>
    public class Module : AppModule
    {
        IUnityContainer _container;

        public Module(IUnityContainer container)
            : base(container)
        {
            _container = container;
            Title = "Homepage";
            StartPage = typeof(MainPage);
            IconSource = "modules_icon.png";
            Settings.Add("ToLoad", true);

            var shellViewModel = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;

            Settings.Add("ImageSelected", "");
            Settings.Add("Order", 1);

            shellViewModel.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        /// <summary>
        /// The menu icon comes from the white-label menu item whose moduleId is this Title.
        /// </summary>
        void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            var shellViewModel = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            Settings.Add("ImageNotSelected", shellViewModel.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == this.Title).icon.x3);
        }
    }
}

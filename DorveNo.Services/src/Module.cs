/*
 * Registers the touring-services module with the app: it sets its title, start page, icon and a
 * few fixed settings. It also subscribes to the shell's ResourcesReady event. When that event
 * fires, it adds the unselected menu icon taken from the white-label menu data. The shell view
 * model is resolved as IWhiteLabelSettings both in the constructor and in the handler.
 */
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Interfaces;
using DorveNo.Services.Views;

namespace DorveNo.Services
{
    /// <summary>
    /// Defines a module which is added to a MobileFabric app.
    /// </summary>
    public class Module : AppModule
    {
        private IUnityContainer _container;
        /// <summary>
        /// Initializes a new instance of the <see cref="Module"/> class.
        /// </summary>
        public Module(IUnityContainer container) : base(container)
        {
            _container = container;
            // Title is also the key matched against each menu item's moduleId when the unselected
            // icon is looked up, so renaming it changes which menu entry supplies that icon.
            this.Title = "TouringServicesMin";
            this.StartPage = typeof(MainPage);
            this.IconSource = "modules_icon.png";
            this.Settings.Add("ToLoad", true);

            IWhiteLabelSettings whiteLabelSettings = container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            this.Settings.Add("ImageSelected", "TouringServicesIcon_yellow.png");
            this.Settings.Add("Order", 4);
            // The unselected icon comes from the white-label menu data, so it is added in this
            // handler when resources are ready, not here with the other fixed settings.
            whiteLabelSettings.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        private void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            IWhiteLabelSettings whiteLabelSettings = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            this.Settings.Add("ImageNotSelected", whiteLabelSettings.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == this.Title).icon.x3);
        }
    }
}

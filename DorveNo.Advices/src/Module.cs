/*
 * Registers the practical advice module with the shell by setting its title, start page, icon and
 * menu settings in the constructor. It also subscribes to the shell's ResourcesReady event, and
 * the handler adds the unselected menu image from the white-label settings. Because of this,
 * "ImageNotSelected" is only present in Settings after that event has fired.
 */
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using Xamarin.Forms;
using DorveNo.Common.Interfaces;
using DorveNo.Advices.Views;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;

namespace DorveNo.Advices
{
    public class Module : AppModule
    {
        private IUnityContainer _container;
		/// <summary>
		/// Initializes a new instance of the <see cref="Module"/> class.
		/// </summary>
		/// <param name="container">The DependencyInjection Container.</param>
		public Module(IUnityContainer container)
			: base(container)
		{
           _container = container;
           // The shell view model is reached through the container and used through its
           // IWhiteLabelSettings interface.
           var whiteLabel = (_container.Resolve<IShellViewModel>() as IWhiteLabelSettings);
            Title = "practicalAdviceMin";
            StartPage = typeof(MainPage);
            IconSource = "modules_icon.png";

            Settings.Add("ToLoad", true);
            Settings.Add("ImageSelected", "PracticalAdvicesIcon_yellow.png");
            Settings.Add("Order", 3);
            whiteLabel.ResourcesReady += ShellViewModel_ResourcesReady;
        }

        private void ShellViewModel_ResourcesReady(object sender, EventArgs e)
        {
            var whiteLabel = (_container.Resolve<IShellViewModel>() as IWhiteLabelSettings);
            // Finds the white-label menu item whose moduleId equals Title ("practicalAdviceMin")
            // and takes its x3 icon path.
            Settings.Add("ImageNotSelected", whiteLabel.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == Title).icon.x3);
        }
    }
}

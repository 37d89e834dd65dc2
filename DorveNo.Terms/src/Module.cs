/*
 * Describes the terms module to the host (title, start page, icon and settings), then adds the
 * unselected menu icon once the shell's white-label resources are ready.
 */
using Microsoft.Practices.Unity;
using System;
using System.Linq;
using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Terms.Views;
using MobileFabric.Infrastructure.Interfaces;

namespace DorveNo.Terms
{
	public class Module : AppModule
	{
		#region Private
		IUnityContainer _container;
		#endregion

		#region Constructor

		public Module(IUnityContainer container) : base(container)
		{
			_container = container;

			// Title is also the key matched against each menu item's moduleId when the unselected
			// icon is looked up.
			Title = "TermsAndConditions";
			StartPage = typeof(MainPage);
			IconSource = "modules_icon.png";

			Settings.Add("ToLoad", false);

			var ssettings = container.Resolve<IShellViewModel>() as IWhiteLabelSettings;

			Settings.Add("ImageSelected", "TermsIcon_yellow.png");
			// The unselected icon comes from white-label settings, so it is only read after
			// ResourcesReady fires.
			ssettings.ResourcesReady += ShellViewModel_ResourcesReady;
		}
		#endregion

		#region Events
		private void ShellViewModel_ResourcesReady(object sender, EventArgs e)
		{
			var ssettings = _container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
			Settings.Add("ImageNotSelected", ssettings.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == Title).icon.x3);
		}
		#endregion
	}
}

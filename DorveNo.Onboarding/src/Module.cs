/*
 * Configures the onboarding module with its title, its icon, its first and second start pages, and
 * its default settings entries.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using DorveNo.Onboarding.ViewModels;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Onboarding.Views;


namespace DorveNo.Onboarding
{
    public class Module : AppModule
    {
        public Module(IUnityContainer container) : base(container)
        {
            Title = "Onboarding";
            StartPage = typeof(LanguagePage);
			SecondaryStartPage = typeof(Login);
            IconSource = "modules_icon.png";


			Settings.Add("ToLoad", false);
			Settings.Add("ImageNotSelected", "");
			Settings.Add("ImageSelected", "");

			// The third and fourth start pages have no property of their own, so they are stored
			// as Type values in Settings under these keys.
			Settings.Add("TertiaryStartPage", typeof(MandatoryUpdate));

            Settings.Add("FourthStartPage", typeof(AppInactive));

		}
    }
}

using DorveNo.MyApps.ViewModels;
using Xamarin.Forms;
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;

namespace DorveNo.MyApps
{
    /// <summary>
    /// Registers the companion-apps screen as a module of the shell, with MainPage as its entry
    /// page.
    /// </summary>
    public class Module : AppModule
    {
        #region Constructors

        public Module(IUnityContainer container) : base(container)
        {
            Title = "MyApps";
            StartPage = typeof(Views.MainPage);

            IconSource = "modules_icon.png";
            // The settings keys are created here with default values; the empty image names are left
            // for the shell to interpret. Order 5 lists it after Home: the menu marks its first entry
            // as the page shown, and a tap on the marked entry opens nothing.
            Settings.Add("ToLoad", false);
            Settings.Add("ImageNotSelected", "");
            Settings.Add("ImageSelected", "");

            Settings.Add("Order", 5);
        }

        #endregion
    }
}

/*
 * Registers the call feature as an app module: the constructor sets its title, MainPage as the
 * start page, an icon file and three settings entries, with ToLoad switched off.
 */
using DorveNo.Call.Views;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;

namespace DorveNo.Call
{
    public class Module : AppModule
    {
        public Module(IUnityContainer container)
            : base(container)
        {
            this.Title = "Call";
            this.StartPage = typeof(MainPage);
            this.IconSource = "modules_icon.png";
            this.Settings.Add("ToLoad", false);
            this.Settings.Add("ImageNotSelected", "");
            this.Settings.Add("ImageSelected", "");
        }

    }
}

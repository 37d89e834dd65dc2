/*
 * Registers the favorite-dealer module with the host framework: the Unity container goes to the
 * base class, and the constructor sets the title, the start page, the icon and settings for
 * loading, navbar images, order and login.
 */
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;
using DorveNo.FavoriteDealer.Views;

namespace DorveNo.FavoriteDealer
{
    public class Module : AppModule
    {
        public Module(IUnityContainer container) : base(container)
        {
            Title = "favoriteDealer";
            StartPage = typeof(MainPage);
			IconSource = "modules_icon.png";
            Settings.Add("ToLoad", true);
			Settings.Add("ImageNotSelected", "cmcnavbar.png");
			Settings.Add("ImageSelected", "cmcnavbar.png");
            Settings.Add("Order", 16);
            Settings.Add("NeedToBeLoggedIn", true);
        }
    }
}

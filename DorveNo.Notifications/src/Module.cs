/*
 * Sets up the notifications module with a title, a start page type and an icon, and adds three
 * named settings entries.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Notifications.ViewModels;

namespace DorveNo.Notifications
{
    public class Module : AppModule
    {
        public Module(IUnityContainer container) : base(container)
        {
            this.Title = "NotificationsList";
            this.StartPage = typeof(Views.NotificationsList);
            IconSource = "modules_icon.png";

            Settings.Add("ToLoad", true);
            Settings.Add("ImageSelected", "NotificationsIcon_yellow.png");
            Settings.Add("NeedToBeLoggedIn", true);
        }
    }
}

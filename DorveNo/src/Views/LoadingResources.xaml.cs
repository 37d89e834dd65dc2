/*
 * Full-screen page used as the root while branding resources load. It hides the navigation bar and
 * picks the splash image by platform: on iOS, "Default-375w-812h" for iPhone X and "Default"
 * otherwise; on other platforms, "splash.png".
 */
using DorveNo.Common.Classes;
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Views
{
    public partial class LoadingResources : ContentPage
    {
        public LoadingResources()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.OS == TargetPlatform.iOS)
            {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    MyImage.Source = ImageSource.FromFile("Default-375w-812h");
                }
                else
                {
                    MyImage.Source = ImageSource.FromFile("Default");
                }
            }
            else
            {
                MyImage.Source = ImageSource.FromFile("splash.png");
            }
        }
    }
}

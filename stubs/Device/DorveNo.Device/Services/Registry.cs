// Stands in for the phone head's [assembly: Dependency] registrations of the app's platform services.
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using MobileFabric.UI.Services;
using TK.CustomMap.Api;
using Xamarin.Forms;

namespace DorveNo.Phone.Services
{
    static class Registry
    {
        internal static void RegisterAll()
        {
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<IDisplay, Display>();
            DependencyService.Register<IScreenSizeService, Display>();
            DependencyService.Register<IPlatformSpecificUtils, PlatformUtils>();
            DependencyService.Register<IManageApp, ManageApp>();
            DependencyService.Register<IGoogleAnalyticsService, Analytics>();
            DependencyService.Register<IResizeImage, Media>();
            DependencyService.Register<IVideoUtils, Media>();
            DependencyService.Register<IShareService, Media>();
            DependencyService.Register<IMaps, Maps>();
            DependencyService.Register<INativePlacesApi, Maps>();
            DependencyService.Register<IGoogleSigninService, GoogleSignIn>();
            DependencyService.Register<IAppleSignInService, AppleSignIn>();
            DependencyService.Register<IBiometricServices, Biometrics>();
            // Geocoding is set up by its Init rather than registered here.
            // TKNativePlacesApi.Instance therefore becomes Geocoding, while DependencyService
            // still gives Maps for INativePlacesApi.
            Geocoding.Init();
        }
    }
}

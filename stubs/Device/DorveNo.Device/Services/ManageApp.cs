// Stands in for the phone's IManageApp (other apps and the store): no other app is installed; each launch or store
// request is recorded and counts as opened. The OS is a current one.
using DorveNo.Common.Services;

namespace DorveNo.Phone.Services
{
    public sealed class ManageApp : IManageApp
    {
        public bool IsInstalledVersionOSValid() => true;
        public bool IsAppInstalled(string appName) => false;
        public bool IsAppInstalledByPackage(string packageName) => false;
        public bool LoadOtherAppByPackage(string packageName) => Open("app package " + packageName);
        public bool LoadOtherApp(string appName) => Open("app " + appName);
        public bool LoadStore(string appName) => Open("store " + appName);
        public bool LoadStoreByUrl(string url) => Open("store url " + url);
        public bool LoadStoreByPackage(string packageName) => Open("store package " + packageName);
        public bool LoadStoreReview(string appId, string appName) => Open("store review " + appId + " " + appName);
        public bool IsIOSVersionMoreOrEqualsTo9() => true;

        static bool Open(string what)
        {
            Asked.Record("open " + what);
            return true;
        }
    }
}

// Stands in for the phone's IManageApp (other apps and the store): the apps installed are those the setting
// DORVENO_INSTALLED_APPS names (app names, URL schemes or packages, comma-separated; none by default); each launch or
// store request is recorded and counts as opened. The OS is a current one.
using System;
using System.Linq;
using DorveNo.Common.Services;

namespace DorveNo.Phone.Services
{
    public sealed class ManageApp : IManageApp
    {
        public bool IsInstalledVersionOSValid() => true;
        public bool IsAppInstalled(string appName) => Installed(appName);
        public bool IsAppInstalledByPackage(string packageName) => Installed(packageName);
        public bool LoadOtherAppByPackage(string packageName) => Open("app package " + packageName);
        public bool LoadOtherApp(string appName) => Open("app " + appName);
        public bool LoadStore(string appName) => Open("store " + appName);
        public bool LoadStoreByUrl(string url) => Open("store url " + url);
        public bool LoadStoreByPackage(string packageName) => Open("store package " + packageName);
        public bool LoadStoreReview(string appId, string appName) => Open("store review " + appId + " " + appName);
        public bool IsIOSVersionMoreOrEqualsTo9() => true;

        static bool Installed(string name) => Asked.Setting("DORVENO_INSTALLED_APPS", "")
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Contains(name);

        static bool Open(string what)
        {
            Asked.Record("open " + what);
            return true;
        }
    }
}

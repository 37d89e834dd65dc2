/*
 * Platform contract for OS version checks, finding and opening other apps, and opening store or
 * review pages; every member returns a bool.
 */
namespace DorveNo.Common.Services
{
	public interface IManageApp
	{
		bool IsInstalledVersionOSValid();
		bool IsAppInstalled(string appName);
		bool IsAppInstalledByPackage(string packageName);
		bool LoadOtherAppByPackage(string packageName);
		bool LoadOtherApp(string appName);
		bool LoadStore(string appName);
		bool LoadStoreByUrl(string url);
		bool LoadStoreByPackage(string packageName);
		bool LoadStoreReview(string appId, string appName);
		bool IsIOSVersionMoreOrEqualsTo9();
	}
}

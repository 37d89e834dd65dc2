/*
 * Apple sign-in contract; Callback takes an incoming URL and reports a bool.
 */
using System.Threading.Tasks;using Xamarin.AppleSignIn;

namespace DorveNo.Common.Interfaces
{
	public interface IAppleSignInService
	{
		bool Callback(string url);

		Task<AppleAccount> SignInAsync();
	}
}

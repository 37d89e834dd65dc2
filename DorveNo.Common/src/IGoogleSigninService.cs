/*
 * Contract for Google sign-in and sign-out, and for reading the account's id and tokens.
 */
using System;namespace DorveNo.Common.Interfaces
{
	public interface IGoogleSigninService
	{
		void GoogleSignin();
		void GoogleSignout();

		string GetGoogleId();

		string GetIDToken();
		string GetAccessToken();
		event EventHandler UserIsLoaded;
	}
}

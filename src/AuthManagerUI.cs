/*
 * Declares a sign-in UI contract: starting and ending Facebook and Google sessions, a display
 * check, message dialogs and a result callback.
 */
using System;
namespace CalsaBex
{
	public interface AuthManagerUI
	{
		void setAuthCompletedCallback(Action<AuthenticationResult> authCompletedCallback);
		bool canBeDisplayed();
		void startFacebookAuthentication();
		void deauthenticateFacebook();
		void startGoogleAuthentication();
		void deauthenticateGoogle();
		void showMessage(string title, string message);
	}
}

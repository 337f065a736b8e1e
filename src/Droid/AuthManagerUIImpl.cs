/*
 * Bridges the shared AuthManagerUI contract to native Facebook and Google sign-in on Android and
 * reports every outcome through one stored callback as an AuthenticationResult. The constructor
 * hooks the Google handlers into MainActivity.Instance. MainActivity starts the Google sign-in
 * activity and later forwards its result or connection failure back here. Facebook login registers
 * this object with the activity's callback manager, so OnSuccess, OnCancel and OnError arrive
 * here. OnSuccess then issues a Graph "me" request whose reply lands in OnCompleted.
 * setAuthCompletedCallback must be called before a login starts, because every result path invokes
 * the stored callback directly.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Org.Json;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace CalsaBex.Droid
{
	public class AuthManagerUIImpl : Java.Lang.Object, AuthManagerUI, IFacebookCallback, GraphRequest.IGraphJSONObjectCallback
	{
		/// <summary>
		/// Assigned by setAuthCompletedCallback and called from every success, cancel and error
		/// path of both providers.
		/// </summary>
		Action<AuthenticationResult> authCompletedCallback;

		/// <summary>
		/// Overwrites whatever handlers MainActivity held, so the most recently constructed
		/// instance is the one that receives Google results.
		/// </summary>
		public AuthManagerUIImpl() {
			MainActivity.Instance.onGoogleSignInResultAction = googleSignInCompleted;
			MainActivity.Instance.onGoogleConnectionFailedAction = googleSignInConnectionFailed;
		}

		public bool canBeDisplayed() {
			return true;
		}

		public void setAuthCompletedCallback (Action<AuthenticationResult> authCompletedCallback)
		{
			this.authCompletedCallback = authCompletedCallback;
		}

		public void startFacebookAuthentication() {
			nativeFacebookLogin ();
		}

		public void deauthenticateFacebook() {
			nativeFacebookLogout ();
		}

		public void startGoogleAuthentication() {
			nativeGoogleLogin ();
		}

		public void deauthenticateGoogle() {
			nativeGoogleLogout ();
		}

		public void showMessage (string title, string message)
		{
			var alert = new Android.App.AlertDialog.Builder (MainActivity.Instance);
			alert.SetTitle (title);
			alert.SetMessage (message);
			// The handler does nothing itself; pressing the positive button dismisses the dialog.
			alert.SetPositiveButton ("OK", (senderAlert, args) =>
				{
					return;
				});
			alert.Create ().Show ();
		}

		private void nativeFacebookLogin() {
			LoginManager manager = LoginManager.Instance;
			// Registering on each login ties the Facebook result, delivered through MainActivity's
			// callback manager, to this instance's OnSuccess, OnCancel and OnError. The email
			// permission is what lets OnCompleted find an email field.
			manager.RegisterCallback (MainActivity.Instance.facebookCallbackManager, this);
			manager.LogInWithReadPermissions (MainActivity.Instance, new string[] {
				"public_profile",
				"email"
			});
		}

		private void nativeFacebookLogout() {
			Console.WriteLine ("AuthManagerUIImpl: nativeFacebookLogout Start");
			LoginManager.Instance.LogOut ();
			Console.WriteLine ("AuthManagerUIImpl: nativeFacebookLogout End");
		}

		public void OnError (FacebookException ex)
		{
			Console.WriteLine ("Facebook login error: " + ex.ToString ());
			// Network failures are matched by substring in the upper-cased message, so
			// "connection_failure: timeout" becomes "CONNECTION_FAILURE: TIMEOUT" and is reported
			// with the shared no-internet message. Any other message is passed through unchanged,
			// and a null message falls back to the exception's ToString.
			if (ex.Message != null) {
				string exMsg = ex.Message.ToUpper ();
				if (exMsg.Contains ("CONNECTION_FAILURE") ||
				    exMsg.Contains ("NAME_NOT_RESOLVED") ||
					exMsg.Contains ("INTERNET_DISCONNECTED")) {
					authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.FACEBOOK, AuthenticationResult.ERROR_INTERNET_DISCONNECTED_MSG));
				} else {
					authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.FACEBOOK, ex.Message));
				}
			} else {
				authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.FACEBOOK, ex.ToString ()));
			}
		}

		public void OnCancel ()
		{
			// The trailing true is passed only on user cancellations, here and on the matching
			// Google path.
			authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.FACEBOOK, "Login cancelled by user", true));
		}

		/// <summary>
		/// The login result object is not read; the profile is fetched with the current access
		/// token instead. The fields parameter limits the reply to id, name and email. ExecuteAsync
		/// returns at once, and OnCompleted receives the reply.
		/// </summary>
		public void OnSuccess (Java.Lang.Object result)
		{
			Android.OS.Bundle parameters = new Android.OS.Bundle();
			parameters.PutString("fields", "id,name,email");

			GraphRequest request = GraphRequest.NewMeRequest (AccessToken.CurrentAccessToken, this);
			request.Parameters = parameters;
			request.ExecuteAsync ();
		}

		public void OnCompleted (JSONObject responseData, GraphResponse response)
		{
			if (response.Error != null) {
				Console.WriteLine ("Could not retrieve user data from facebook:" + response.Error);
				authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.FACEBOOK, "Could not retrieve user data from facebook:" + response.Error.ToString ()));
			} else {
				string id = responseData.GetString ("id");
				string name = responseData.GetString ("name");
				// An account that returns no email is reported as a failure rather than a success,
				// and the message suggests Google sign-in instead.
				if (responseData.Has ("email")) {
					string email = responseData.GetString ("email");
					authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.FACEBOOK, id, name, email));
				} else {
					authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.FACEBOOK, "Could not retrieve data from facebook try Login via Google"));
				}
			}
		}

		private void nativeGoogleLogin() {
			// The sign-in activity's result comes back through MainActivity under
			// SIGNIN_RESULTCODE and reaches googleSignInCompleted via the action set in the
			// constructor.
			Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent (MainActivity.Instance.googleApi);
			MainActivity.Instance.StartActivityForResult (signInIntent, MainActivity.SIGNIN_RESULTCODE);
		}

		private void nativeGoogleLogout() {
			// SignOut on the shared googleApi client can raise IllegalStateException. That
			// exception is logged and swallowed, so logout does not throw for it.
			try {
				Console.WriteLine ("NativeGoogleLogout");
				Auth.GoogleSignInApi.SignOut (MainActivity.Instance.googleApi);
			} catch (Java.Lang.IllegalStateException ex) {
				Console.WriteLine ("NativeGoogleLogout error: " + ex);
			}
		}

		private void googleSignInConnectionFailed(ConnectionResult result) {
			Console.WriteLine ("Google login error: " + result);
			authCompletedCallback(new AuthenticationResult(AuthenticationResult.AuthenticationType.GOOGLE, result.ToString()));
		}

		void googleSignInCompleted(GoogleSignInResult result) {
			// Status code 12501 is checked before the generic failure branch. While online it is
			// reported as a user cancel with the flag set; while offline it gets the no-internet
			// message.
			if (result.Status.StatusCode == 12501) {
				if (MainActivity.Instance.isOnline ()) {
					authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.GOOGLE, "Login cancelled by user", true));
				} else {
					authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.GOOGLE, AuthenticationResult.ERROR_INTERNET_DISCONNECTED_MSG));
				}
			} else if (!result.IsSuccess) {
				string msg = "";
				if (result.Status != null) {
					// For example, code 5 with message "abc" yields "Could not login to Google,
					// Code 5 abc".
					msg = "Code " + result.Status.StatusCode + " " + result.Status.StatusMessage;
				}
				Console.WriteLine ("Could not login to Google, " + msg);
				authCompletedCallback (new AuthenticationResult (AuthenticationResult.AuthenticationType.GOOGLE, "Could not login to Google, " + msg));
			} else {
				// On success the account's Id, DisplayName and Email feed the same four-argument
				// result that Facebook uses.
				string id = result.SignInAccount.Id;
				string name = result.SignInAccount.DisplayName;
				string email = result.SignInAccount.Email;
				authCompletedCallback(new AuthenticationResult(AuthenticationResult.AuthenticationType.GOOGLE, id, name, email));
			}
		}
	}
}

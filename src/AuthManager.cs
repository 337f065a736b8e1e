/*
 * Signs the user in to the app's server through Facebook, Google or a login and password, signs
 * them out, and keeps the result in the static Settings. For Facebook and Google, the UI given to
 * setUserInterface does the provider sign-in and reports to onAuthenticationCompleted, which then
 * sends the provider identity to the server. A completed server answer is JSON with an "error"
 * flag; it updates and saves Settings, then invokes one of the four constructor callbacks, each of
 * which may be null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Json;
using System.Threading.Tasks;

namespace CalsaBex
{	
	public class AuthManager
	{
		private Action loginSuccessAction;
		private Action<string> loginFailedAction;
		private Action logoutSuccessAction;
		private Action<string> logoutFailedAction;

		private AuthManagerUI authUI;

		/// <summary>
		/// Non-null only while a native login is pending; it blocks a second native login and is
		/// what cancelNativeLogin cancels.
		/// </summary>
		private System.Threading.CancellationTokenSource nativeLoginCancellationSrc;

		// Counts the site logins started by every AuthManager, so that a cancelled login can tell
		// whether a newer one has started since.
		private static int loginsStarted;

		public AuthManager (Action loginSuccessAction,
			                Action<string> loginFailedAction,
			                Action logoutSuccessAction,
			                Action<string> logoutFailedAction)
		{			
			this.loginSuccessAction = loginSuccessAction;
			this.loginFailedAction = loginFailedAction;
			this.logoutSuccessAction = logoutSuccessAction;
			this.logoutFailedAction = logoutFailedAction;
		}

		/// <summary>
		/// Hooks onAuthenticationCompleted to the UI; with null, the provider login, logout and
		/// message calls do nothing.
		/// </summary>
		public void setUserInterface(AuthManagerUI authUI)
		{
			this.authUI = authUI;
			if (authUI != null) {
				authUI.setAuthCompletedCallback (onAuthenticationCompleted);
			}
		}


		public void loginToFacebook()
		{
			if (authUI == null) {
				return;
			}

			authUI.startFacebookAuthentication ();
		}

		private void logOutFromFacebook()
		{
			if (this.authUI == null) {
				return;
			}

			this.authUI.deauthenticateFacebook ();
		}


		public void loginToGoogle()
		{			
			if (authUI == null) {
				return;
			}

			authUI.startGoogleAuthentication ();
		}

		private void logOutFromGoogle()
		{			
			if (this.authUI == null) {
				return;
			}

			this.authUI.deauthenticateGoogle ();
		}


		/// <summary>
		/// An error is logged, shown unless the user cancelled, and passed to loginFailedAction,
		/// with Settings untouched. Success stores the provider's user ID as loginId and starts the
		/// server login; any other type is only logged and no callback runs.
		/// </summary>
		private void onAuthenticationCompleted(AuthenticationResult result)
		{
			if (result.hasError ()) {

				Console.WriteLine (
					"Authentication error: " +
					"Type: " + result.getType() + " " + 
					"error: " + result.getErrorString());
				
				if (!result.wasCancelledByUser ()) {
					//call native ui to show toast or alert
					this.showMessage (
						"PriviTro login error",
						result.getErrorString ()
					);
				}

				if (loginFailedAction != null) {
					loginFailedAction.Invoke (result.getErrorString ());
				}

				return;
			}
				
			switch (result.getType ()) {
				case AuthenticationResult.AuthenticationType.FACEBOOK:
					Settings.loginId = result.getUserID ();
					loginToPrivitro (Settings.LoginTypes.Facebook, Settings.loginId, result.getUserName (), result.getUserEmail ());
					break;

				case AuthenticationResult.AuthenticationType.GOOGLE:
					Settings.loginId = result.getUserID ();
					loginToPrivitro (Settings.LoginTypes.Google, Settings.loginId, result.getUserName (), result.getUserEmail ());
					break;

				default:
					Console.WriteLine ("[AuthManager] Unsupported authentication type: " + result.getType ());
					break;
			}
		}


		/// <summary>
		/// Has no cancellation check, but bumping loginsStarted still stops an earlier cancelled
		/// native login from clearing this login's data. loginType is stored only on success.
		/// </summary>
		private async void loginToPrivitro (String authType, String userID, String userName, String userEmail)
		{
			String urlLogin = Settings.getURLLogin (Settings.tempKey, userEmail, userName, authType, userID);
			loginsStarted++;

			JsonValue results = await Task.Run (() => {
				return Settings.GetResults (urlLogin);
			});

			var error = (bool)results ["error"];
			if (!error) {
				Settings.loginType = authType;
				onPrivitroLoginSuccess (userEmail);
				onPrivitroLoginSuccessSetName((string)results["name"]);
			} else {
				String reason = "";
				if(results.ContainsKey("reason")) { 
					reason = (string) results["reason"];			
				}
				this.onPrivitroLoginFailed (reason);
			}
		}


		/// <summary>
		/// A second call while one is pending fails at once through loginFailedAction. loginType is
		/// set to Native before the request and stays so if the server rejects it.
		/// </summary>
		public async void loginToPrivitroNative (String userLogin, String userPassword)
		{
			if (nativeLoginCancellationSrc != null) {
				Console.WriteLine ("Native login task is already in progress");
				if (loginFailedAction != null) {
					loginFailedAction.Invoke ("Login task already in progress");
				}
				return;
			}

			Settings.loginType = Settings.LoginTypes.Native;

			nativeLoginCancellationSrc = new System.Threading.CancellationTokenSource ();
			// Kept locally because cancelNativeLogin nulls the field, and a newer login may
			// replace it, before the await resumes.
			var localCancellation = nativeLoginCancellationSrc;
			// Example: with 2 logins started this one is 3; if it is cancelled and another login
			// makes the counter 4, the check below sees 3 ≠ 4 and keeps the newer data.
			var loginNumber = ++loginsStarted;

			JsonValue results = await Task.Run<JsonValue> (() => {
				return Settings.GetResults (Settings.getURLLoginNative (Settings.tempKey, userLogin, userPassword));
			});
				
			var error = (bool)results ["error"];
			string reason = "";
			if(error && results.ContainsKey("reason")) { 
				reason = (string) results["reason"];			
			}

			// A cancelled login drops the server's answer and invokes no callback. It clears all
			// login data, unless a newer login has started since and owns that data.
			if(localCancellation.Token.IsCancellationRequested) {
				if (loginNumber == loginsStarted) {
					this.resetLoginData ();
				}
				return;
			}

			nativeLoginCancellationSrc = null;

			if (!error) {
				onPrivitroLoginSuccess (userLogin);
				onPrivitroLoginSuccessSetName((string)results["name"]);
			} else {				
				this.onPrivitroLoginFailed (reason);
			}
		}


		/// <summary>
		/// Nulling the field at once lets a new native login start while the old request still
		/// runs; the old call holds its own source and sees it cancelled.
		/// </summary>
		public void cancelNativeLogin()
		{
			if (nativeLoginCancellationSrc != null) {
				nativeLoginCancellationSrc.Cancel ();
				nativeLoginCancellationSrc = null;
			}
		}
		
		private void onPrivitroLoginSuccessSetName(String userName)
		{
			Settings.loginName = userName;
		}

		private async void onPrivitroLoginSuccess(String userEmail)
		{
			Settings.isLoggedIn = true;
			Settings.loginEmail = userEmail;
			// Stored in milliseconds.
			Settings.loginTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

			await Task.Run (() => {
				Settings.saveAppStateToFiles ();
			});

			var app = (App)Xamarin.Forms.Application.Current;
			app.SendFirebaseTokenToServer (true);

			if (loginSuccessAction != null) {
				loginSuccessAction.Invoke ();
			}
		}

		/// <summary>
		/// Clears identity and password but keeps loginType and loginTime, then saves, shows the
		/// reason, which may be empty, and reports it.
		/// </summary>
		private async void onPrivitroLoginFailed(String reason)
		{
			Settings.isLoggedIn = false;
			Settings.loginEmail = "";
			Settings.loginName = "";
			Settings.loginId = "";
			Settings.loginPasswd = "";

			await Task.Run (() => {
				Settings.saveAppStateToFiles ();
			});
				
			Console.WriteLine ("Login error: " + reason);
			this.showMessage ("PriviTro login error", reason);

			if (loginFailedAction != null) {
				loginFailedAction.Invoke (reason);
			}
		}

		/// <summary>
		/// Clears every login field and the cookies in memory only; saving is left to the caller.
		/// </summary>
		private void resetLoginData()
		{
		    Settings.loginType = "";
			Settings.loginTime = 0;
			Settings.loginEmail = "";
			Settings.loginName = "";
			Settings.loginId = "";
			Settings.loginPasswd = "";
		    Settings.cookies = new System.Net.CookieContainer ();
		    Settings.isLoggedIn = false;
		}
		
		/// <summary>
		/// The provider sign-out comes first because resetLoginData clears the loginType it checks.
		/// When logged in, local data is cleared and saved whatever the server answers, and the
		/// answer only picks the callback; otherwise no request is made and success is reported.
		/// </summary>
		public async void logOut()
		{
			if (Settings.loginType == Settings.LoginTypes.Google) {
				logOutFromGoogle ();
			} else if(Settings.loginType == Settings.LoginTypes.Facebook) {
				logOutFromFacebook ();
			}

			if (Settings.isLoggedIn) {
				JsonValue results = await Task.Run ( () => 
					Settings.GetResults(Settings.getURLLogout (Settings.tempKey)));

			    var error = (bool)results ["error"];
				String reason = "";
				if(error && results.ContainsKey("reason")) { 
					reason = (string) results["reason"];			
				}

				this.resetLoginData ();
				await Task.Run (() => {
					Settings.saveAppStateToFiles();
				});

				if (!error) {				    
					if (logoutSuccessAction != null) {
						logoutSuccessAction.Invoke ();
					}
				} else {
					if (logoutFailedAction != null) {
						logoutFailedAction.Invoke (reason);
					}
				}
			} else {
				this.resetLoginData ();
				await Task.Run (() => {
					Settings.saveAppStateToFiles();
				});
				if (logoutSuccessAction != null) {
					logoutSuccessAction.Invoke ();
				}
			}
		}

		private void showMessage(String title, String message)
		{
			if (authUI == null) {
				return;
			}
			authUI.showMessage (title, message);
		}
	
	}
}

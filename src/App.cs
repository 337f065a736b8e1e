/*
 * Sets up the Xamarin.Forms application: it creates a FirebaseClient, passes it to
 * MainActivity.Instance, subscribes to token-refresh and message-click events, restores or writes
 * app state through Settings, and chooses the first page. Clicked messages that carry a "url"
 * entry go to the current MasterController, or to a new MasterControllerLoadingPage. Tokens are
 * sent to the server on a background task, and only while logged in.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using Android.Content;
using Android.Util;

using CalsaBex.Droid;

namespace CalsaBex
{
	public class App : Application
	{
		public FirebaseClient firebaseClient { get; private set; }

		public App()
		{
			// Create a Firebase client
			firebaseClient = new FirebaseClient();

			// Pass this Firebase client to Main controller of android
			MainActivity.Instance.setFirebaseClient(firebaseClient);

			// Subscribe firebase events
			firebaseClient.FirebaseTokenRefreshed += OnFirebaseTokenRefreshed;
			firebaseClient.FirebaseMessageClicked += OnFirebaseMessageClicked;

            // Load saved app state or restore app state from files
            if (Settings.isAppStateSaved ()) {
				Settings.loadAppStateFromFiles ();
			} else {
				Settings.saveAppStateToFiles ();
			}

			// Check to see if we need to open the main page or login page
			if (Settings.isLoggedIn || Settings.currentWindow == Settings.AppWindows.MainWindow) {
				MainPage = new MasterControllerLoadingPage();
			} else {
                NavigationPage mainPage = new NavigationPage (new StartLoginPage ());
				mainPage.BackgroundColor = StaticResources.appBackgroundColor;
				mainPage.BarBackgroundColor = StaticResources.appBackgroundColor;
				mainPage.BarTextColor = StaticResources.appTextColor;
				// The colours above still apply to the page background while the bar is hidden.
				NavigationPage.SetHasNavigationBar (mainPage, false);
				MainPage = mainPage;
			}
		}

		protected override void OnStart()
		{
		}

		protected override void OnSleep()
		{
			Console.WriteLine ("OnSleep");
			// Recurring sleep work
			Settings.saveAppStateToFiles ();
		}

		protected override void OnResume()
		{
			Console.WriteLine ("OnResume");
		}

		void LoadUrlOnMainWebview (string url) {
			// This is an exact type check, so a subclass of MasterController would not match and
			// would be replaced by a loading page.
			if (Application.Current.MainPage.GetType () == typeof(MasterController)) {
				((MasterController)Application.Current.MainPage).navigateTo (url);
			} else {
				Application.Current.MainPage = new MasterControllerLoadingPage (url);
			}
		}

		void OnFirebaseMessageClicked(FirebaseMessage message) {
			// The url must be both present and non-null before the login check and navigation run.
			if (message.Data.ContainsKey ("url") && message.Data ["url"] != null) {
				// Firebase clicked message url is not blank
				Settings.checkWeblogoutButAppLogin ();
				LoadUrlOnMainWebview (message.Data ["url"]);
			}
		}

		async void SendFirebaseTokenAsync (string email, string token) {
			// The send runs on a thread-pool thread; callers do not wait for it to finish.
			await Task.Run (() => Settings.sendFirebaseTokenToServer  (email, token));
		}

		public void SendFirebaseTokenToServer  (bool scheduleIfTokenNotReady) {
			// Get firebase token
			if (!Settings.isLoggedIn) {
				return;
			}

			string currentToken = this.firebaseClient.getFirebaseToken();
			if (currentToken != null) {
				SendFirebaseTokenAsync (Settings.loginEmail, currentToken);
			} else {
				if (scheduleIfTokenNotReady) {
					// The timer is a one-shot 5000 ms timer, because returning false stops it. The
					// callback passes true again, so polling repeats every 5 s until a token
					// exists or the user logs out.
					Device.StartTimer (new TimeSpan (0, 0, 0, 0, 5000), () => {
						SendFirebaseTokenToServer(true);
						return false;
					});
				}
			}
		}

		public void OnFirebaseTokenRefreshed (string token){
			if (Settings.isLoggedIn) {
				// A refreshed token is sent once. Unlike SendFirebaseTokenToServer, there is no
				// retry when the token is null or the user is logged out.
				if ( token!= null) {
					SendFirebaseTokenAsync (Settings.loginEmail, token);
				}
			}
		}
	}
}

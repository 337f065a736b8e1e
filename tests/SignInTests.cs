/*
 * Exercises every sign-in route (email, Facebook and Google) as well as automatic re-login after
 * the site restarts, sign-out and the unread badge. Scripted commands go to PhoneRun against a
 * SiteRun. Page order is checked by comparing IndexOf positions in the transcript. appState.json
 * in the storage folder is read to see what the app kept.
 */
using System.Linq;
using Xunit;

namespace Tests
{
	/// <summary>Sign-in by email, Facebook and Google, re-login, sign-out and the notification badge.</summary>
	public class SignInTests
	{
		/// <summary>
		/// Puts a base script such as the shared login in front of extra commands.
		/// </summary>
		static string[] Then(string[] first, params string[] commands) { return first.Concat(commands).ToArray(); }

		[Fact]
		public void EmailLoginReachesTheMainScreenSignedIn()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, Then(MainScreenTests.Login, "tap QHIcon.png"));
				var login = run.After("tap SIGN IN");
				// The order is busy button, then loading page, then home page. Each search for a
				// later page starts at the earlier page's position, so an earlier occurrence
				// cannot satisfy it.
				int busy = login.IndexOf("[SIGN IN] (disabled)\n  (busy)");
				int loading = login.IndexOf("page: MasterControllerLoadingPage");
				Assert.True(busy > 0 && loading > busy && login.IndexOf("page: HomeViewPage", loading) > loading, login);
				Assert.Contains("[music.png]", login);
				Assert.Contains("side menu:\npage: MenuPage\n  Ann Archer\n", run.After("tap QHIcon.png"));
				// Signing in also registers the push token with the site.
				Assert.Contains("gcm-register?key=YOUR_API_KEY&email=ann%40example.com&regid=token-", site.Log);
			}
		}

		[Fact]
		public void EmailLoginFailuresShowTheSitesReasonAndForgotOpensTheSitePage()
		{
			using (var site = new SiteRun()) {
				// The first SIGN IN sends the wrong password. After it fails, the fields are shown
				// empty, so the second tap sends blank values and gets the site's other reason
				// back.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, "tap Login with email", "type Email address ann@example.com",
					"type Password wrong", "tap SIGN IN", "tap SIGN IN", "tap forgot password?");
				var wrong = run.After("tap SIGN IN");
				// The site's reason stands as the placeholder of both entries, and both entries
				// are empty.
				Assert.Contains("entry \"Wrong email or password\": \n  Password\n  entry \"Wrong email or password\": \n  [forgot password?]\n  [SIGN IN]", wrong);
				Assert.Contains("json-direct-login?key=YOUR_API_KEY&email=&password= -> {\"error\":true,\"reason\":\"Email and password are required\"}", site.Log);
				// run.Screen holds the whole transcript; the later reason must appear in it.
				Assert.Contains("entry \"Email and password are required\"", run.Screen);
				var forgot = run.After("tap forgot password?");
				Assert.Contains("page: SimpleWebviewPage", forgot);
				Assert.Contains("web: " + site.Url + "tech/forgot\n", forgot);
			}
		}

		[Fact]
		public void LeavingTheEmailPageWhileTheLoginRunsDropsItsAnswer()
		{
			var storage = PhoneRun.NewStorage();
			using (var site = new SiteRun()) {
				// The tap and "back" share one command, so the page is gone by the time the login
				// answer arrives.
				var run = PhoneRun.Start(storage, site.Url, "tap Login with email", "type Email address carol@example.com", "type Password secret3", "tap SIGN IN; back");
				// The site accepted the credentials, yet the app must ignore the late answer.
				Assert.Contains("json-direct-login?key=YOUR_API_KEY&email=carol%40example.com&password=secret3 -> {\"error\":false", site.Log);
				var left = run.After("tap SIGN IN; back");
				Assert.Contains("page: StartLoginPage", left);
				Assert.DoesNotContain("MasterControllerLoadingPage", left);
				// The saved state must stay signed out with no login type, and the password must
				// never be written to disk.
				var state = System.IO.File.ReadAllText(System.IO.Path.Combine(storage, "appState.json"));
				Assert.Contains("\"sIsLogged\":false", state);
				Assert.Contains("\"sLoginType\":\"\"", state);
				Assert.DoesNotContain("secret3", state);

				// The dropped answer comes back while a new login runs, and leaves that one alone.
				run = PhoneRun.Start(storage, site.Url, "tap Login with email; type Email address carol@example.com; type Password secret3; tap SIGN IN; back; "
					+ "tap Login with email; type Email address carol@example.com; type Password secret3; tap SIGN IN");
				// The screen and the saved login type must both come from the second login.
				Assert.Contains("text: Signed in as Carol Cole", run.Screen);
				Assert.Contains("\"sLoginType\":\"native\"", System.IO.File.ReadAllText(System.IO.Path.Combine(storage, "appState.json")));
			}
		}

		[Fact]
		public void FacebookLoginSucceedsCancelsAndFails()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url,
					"tap Login with Facebook", "facebook cancel",
					"tap Login with Facebook", "facebook error CONNECTION_FAILURE", "ok",
					"tap Login with Facebook", "facebook error Bad token", "ok",
					"tap Login with email", "tap or use your Facebook account", "facebook 77 Carl", "ok",
					"tap Login with Facebook", "facebook 78 Cleo cleo@example.com");
				// While the provider runs, all three buttons stay disabled and control passes to
				// the system's Facebook login.
				Assert.Contains("[Login with Facebook] (disabled)\n  [Login with Google] (disabled)\n  [Login with email] (disabled)\nsystem: Facebook login", run.After("tap Login with Facebook"));
				var cancelled = run.After("facebook cancel");
				Assert.DoesNotContain("alert:", cancelled);
				// Cancelling re-enables the buttons without showing an alert.
				Assert.Contains("  [Login with Facebook]\n  [Login with Google]\n", cancelled);
				// The connection-failure code is shown as a readable message, while other error
				// text is passed through unchanged.
				Assert.Contains("alert: PriviTro login error: No internet connection [OK]", run.After("facebook error CONNECTION_FAILURE"));
				Assert.Contains("alert: PriviTro login error: Bad token [OK]", run.After("facebook error Bad token"));
				// The link on the email page goes back to the start page with the buttons disabled
				// and starts the Facebook flow.
				Assert.Contains("page: StartLoginPage\n  Welcome to\n  PriviTro\n  [Login with Facebook] (disabled)", run.After("tap or use your Facebook account"));
				Assert.Contains("system: Facebook login", run.After("tap or use your Facebook account"));
				// A Facebook answer without an email gives an alert. The later answer with an
				// email signs in and is sent with source=facebook and the provider id.
				Assert.Contains("alert: PriviTro login error: Could not retrieve data from facebook try Login via Google [OK]", run.After("facebook 77 Carl"));
				Assert.Contains("page: HomeViewPage", run.After("facebook 78 Cleo cleo@example.com"));
				Assert.Contains("json-login?key=YOUR_API_KEY&email=cleo%40example.com&name=Cleo&source=facebook&sourceid=78", site.Log);
			}
		}

		[Fact]
		public void GoogleLoginSucceedsCancelsAndFails()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url,
					"tap Login with Google", "google cancel",
					"tap Login with Google", "google error 7", "ok",
					"tap Login with Google", "google 99 Dora dora@example.com");
				Assert.DoesNotContain("alert:", run.After("google cancel"));
				// Google failures show their numeric code.
				Assert.Contains("alert: PriviTro login error: Could not login to Google, Code 7", run.After("google error 7"));
				Assert.Contains("Signed in as Dora", run.After("google 99 Dora dora@example.com"));
				// Google sign-ins are sent to the site as source=gplus.
				Assert.Contains("json-login?key=YOUR_API_KEY&email=dora%40example.com&name=Dora&source=gplus&sourceid=99", site.Log);
			}
		}

		[Fact]
		public void AppLogsInAgainWhenTheSiteForgotTheSession()
		{
			// Both runs share this storage folder. Stopping and restarting the site keeps the same
			// port and data file, but the new process does not know the old session.
			var storage = PhoneRun.NewStorage();
			using (var site = new SiteRun()) {
				PhoneRun.Start(storage, site.Url, "tap Login with Google", "google 99 Dora dora@example.com");
				site.Stop();
				site.Start();
				var run = PhoneRun.Start(storage, site.Url, "tap Tech");
				// check-login fails, so the app signs in again with the saved Google identity. The
				// id therefore appears twice in the site log, once for each sign-in.
				Assert.Contains("check-login?key=YOUR_API_KEY -> {\"error\":true", site.Log);
				Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(site.Log, "source=gplus&sourceid=99").Count);
				Assert.Contains("Signed in as Dora", run.After("tap Tech"));
			}

			// The password is not kept on the phone, so after a restart the site refuses the
			// email login again and the app signs out.
			storage = PhoneRun.NewStorage();
			using (var site = new SiteRun()) {
				PhoneRun.Start(storage, site.Url, MainScreenTests.Login);
				var stateFile = System.IO.Path.Combine(storage, "appState.json");
				Assert.DoesNotContain("secret1", System.IO.File.ReadAllText(stateFile));
				site.Stop();
				site.Start();
				var run = PhoneRun.Start(storage, site.Url, "tap QHIcon.png");
				// After the restart the re-login sends an empty password and is refused. The menu
				// then offers Login, and the state is saved as signed out.
				Assert.Contains("password= -> {\"error\":true", site.Log);
				Assert.Contains("[Login]", run.After("tap QHIcon.png"));
				Assert.Contains("\"sIsLogged\":false", System.IO.File.ReadAllText(stateFile));
			}
		}

		[Fact]
		public void SignOutCallsTheSiteAndTheProviderThenShowsTheStartLoginPage()
		{
			var storage = PhoneRun.NewStorage();
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(storage, site.Url, "tap Login with Facebook", "facebook 78 Cleo cleo@example.com", "tap QHIcon.png", "tap Logout");
				var logout = run.After("tap Logout");
				int page = logout.IndexOf("page: LogoutPage\n  Welcome to\n  PriviTro\n  Logging out");
				// The logout page must show before the start login page.
				Assert.True(page > 0 && logout.IndexOf("page: StartLoginPage", page) > page, logout);
				Assert.Contains("json-logout?key=YOUR_API_KEY -> {\"error\":false}", site.Log);
				// Signing out also signs out of the provider used to sign in.
				Assert.Contains("nativeFacebookLogout Start", run.Log);
				Assert.Contains("\"sIsLogged\":false", System.IO.File.ReadAllText(System.IO.Path.Combine(storage, "appState.json")));
				Assert.Contains("\"sLoginType\":\"\"", System.IO.File.ReadAllText(System.IO.Path.Combine(storage, "appState.json")));
			}
		}

		[Fact]
		public void BadgeShowsUnreadNotificationsUntilTheirPageIsOpened()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, Then(MainScreenTests.Login, "tap Tech", "tap music.png"));
				// After the Tech page opens, the badge count shows on the line below the icon.
				Assert.Contains("[music.png]\n  2\n", run.After("tap Tech"));
				var opened = run.After("tap music.png");
				Assert.Contains("web: " + site.Url + "tech/flag-notification", opened);
				Assert.Contains("Notification: Bob answered your question", opened);
				// Everything before the last web line must end with the icon followed directly by
				// the categories, with no count line between them, which shows the badge was
				// cleared.
				Assert.EndsWith("[music.png]\n  categories: [Home] [*Tech*] [Cars]", opened.Substring(0, opened.LastIndexOf("\n  web:")));
			}
		}

		[Fact]
		public void SignedOutMainScreenHasNoNotificationButton()
		{
			using (var site = new SiteRun()) {
				// Opening a site link while signed out still reaches the main screen.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, "open " + site.Url + "tech");
				var main = run.After("open " + site.Url + "tech");
				Assert.Contains("page: HomeViewPage", main);
				Assert.DoesNotContain("music.png", main);
			}
		}
	}
}

/*
 * Drives the phone app through scripted push, notification-tap, outside-link and token-refresh
 * commands against a running site, then checks the app's screen transcript, its log and the site's
 * request log. Each test starts a SiteRun and passes its URL and a command list to PhoneRun.Start.
 * run.After narrows the transcript to the output that follows one command. Most tests sign in
 * first by putting the shared login script in front of their own commands.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	/// <summary>Push messages, notification taps, links from elsewhere and token refresh.</summary>
	public class PushTests
	{
		/// <summary>
		/// Puts the shared sign-in script in front of the given commands, so they run on a
		/// signed-in main screen.
		/// </summary>
		static string[] LoginThen(params string[] commands) { return MainScreenTests.Login.Concat(commands).ToArray(); }

		/// <summary>
		/// Regex.Escape makes characters such as '?' and '&amp;' match literally, so a query string
		/// like "gcm-register?key=" is counted exactly as written.
		/// </summary>
		static int Count(string text, string what) { return Regex.Matches(text, Regex.Escape(what)).Count; }

		[Fact]
		public void MessageWhileRunningGoesToTheShadeAndRefreshesTheBadge()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("push Hello \"New answer\" url=" + site.Url + "cars", "push title=Hi msg=There"));
				Assert.Contains("notification 1: Hello - New answer", run.After("push Hello"));
				Assert.Contains("notification 2: Hi - There", run.After("push title=Hi msg=There"));
				Assert.Contains("FBBroadcastReceiver: Firebase message received: FirebaseMessage[site; Hi; There; {title: Hi; msg: There}]", run.Log);
				// Two pushes are sent and three badge fetches are expected, so each push must add
				// one fetch to those made before it.
				Assert.Equal(3, Count(site.Log, "GET /json-request/notification-count"));
			}
		}

		[Fact]
		public void TappedNotificationOpensItsUrlThroughTheLoadingPage()
		{
			using (var site = new SiteRun()) {
				// There is no sign-in here; "home" puts the app in the background before the
				// notification is tapped.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, "push Hi There url=" + site.Url + "cars", "push Later One url=" + site.Url + "tech", "home", "notification 1");
				// The transcript must report the background state and then list the first
				// notification still waiting in the shade.
				Assert.Contains("(the app is in the background)\nnotification 1: Hi - There", run.After("home"));
				var tapped = run.After("notification 1");
				// The loading page must appear first; searching for the URL only after its
				// position enforces the order of loading page, then target page.
				int loading = tapped.IndexOf("page: MasterControllerLoadingPage");
				Assert.True(loading > 0, tapped);
				Assert.Contains("web: " + site.Url + "cars\n", tapped.Substring(loading));
				// A tapped notification leaves the shade, so its line must not be printed again.
				Assert.DoesNotContain("notification 1: Hi", tapped);
			}
		}

		[Fact]
		public void NotificationWithoutUrlDoesNothing()
		{
			using (var site = new SiteRun()) {
				// "link Tech" puts a known page on screen, so the test can check that tapping a
				// notification with no URL leaves that page in place.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("link Tech", "push title=Hi msg=There", "notification 1"));
				var tapped = run.After("notification 1");
				Assert.DoesNotContain("the app stopped", tapped);
				Assert.Contains("web: " + site.Url + "tech\n", tapped);
			}
		}

		[Fact]
		public void NotificationFirebaseShowedWhileAwayOpensItsUrl()
		{
			using (var site = new SiteRun()) {
				// The command carries two URLs, and the test expects the first one to open with
				// the Tech category marked as current.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("home", "firebase " + site.Url + "tech/help " + site.Url + "tech"));
				var opened = run.After("firebase ");
				Assert.Contains("web: " + site.Url + "tech/help\n", opened);
				Assert.Contains("categories: [Home] [*Tech*] [Cars]", opened);
			}
		}

		[Fact]
		public void SiteLinkOpenedFromElsewhereOpensInTheApp()
		{
			using (var site = new SiteRun()) {
				// One link points into the test site and one points outside it; only the first may
				// load in the app's web view.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("open " + site.Url + "cars/rules", "open https://www.example.org/"));
				Assert.Contains("web: " + site.Url + "cars/rules\n", run.After("open " + site.Url + "cars/rules"));
				Assert.Contains("handed to another app: https://www.example.org/", run.After("open https://www.example.org/"));
			}
		}

		[Fact]
		public void NewTokenGoesToTheSiteOnlyWhenSignedIn()
		{
			using (var site = new SiteRun()) {
				// With no sign-in, a token refresh must not reach the site.
				PhoneRun.Start(PhoneRun.NewStorage(), site.Url, "token");
				Assert.Equal(0, Count(site.Log, "gcm-register"));
				PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("token"));
				// The site log keeps growing across both runs. The count of two covers the
				// registration made at sign-in and the one made by the refreshed token, and it
				// would be higher if the signed-out run had registered.
				Assert.Equal(2, Count(site.Log, "gcm-register?key=YOUR_API_KEY&email=ann%40example.com&regid=token-"));
			}
		}
	}
}

using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	/// <summary>Loading the site data and the main screen, through the phone against the site stand-in.</summary>
	public class MainScreenTests
	{
		/// <summary>
		/// Each entry is one phone command. These four sign in through the email page, and the
		/// other tests add their own commands after them.
		/// </summary>
		public static readonly string[] Login = { "tap Login with email", "type Email address ann@example.com", "type Password secret1", "tap SIGN IN" };

		static string[] LoginThen(params string[] commands) { return Login.Concat(commands).ToArray(); }

		/// <summary>
		/// Regex.Escape makes the text match literally, since the log fragments counted here
		/// contain '?', '.' and '/'.
		/// </summary>
		static int Count(string text, string what) { return Regex.Matches(text, Regex.Escape(what)).Count; }

		[Fact]
		public void FirstStartDownloadsTheSiteDataAndLaterStartsReuseOrUpdateIt()
		{
			using (var site = new SiteRun()) {
				var storage = PhoneRun.NewStorage();
				var first = PhoneRun.Start(storage, site.Url, Login).After("tap SIGN IN");
				Assert.Contains("(Takes time on first loading)", first);
				Assert.Contains("page: HomeViewPage", first);
				foreach (var file in new[] { "siteList.json", "home.json", "tech.json", "cars.json" })
					Assert.True(File.Exists(Path.Combine(storage, file)), file);
				// Taken after the first start so that the second start can be checked to add no
				// site-detail call, which means the stored files were reused.
				int downloads = Count(site.Log, "site-detail");

				var again = PhoneRun.Start(storage, site.Url);
				Assert.DoesNotContain("first loading", again.Screen);
				Assert.Contains("page: HomeViewPage", again.Screen);
				Assert.Equal(downloads, Count(site.Log, "site-detail"));

				// The server reads site.json on every request, so this edit takes effect at once.
				// Replace does nothing if the file does not hold "version": "1" with exactly this
				// spacing, and then no update is triggered.
				File.WriteAllText(site.DataFile, File.ReadAllText(site.DataFile).Replace("\"version\": \"1\"", "\"version\": \"2\"").Replace("\"Used cars\"", "\"Classic cars\""));
				var updated = PhoneRun.Start(storage, site.Url, "tap Cars", "tap QHIcon.png");
				Assert.Contains("row: U+F1B9 Classic cars", updated.After("tap QHIcon.png"));
				Assert.Contains("Classic cars", File.ReadAllText(Path.Combine(storage, "cars.json")));
				// The update must leave no .tmp files behind in storage.
				Assert.Empty(Directory.GetFiles(storage, "*.tmp"));
			}
		}

		[Fact]
		public void SiteThatCannotBeReachedEndsOnTheStartLoginPage()
		{
			var storage = PhoneRun.NewStorage();
			using (var site = new SiteRun()) {
				PhoneRun.Start(storage, site.Url, Login);
				// Without siteList.json and with the site stopped, the next start has to download
				// and cannot.
				File.Delete(Path.Combine(storage, "siteList.json"));
				site.Stop();
				var run = PhoneRun.Start(storage, site.Url);
				int failed = run.Screen.IndexOf("Could not load app data");
				Assert.True(failed > 0, run.Screen);
				// IndexOf from the previous match checks the order: the failure, then LogoutPage,
				// then StartLoginPage.
				int logout = run.Screen.IndexOf("page: LogoutPage", failed);
				Assert.True(logout > failed, run.Screen);
				Assert.True(run.Screen.IndexOf("page: StartLoginPage", logout) > logout, run.Screen);
			}
		}

		[Fact]
		public void CategoryBarLoadsAndMarksTheCategoryOfThePage()
		{
			using (var site = new SiteRun()) {
				// One link is followed by its full URL and the other by its link text. Both must
				// move the category mark.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("tap Tech", "tap QHIcon.png", "link " + site.Url + "cars", "link Home"));
				var tech = run.After("tap Tech");
				Assert.Contains("categories: [Home] [*Tech*] [Cars]", tech);
				Assert.Contains("web: " + site.Url + "tech\n", tech);
				var menu = run.After("tap QHIcon.png");
				Assert.Contains("row: U+F109 Overview", menu);
				Assert.Contains("row: U+F10B Gadgets", menu);
				// The side menu follows the marked category, so a row from another site's menu
				// must not appear.
				Assert.DoesNotContain("Front page", menu);
				Assert.Contains("categories: [Home] [Tech] [*Cars*]", run.After("link " + site.Url + "cars"));
				Assert.Contains("categories: [*Home*] [Tech] [Cars]", run.After("link Home"));
			}
		}

		[Fact]
		public void SideMenuRowLoadsItsDefaultUrlAndCloses()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("tap QHIcon.png", "tap Latest"));
				var menu = run.After("tap QHIcon.png");
				// This matches the screen dump exactly, newlines and indentation included, so any
				// change to that format breaks it.
				Assert.Contains("side menu:\npage: MenuPage\n  Ann Archer\n  row: U+F015 Front page\n  row: U+F017 Latest", menu);
				var tapped = run.After("tap Latest");
				Assert.Contains("web: " + site.Url + "latest\n", tapped);
				Assert.DoesNotContain("side menu:", tapped);
			}
		}

		[Fact]
		public void SearchLoadsTheSearchPageForTheQuery()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("search", "search red car"));
				var empty = run.After("search");
				Assert.DoesNotContain("failed", empty);
				// An empty query still loads the search page with "q=" and nothing after it,
				// rather than failing.
				Assert.Contains("web: " + site.Url + "search?q=\n", empty);
				var found = run.After("search red car");
				// The space goes out as '+'. The server's QueryString decodes it back, so the page
				// shows the query with its space.
				Assert.Contains("web: " + site.Url + "search?q=red+car\n", found);
				Assert.Contains("Search results for: red car", found);
			}
		}

		[Fact]
		public void WebViewKeepsSiteLinksHandsOutOthersAndSendsLoginLinksToTheLoginFlow()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("link Tech", "link Elsewhere", "link Login"));
				var tech = run.After("link Tech");
				Assert.Contains("web: " + site.Url + "tech\n", tech);
				Assert.DoesNotContain("handed to another app", tech);
				var elsewhere = run.After("link Elsewhere");
				Assert.Contains("handed to another app: https://www.example.org/", elsewhere);
				Assert.Contains("web: " + site.Url + "tech\n", elsewhere);
				var login = run.After("link Login");
				int logout = login.IndexOf("page: LogoutPage");
				Assert.True(logout > 0, login);
				Assert.True(login.IndexOf("page: StartLoginPage", logout) > logout, login);
			}
		}

		[Fact]
		public void SiteLinksAreTheSiteHostAndItsSubdomainsOnly()
		{
			Assert.True(CalsaBex.Settings.isPrivitroLink("https://www.qa-portal.example/tech"));
			Assert.True(CalsaBex.Settings.isPrivitroLink("https://qa-portal.example/"));
			// This name ends in the site host's text without being a subdomain of it, so a plain
			// suffix match would accept it wrongly.
			Assert.False(CalsaBex.Settings.isPrivitroLink("https://notqa-portal.example/"));
			// Setting a page outside the site resets currentPage to MainWebsiteURL.
			CalsaBex.Settings.currentPage = "https://notqa-portal.example/";
			Assert.Equal(CalsaBex.Settings.MainWebsiteURL, CalsaBex.Settings.currentPage);
		}

		[Fact]
		public void BackClosesTheMenuFirstThenGoesBackAndTwoQuickPressesCloseTheApp()
		{
			using (var site = new SiteRun()) {
				// The first back only closes the side menu. The second goes back a page. "back 2"
				// is two quick presses.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("link Cars", "tap QHIcon.png", "back", "back", "pull", "back 2"));
				var closed = run.After("back");
				Assert.DoesNotContain("side menu:", closed);
				Assert.Contains("web: " + site.Url + "cars\n", closed);
				// Starts at the second "> back", so only the second press and the pull are
				// examined.
				var back = run.Screen.Substring(run.Screen.IndexOf("> back", run.Screen.IndexOf("> back") + 1));
				Assert.Contains("web: " + site.Url + "\n", back.Substring(0, back.IndexOf("> pull")));
				// The server logs each root page load as "GET / -> page". The pull must add one of
				// these.
				Assert.Equal(3, Count(site.Log, "GET / -> page"));
				Assert.Contains("(the app closed)", run.After("back 2"));
			}
		}

		[Fact]
		public void FailedPageShowsTheClientsAlertAndFileChooserAnswersThePage()
		{
			using (var site = new SiteRun()) {
				var file = Path.Combine(PhoneRun.NewStorage(), "photo.jpg");
				File.WriteAllText(file, "jpeg");
				// The server sleeps 8 s on the slow page, and the app must treat that load as
				// failed and show its alert.
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, LoginThen("link Slow page", "ok", "upload", "pick " + file, "upload", "pick cancel"));
				Assert.Contains("alert: Slow Internet Connection: Please switch to WiFi or fast internet [OK]", run.After("link Slow page"));
				Assert.DoesNotContain("alert:", run.After("ok"));
				Assert.Contains("system: file chooser", run.After("upload"));
				Assert.Contains("upload: file://" + file, run.After("pick " + file));
				// A cancelled pick answers the page with no file.
				Assert.Contains("upload: (none)", run.After("pick cancel"));
			}
		}

		[Fact]
		public void AdBannerIsRequestedWithTheUnitIdAndEndsInTheFailureLog()
		{
			using (var site = new SiteRun()) {
				var run = PhoneRun.Start(PhoneRun.NewStorage(), site.Url, Login);
				// Error 3 is the ad load failure expected here. It must appear both on screen and
				// in the app log.
				Assert.Contains("ad banner YOUR_ADMOB_ANDROID_BANNER_UNIT_ID: no ad (error 3)", run.Screen);
				Assert.Contains("Failed to load ad, error 3", run.Log);
			}
		}
	}
}

/*
 * Checks what the app restores on later runs that share one storage folder: the page and session
 * of a signed-in user, the sign-out of a login older than 180 days, and the start page for a
 * signed-out user. Some tests edit appState.json between runs to set up a case, and some read it
 * afterwards to check what was kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	/// <summary>The app's state across runs on the same storage folder.</summary>
	public class StateTests
	{
		[Fact]
		public void SignedInUserComesBackToTheSamePageStillSignedIn()
		{
			var storage = PhoneRun.NewStorage();
			using (var site = new SiteRun()) {
				// Going home and quitting should make the app save its state, as the OnSleep log
				// line shows.
				var first = PhoneRun.Start(storage, site.Url, MainScreenTests.Login.Concat(new[] { "link Cars", "home", "quit" }).ToArray());
				Assert.Contains("OnSleep", first.Log);
				var again = PhoneRun.Start(storage, site.Url, "tap QHIcon.png");
				// Only the startup part of the second run's transcript is checked here.
				var start = again.Screen.Substring(0, again.Screen.IndexOf("> tap"));
				int loading = start.IndexOf("page: MasterControllerLoadingPage");
				Assert.True(loading >= 0 && start.IndexOf("page: HomeViewPage", loading) > loading, start);
				Assert.Contains("web: " + site.Url + "cars\n    title: Cars - cars\n    text: Signed in as Ann Archer", start);
				Assert.Contains("  Ann Archer\n", again.After("tap QHIcon.png"));
				// Only one email sign-in request is expected, so the second run restored the
				// session without signing in again.
				Assert.Single(Regex.Matches(site.Log, "json-direct-login").Cast<Match>());
			}
		}

		[Fact]
		public void LoginOlderThan180DaysIsSignedOutAtStart()
		{
			var storage = PhoneRun.NewStorage();
			using (var site = new SiteRun()) {
				PhoneRun.Start(storage, site.Url, MainScreenTests.Login);
				var stateFile = Path.Combine(storage, "appState.json");
				// Ticks are 100 ns units, so dividing by 10000 gives milliseconds. The value is
				// set 181 days back, one day past the limit.
				long old = DateTime.Now.AddDays(-181).Ticks / 10000;
				// Only the sLoginTime number in the saved state is replaced.
				File.WriteAllText(stateFile, Regex.Replace(File.ReadAllText(stateFile), "\"sLoginTime\":\\d+", "\"sLoginTime\":" + old));
				var run = PhoneRun.Start(storage, site.Url, "tap QHIcon.png", "tap Login");
				var start = run.Screen.Substring(0, run.Screen.IndexOf("> tap"));
				Assert.Contains("page: HomeViewPage", start);
				Assert.Contains("text: Not signed in", start);
				Assert.DoesNotContain("music.png", start);
				var menu = run.After("tap QHIcon.png");
				Assert.Contains("  Menu List\n", menu);
				Assert.Contains("[Login]", menu);
				Assert.Contains("page: StartLoginPage", run.After("tap Login"));
				Assert.Contains("\"sIsLogged\":false", File.ReadAllText(stateFile));
				Assert.Contains("\"sLoginEmail\":\"\"", File.ReadAllText(stateFile));
			}
		}

		[Fact]
		public void SignedOutUserOnTheLoginWindowStartsOnTheStartLoginPage()
		{
			var storage = PhoneRun.NewStorage();
			// Running with no site and no commands only writes the saved state of a fresh app.
			PhoneRun.Start(storage, null);
			Assert.Contains("\"sCurrentWindow\":\"LoginWindow\"", File.ReadAllText(Path.Combine(storage, "appState.json")));
			var run = PhoneRun.Start(storage, null);
			// The second start goes straight to the start login page, with no loading page first.
			Assert.StartsWith("----\npage: StartLoginPage\n", run.Screen);
			Assert.DoesNotContain("MasterControllerLoadingPage", run.Screen);
		}
	}
}

/*
 * Checks the start login page of a fresh install with no site, and checks that the email page and
 * back lead away from it and return to it.
 */
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void FreshPhoneShowsStartLoginPageWithItsThreeButtons()
		{
			var run = PhoneRun.Start(PhoneRun.NewStorage(), null, "tap Login with email", "back");
			// The transcript before the first "> tap" is the screen shown at startup.
			var start = run.Screen.Substring(0, run.Screen.IndexOf("> tap"));
			Assert.Contains("page: StartLoginPage", start);
			Assert.Contains("[Login with Facebook]\n", start);
			Assert.Contains("[Login with Google]\n", start);
			Assert.Contains("[Login with email]\n", start);
			Assert.Contains("page: MailLoginPage", run.After("tap Login with email"));
			Assert.Contains("page: StartLoginPage", run.After("back"));
		}
	}
}

/*
 * Hands each LogoutPage this renderer's AuthManagerUIImpl while it is attached. When the page is
 * swapped out, the old page's auth UI and the completion callback are cleared first, so the old
 * page holds no reference and no stale callback fires.
 */
using CalsaBex;
using CalsaBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(LogoutPage), typeof(LogoutPageRenderer))]

namespace CalsaBex.Droid
{
	public class LogoutPageRenderer : PageRenderer
	{
		private AuthManagerUIImpl authManagerUI;

		public LogoutPageRenderer() {
			authManagerUI = new AuthManagerUIImpl ();
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Page> e)
		{
			if (e.OldElement != null) {
				((LogoutPage)e.OldElement).SetAuthUI (null);
				authManagerUI.setAuthCompletedCallback (null);
			}

			if (e.NewElement != null) {
				((LogoutPage)e.NewElement).SetAuthUI (authManagerUI);
			}

			base.OnElementChanged (e);
		}
	}
}

/*
 * Steers an Android WebView. It records the first load error between page start and finish, shows
 * a native alert for some network failures, keeps recognised links inside the view and sends other
 * links to external apps. Page start and page finish both reset the error state and notify the
 * owner's callbacks. Cookies from Settings.cookies are copied into the CookieManager whenever an
 * intercepted request's URL equals the one given to setCurrentURL.
 */
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net.Http;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace CalsaBex.Droid
{
	public class BetterWebViewClient : WebViewClient
	{
		private string currentURL;
		private Context currentContext;
		private Action<string> loadingStartedAction;
		private Action<string, bool> loadingFinishedAction;
		private Action checkCacheModeAction;
		private Action loginRequestAction;

		/// <summary>
		/// Set by the first OnReceivedError of a load and cleared on page start and finish, so
		/// later errors in the same load keep the first pageErrorDesc.
		/// </summary>
		private bool pageError;
		private string pageErrorDesc = "";
		private bool syncCookiesForEachUrl = true;

		public BetterWebViewClient(WebView webview, Action<string> loadingStartedAction, Action<string, bool> loadingFinishedAction, Action checkCacheModeAction, Action loginRequestAction, Context currentContext)
		{
			this.loadingStartedAction = loadingStartedAction;
			this.loadingFinishedAction = loadingFinishedAction;
			this.checkCacheModeAction = checkCacheModeAction;
			this.loginRequestAction = loginRequestAction;
			this.currentContext = currentContext;

			this.currentURL = "";
			this.pageError = false;
			this.pageErrorDesc = "";
			webview.Visibility = ViewStates.Visible;
		}

		public override void OnPageFinished (WebView view, string url)
		{
			// The Android WebView sometimes does some things wrong like internet connection errors
			// The handlers for those errors make the WebView invisible and show a native android AlertDialog
			if (pageError) {
				// Matches substrings of the platform's error description, so a description with
				// none of these codes shows no alert. Only the slow-connection case also hides the
				// WebView, and OnPageStarted makes it visible again.
				if(pageErrorDesc.Contains("ERR_CACHE_MISS") || pageErrorDesc.Contains("ERR_INTERNET_DISCONNECTED")) {
					AlertDialog.Builder alert = new AlertDialog.Builder(currentContext);
					alert.SetTitle ("No Internet Connection");
					alert.SetMessage ("Please enable WiFi or Mobile Data");
					alert.Create().Show();
				}
				if(pageErrorDesc.Contains("CONNECTION_TIMED_OUT") || pageErrorDesc.Contains("ERR_PROXY_CONNECTION_FAILED")) {
					view.Visibility = ViewStates.Invisible;
					AlertDialog.Builder alert = new AlertDialog.Builder(currentContext);
					alert.SetTitle ("Slow Internet Connection");
					alert.SetMessage ("Please switch to WiFi or fast internet");
					alert.Create ().Show ();
				}
			}

			pageError = false;
			pageErrorDesc = "";

			base.OnPageFinished (view, url);
			if (loadingFinishedAction != null) {
				// Always reports true, even when an error was recorded for this load.
				loadingFinishedAction (url, true);
			}
		}

		public override void OnReceivedError (WebView view, IWebResourceRequest request, WebResourceError error)
		{
			if (!pageError) {
				pageError = true;
				pageErrorDesc = error.Description;
			}
			base.OnReceivedError (view, request, error);
		}

		public override void OnReceivedError (WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
		{
			if (!pageError) {
				pageError = true;
				pageErrorDesc = description;
			}
			base.OnReceivedError (view, errorCode, description, failingUrl);
		}

		public override void OnReceivedSslError (WebView view, SslErrorHandler handler, SslError error)
		{
			// Cancelling makes the WebView abort the load on any certificate error instead of
			// proceeding.
			handler.Cancel ();
		}

		public override void OnPageStarted (WebView view, string url, Bitmap favicon)
		{
			base.OnPageStarted (view, url, favicon);
			pageError = false;
			pageErrorDesc = "";
			view.Visibility = ViewStates.Visible;
			if (loadingStartedAction != null) {
				loadingStartedAction (url);
			}
		}
		/// <summary>
		/// Returning true stops the WebView from loading the URL itself. Login links go to
		/// loginRequestAction, links Settings.isPrivitroLink accepts get the base behaviour, and
		/// every other link opens through an ACTION_VIEW intent, where launch failures are only
		/// logged.
		/// </summary>
		public override bool ShouldOverrideUrlLoading (WebView view, string url)
		{
			checkCacheModeAction ();
			if (Settings.isPrivitroLoginLink (url)) {
				if (loginRequestAction != null) {
					loginRequestAction ();
				}
				return true;
			} else if (Settings.isPrivitroLink (url)) {
				return base.ShouldOverrideUrlLoading (view, url);
			} else {
				Console.WriteLine ("Non-privitro link - redirecting: " + url);
				Intent i = new Intent (Intent.ActionView, Android.Net.Uri.Parse (url));
				try {
					MainActivity.Instance.StartActivity(i);
				} catch (ActivityNotFoundException) {
					Console.WriteLine ("No activity found to launch url: " + url);
				} catch (Exception e) {
					Console.WriteLine ("StartActivity failed: " + e);
				}
				return true;
			}
		}
			
		[Android.Annotation.TargetApi (Value = (int)Android.OS.BuildVersionCodes.Lollipop)]
		public override WebResourceResponse ShouldInterceptRequest (WebView view, IWebResourceRequest request)
		{
			// Cookies are synced before the request goes out. The base result lets the WebView
			// fetch the resource normally.
			if (request.Url != null) {
				setCookies (request.Url.ToString ());
			}
			return base.ShouldInterceptRequest (view, request);
		}

		private void setCookies(string loadingUrl) {
			if (!syncCookiesForEachUrl) {
				return;
			}
			// A null or non-matching URL leaves the CookieManager untouched. On a match, every
			// WebView cookie is removed first, then each cookie the container holds for that URL
			// is set as name=value under its own domain.
			if (loadingUrl != null && loadingUrl == currentURL) {
				CookieManager manager = CookieManager.Instance;
				manager.SetAcceptCookie (true);
				manager.RemoveAllCookie ();
				System.Net.CookieCollection cookieCollection = Settings.cookies.GetCookies(new Uri(loadingUrl));
				for(int cnt = 0; cnt < cookieCollection.Count; cnt++) {
					string value     = cookieCollection [cnt].Value;
					string domain    = cookieCollection [cnt].Domain;
					string cookieKey = cookieCollection [cnt].Name;
					manager.SetCookie (domain, cookieKey + "=" + value);
				}
			}
		}

		public void setCurrentURL(string url) {
			// setCookies runs before currentURL is updated, so it only copies cookies here when
			// url equals the URL already stored.
			if (url != null) {
				setCookies (url);
			}
			currentURL = url;
		}
	}
}

/*
 * Android renderer for BetterWebView that configures the native WebView, copies cookies from the
 * Settings cookie container into the Android CookieManager, and shows a centred spinner over the
 * page while a load runs. Setup happens once, on the OnElementChanged call that creates the native
 * control. That call wires the view's refresh, loading-finished and login-requested actions. It
 * also installs a BetterWebViewClient that calls back into onLoadingStarted, onLoadingFinished,
 * checkCacheMode and onLoginRequested. Cache mode is re-chosen from MainActivity's connectivity
 * check before each source change and reload, so offline loads prefer cached content.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Webkit;
using CalsaBex;
using CalsaBex.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer (typeof (BetterWebView), typeof (BetterWebViewRenderer))]

namespace CalsaBex.Droid
{
	public class BetterWebViewRenderer : WebViewRenderer
	{
		private BetterWebViewClient webClient;
		private Android.Widget.RelativeLayout loadingScreen;
		private Action<string, bool> loadingFinishedAction;
		private Action loginRequestAction;

		/// <summary>
		/// Builds the loading overlay once and reuses it for every load. The spinner's drawable is
		/// tinted white with a Multiply colour filter.
		/// </summary>
		public BetterWebViewRenderer()
		{
			loadingScreen = new Android.Widget.RelativeLayout(Context);
			Android.Widget.RelativeLayout.LayoutParams loadParams = new Android.Widget.RelativeLayout.LayoutParams (Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
			loadParams.AddRule(Android.Widget.LayoutRules.CenterHorizontal);
			loadParams.AddRule(Android.Widget.LayoutRules.CenterVertical);
			Android.Widget.ProgressBar progress = new Android.Widget.ProgressBar (Context);
			progress.Indeterminate = true;
			progress.IndeterminateDrawable.SetColorFilter(Color.White.ToAndroid(), Android.Graphics.PorterDuff.Mode.Multiply);
			loadingScreen.AddView (progress, loadParams);

			// Remote WebView debugging is switched on only for debuggable builds on KitKat or
			// later, where the API exists.
			if(Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Kitkat && (Context.ApplicationInfo.Flags & Android.Content.PM.ApplicationInfoFlags.Debuggable) != 0) {
				Android.Webkit.WebView.SetWebContentsDebuggingEnabled (true);
			}
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			// Control is null until base.OnElementChanged creates the native WebView, so initRun
			// marks the single call that must run setup; later element changes skip it.
			bool initRun = false;
			if (Control == null) {
				initRun = true;
			}
			base.OnElementChanged (e);
			Console.WriteLine ("BetterWebViewRenderer: OnElementChanged() initRun = " + initRun + " Element = '" + this.Element + "' Control = '" + Control + "'");
			if (initRun && this.Element != null && this.Control!=null) {
				BetterWebView bwView = (BetterWebView)this.Element;
				bwView.setRefreshAction (refreshCurrentPage);
				loadingFinishedAction = bwView.onLoadingFinished;
				loginRequestAction = bwView.onLoginRequested;

				Android.Webkit.WebView droidWebView = this.Control;

				// Cookies are copied before the client is installed and the page loads, so the
				// first request carries them.
				syncPrivitroCookies ();
				webClient = new BetterWebViewClient(droidWebView,onLoadingStarted, onLoadingFinished, checkCacheMode, onLoginRequested, this.Context);
				if (this.Element != null && Element.Source!=null) {
					webClient.setCurrentURL (((UrlWebViewSource)Element.Source).Url);
				}
				droidWebView.SetWebViewClient (webClient);

				droidWebView.SetWebChromeClient(MainActivity.Instance.chrome);

				droidWebView.Settings.JavaScriptEnabled = true;

				var cacheDir = this.Context.CacheDir.AbsolutePath;
				droidWebView.Settings.SetAppCachePath(cacheDir);
				// 1024*1024*16 = 16,777,216 bytes, i.e. 16 MiB of app cache.
				droidWebView.Settings.SetAppCacheMaxSize(1024*1024*16);

				checkCacheMode ();

				droidWebView.Settings.AllowFileAccess = true;
				droidWebView.Settings.AllowContentAccess = true;
				droidWebView.Settings.SetAppCacheEnabled (true);
				droidWebView.Settings.UserAgentString = Settings.AgentName;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Runs ahead of the base handler, which reacts to the new Source. This way the cache
			// mode and the client's current URL are already updated when the new page starts
			// loading.
			if (webClient != null && e.PropertyName == "Source")
			{
				var source = (UrlWebViewSource)this.Element.Source;
				if (source != null)
				{
					checkCacheMode ();
					webClient.setCurrentURL(source.Url);
				}
				else {
					Console.WriteLine ("BetterWebViewRenderer: Url property is null");
				}
			}
			base.OnElementPropertyChanged(sender, e);
		}

		private void refreshCurrentPage() {
			checkCacheMode ();
			this.Control.Reload ();
		}

		private void onLoadingStarted(string url) {
			// Removing the overlay first keeps it from being added twice when a new load starts
			// before the previous one finished. It is then sized to the renderer and the page is
			// scrolled to the top so it covers the visible area.
			this.loadingScreen.RemoveFromParent ();
			this.loadingScreen.SetMinimumWidth (this.Width);
			this.loadingScreen.SetMinimumHeight (this.Height);
			this.Control.ScrollTo (0, 0);
			this.Control.AddView (this.loadingScreen);
		}

		private void onLoadingFinished(string url, bool success) {
			this.loadingScreen.RemoveFromParent ();
			if (loadingFinishedAction != null) {
				loadingFinishedAction (url, success);
			}
		}

		private void checkCacheMode()
		{
			// Online uses normal HTTP caching rules; offline serves cached copies even when stale
			// and only goes to the network for pages that were never cached.
			if (MainActivity.Instance.isOnline ()) {
				Control.Settings.CacheMode = Android.Webkit.CacheModes.Default;
			} else {
				Control.Settings.CacheMode = Android.Webkit.CacheModes.CacheElseNetwork;
			}
		}

		/// <summary>
		/// Clears every cookie in the Android store, then copies the container's cookies for
		/// MainWebsiteURL, each set as "name=value" against its own domain. For example, cookie
		/// sid=abc for domain D becomes SetCookie(D, "sid=abc"). Path, expiry and other attributes
		/// are not copied.
		/// </summary>
		private void syncPrivitroCookies() {
			CookieManager manager = CookieManager.Instance;
			manager.SetAcceptCookie (true);
			manager.RemoveAllCookie ();
			System.Net.CookieCollection cookieCollection = Settings.cookies.GetCookies(new Uri(Settings.MainWebsiteURL));
			for(int cnt = 0; cnt < cookieCollection.Count; cnt++) {
				string value     = cookieCollection [cnt].Value;
				string domain    = cookieCollection [cnt].Domain;
				string cookieKey = cookieCollection [cnt].Name;
				manager.SetCookie (domain, cookieKey + "=" + value);
			}
			Console.WriteLine ("Synced " + cookieCollection.Count +" cookies");
		}

		private void onLoginRequested() {
			if (loginRequestAction != null) {
				loginRequestAction ();
			}
		}
	}
}

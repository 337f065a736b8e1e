// Stand-in for Android.Webkit: a web view that really fetches its pages over HTTP, with the
// cookie manager's cookies and the settings' user agent, and tells its client as Android does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Webkit
{
	public enum CacheModes { Default = -1, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }
	public enum ClientError { Unknown = -1, HostLookup = -2, Connect = -6, Timeout = -8 }

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool AllowFileAccess { get; set; }
		public bool AllowContentAccess { get; set; }
		public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android)";
		/// <summary>
		/// This is left at the enum's zero value, whereas Android's settings start at the default
		/// cache mode, which is -1.
		/// </summary>
		public CacheModes CacheMode { get; set; }
		public void SetAppCachePath(string path) { }
		public void SetAppCacheMaxSize(long size) { }
		public void SetAppCacheEnabled(bool enabled) { }
	}

	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
	}

	public class WebResourceError : Java.Lang.Object
	{
		public WebResourceError(string description) { Description = description; }
		public string Description { get; }
	}

	public class WebResourceResponse : Java.Lang.Object { }
	public class SslErrorHandler : Java.Lang.Object
	{
		public void Cancel() { }
	}
	public class PermissionRequest : Java.Lang.Object { }

	public interface IValueCallback
	{
		void OnReceiveValue(Java.Lang.Object value);
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) { return false; }
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) { return null; }
		/// <summary>As on Android, the request form hands the error to the older form for the main page.</summary>
		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
		{
			// The error code is always passed as Unknown, whereas Android passes the error's own
			// code and forwards only main-frame requests.
			OnReceivedError(view, ClientError.Unknown, error.Description, request.Url.ToString());
		}
		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual void OnPermissionRequest(PermissionRequest request) { }
	}

	/// <summary>Cookies per host, as the web view sends them.</summary>
	public class CookieManager : Java.Lang.Object
	{
		public static CookieManager Instance { get; } = new CookieManager();

		readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();
		public bool AcceptCookie { get; private set; } = true;

		public void SetAcceptCookie(bool accept) { AcceptCookie = accept; }
		public void RemoveAllCookie() { lock (cookies) cookies.Clear(); }

		/// <summary>Takes a host, domain or URL and a "name=value[; attributes]" cookie.</summary>
		public void SetCookie(string url, string value)
		{
			var host = url.Contains("://") ? new System.Uri(url).Host : url.TrimStart('.');
			// Only the name and value are kept, and attributes such as domain, path and expiry are
			// dropped, whereas Android's cookie manager honours them.
			var pair = value.Split(';')[0];
			int eq = pair.IndexOf('=');
			if (eq <= 0)
				return;
			lock (cookies) {
				if (!cookies.TryGetValue(host, out var forHost))
					cookies[host] = forHost = new Dictionary<string, string>();
				forHost[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
			}
		}

		public string GetCookie(string url)
		{
			var host = new System.Uri(url).Host;
			lock (cookies) {
				// Cookies of the host and of every parent domain are returned with no check of
				// path, security or expiry, unlike Android's cookie manager.
				var found = cookies.Where(c => host == c.Key || host.EndsWith("." + c.Key)).SelectMany(c => c.Value).Select(p => p.Key + "=" + p.Value).ToList();
				return found.Count == 0 ? null : string.Join("; ", found);
			}
		}
	}

	public class WebView : Android.Widget.AbsoluteLayout
	{
		/// <summary>How long a page may take before the load fails as timed out.</summary>
		public static int TimeoutMillis = 5000;

		WebViewClient client = new WebViewClient();
		WebChromeClient chrome;
		readonly List<string> history = new List<string>();
		int index = -1;

		public WebView(Context context) : base(context) { }

		public WebSettings Settings { get; } = new WebSettings();
		public string Url { get; private set; }
		public string Title { get; private set; } = "";
		public List<KeyValuePair<string, string>> Links { get; private set; } = new List<KeyValuePair<string, string>>();
		public string Body { get; private set; } = "";
		public bool Loading { get; private set; }
		public string Upload { get; private set; }

		public static void SetWebContentsDebuggingEnabled(bool enabled) { }
		public void SetWebViewClient(WebViewClient client) { this.client = client; }
		public void SetWebChromeClient(WebChromeClient chrome) { this.chrome = chrome; }

		public void LoadUrl(string url)
		{
			if (index < 0 || history[index] != url) {
				history.RemoveRange(index + 1, history.Count - index - 1);
				history.Add(url);
				index = history.Count - 1;
			}
			Load(url);
		}

		public void Reload() { if (index >= 0) Load(history[index]); }
		public bool CanGoBack() { return index > 0; }
		public void GoBack()
		{
			if (!CanGoBack())
				return;
			index--;
			Load(history[index]);
		}

		/// <summary>The user taps a link: the client may take it, else the view loads it.</summary>
		public void TapLink(string url)
		{
			Looper.MainLooper.Post(() => {
				if (!client.ShouldOverrideUrlLoading(this, url))
					LoadUrl(url);
			});
		}

		/// <summary>The page's file input: the chrome client's exported openFileChooser gets a callback into the page.</summary>
		public bool RequestFile(Action<string> onChosen)
		{
			var method = chrome?.GetType().GetMethod("openFileChooser");
			if (method == null)
				return false;
			method.Invoke(chrome, new object[] { new FileCallback(this, onChosen), new Java.Lang.String("*/*"), new Java.Lang.String("") });
			return true;
		}

		class FileCallback : Java.Lang.Object, IValueCallback
		{
			readonly WebView view;
			readonly Action<string> onChosen;
			public FileCallback(WebView view, Action<string> onChosen) { this.view = view; this.onChosen = onChosen; }
			public void OnReceiveValue(Java.Lang.Object value)
			{
				view.Upload = value == null ? "(none)" : value.ToString();
				onChosen?.Invoke(view.Upload);
			}
		}

		class Request : IWebResourceRequest
		{
			public Android.Net.Uri Url { get; set; }
		}

		void Load(string url)
		{
			Loading = true;
			Looper.MainLooper.BeginWork();
			Looper.MainLooper.Post(() => {
				Url = url;
				client.OnPageStarted(this, url, null);
				var request = new Request { Url = Android.Net.Uri.Parse(url) };
				// The client's answer is thrown away and the page is always fetched over the
				// network, whereas Android would serve a returned response in place of the fetch.
				client.ShouldInterceptRequest(this, request);
				Task.Run(() => Fetch(url)).ContinueWith(t => Looper.MainLooper.Post(() => {
					try {
						Title = t.Result.title;
						Body = t.Result.body;
						Links = t.Result.links;
						if (t.Result.error != null)
							client.OnReceivedError(this, request, new WebResourceError(t.Result.error));
						Loading = false;
						client.OnPageFinished(this, url);
					} finally {
						Looper.MainLooper.EndWork();
					}
				}));
			});
		}

		(string title, string body, List<KeyValuePair<string, string>> links, string error) Fetch(string url)
		{
			var none = new List<KeyValuePair<string, string>>();
			if (url == "about:blank")
				return ("", "", none, null);
			try {
				var request = (HttpWebRequest)WebRequest.Create(url);
				request.UserAgent = Settings.UserAgentString;
				request.Timeout = TimeoutMillis;
				// Redirects are followed inside the request, so the client is never offered them
				// and Url keeps the first address, whereas Android offers server redirects to
				// ShouldOverrideUrlLoading.
				request.AllowAutoRedirect = true;
				var cookie = CookieManager.Instance.GetCookie(url);
				if (cookie != null)
					request.Headers[HttpRequestHeader.Cookie] = cookie;
				string html;
				HttpWebResponse response;
				try {
					response = (HttpWebResponse)request.GetResponse();
				} catch (WebException e) when (e.Response != null) {
					response = (HttpWebResponse)e.Response;
				}
				using (response) {
					foreach (var setCookie in response.Headers.GetValues("Set-Cookie") ?? new string[0])
						CookieManager.Instance.SetCookie(url, setCookie);
					using (var reader = new StreamReader(response.GetResponseStream()))
						html = reader.ReadToEnd();
				}
				var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
				var body = Regex.Match(html, "<body[^>]*>(.*?)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
				body = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(body, "<a .*?</a>", " ", RegexOptions.Singleline), "<[^>]+>", " "));
				var links = Regex.Matches(html, "<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Cast<Match>()
					.Select(m => new KeyValuePair<string, string>(WebUtility.HtmlDecode(m.Groups[2].Value), new System.Uri(new System.Uri(url), WebUtility.HtmlDecode(m.Groups[1].Value)).ToString())).ToList();
				return (WebUtility.HtmlDecode(title), Regex.Replace(body, "\\s+", " ").Trim(), links, null);
			} catch (WebException e) {
				return ("", "", none, ErrorName(e.Status));
			} catch (Exception e) {
				return ("", "", none, "net::ERR_FAILED " + e.Message);
			}
		}

		static string ErrorName(WebExceptionStatus status)
		{
			switch (status) {
				case WebExceptionStatus.NameResolutionFailure: return "net::ERR_NAME_NOT_RESOLVED";
				case WebExceptionStatus.ConnectFailure: return "net::ERR_CONNECTION_REFUSED";
				case WebExceptionStatus.Timeout: return "net::ERR_CONNECTION_TIMED_OUT";
				case WebExceptionStatus.ProxyNameResolutionFailure: return "net::ERR_PROXY_CONNECTION_FAILED";
				default: return "net::ERR_FAILED";
			}
		}
	}
}

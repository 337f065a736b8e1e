/*
 * Holds the app's global state and server plumbing in one static class: an AppState object behind
 * static properties, a shared CookieContainer, and builders for the site's json-request URLs.
 * GetResults is the shared HTTP path, and it turns request failures into a JsonObject with "error"
 * true, so callers test that flag instead of catching. downloadSiteListToFiles fetches the site
 * list and every site's menu list into files under the ApplicationData folder, and
 * getSiteListFromFile and getMenuListFromFile read them back. saveAppStateToFiles and
 * loadAppStateFromFiles persist cookies and AppState together. Loading then expires an old login
 * and checks the remaining one against the server.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Json;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace CalsaBex {
	public static class Settings {
        /// <summary>
        /// Public fields, so JsonConvert writes all of them to appState.json except the one marked
        /// JsonIgnore.
        /// </summary>
        public class AppState
        {
            public string sLoginType = "";
            /// <summary>
            /// Milliseconds on the DateTime tick scale, because checkLoginTimeout subtracts it from
            /// DateTime.Now.Ticks / TicksPerMillisecond; values written on another scale break the
            /// timeout.
            /// </summary>
            public long sLoginTime;
			public string sLoginEmail = "";
			public string sLoginName = "";
			public bool sIsLogged;
            /// <summary>
            /// Has no initializer, so it stays null until currentPage is set.
            /// </summary>
            public string sCurrentPage;
            public string sCurrentWindow = "";
			public string sSiteListVersion = "";
			public string sLoginId = "";
			// Kept for re-login while the app runs, never written to the state file.
			[JsonIgnore]
			public string sLoginPasswd = "";
		}

		// store member variables
		private static AppState appState = new AppState();

        /// <summary>
        /// Ends with a slash, so the URL builders append "json-request/..." without a leading one.
        /// </summary>
        public static string MainWebsiteURL    = "https://www.qa-portal.example/";
        /// <summary>
        /// Compared against Uri.Host in currentPage and isPrivitroLink; a subdomain matches through
        /// the "." + host suffix test.
        /// </summary>
        public static string MainWebsiteHost   = "qa-portal.example";
		/// <summary>
		/// These two have no scheme because isPrivitroLoginLink looks for them as substrings
		/// anywhere in a URL.
		/// </summary>
		public static string LoginUrl          = "qa-portal.example/login";
		public static string RegisterUrl       = "qa-portal.example/register";
		/// <summary>
		/// isPrivitroLink strips this prefix and checks the URL that follows it.
		/// </summary>
		public static string GoogleSearchUrlPrefix = "https://www.google.com/url?q=";
        public static string SearchLink        = "https://www.qa-portal.example/search?q=";
		public static string ForgottenPasswordLink = "https://www.qa-portal.example/tech/forgot";
		public static string NewUserSignUpLink = "https://www.qa-portal.example/tech/register?to=forgot";
		public static string MyMessagesLink    = "https://www.qa-portal.example/message-notification/";
		public static string MyAccountLink     = "https://www.qa-portal.example/account/";

        public static string SecretKey = "";

		public static string GoogleiOSClientID = "YOUR_GOOGLE_IOS_CLIENT_ID.apps.googleusercontent.com";
		public static string AdMobiOSApplicationID = "YOUR_ADMOB_IOS_APPLICATION_ID";
		public static string AdMobiOSBannerUnitID = "YOUR_ADMOB_IOS_BANNER_UNIT_ID";

		public static string AdMobAndroidApplicationID = "YOUR_ADMOB_ANDROID_APPLICATION_ID";
		public static string AdMobAndroidBannerUnitID = "YOUR_ADMOB_ANDROID_BANNER_UNIT_ID";

		public static bool AdMobTestMode = false;

        public static string AgentName  = "mobileapp / android";
        /// <summary>
        /// Sent as the key parameter of every json-request URL built below.
        /// </summary>
        public static string tempKey    = "YOUR_API_KEY";
        /// <summary>
        /// Compared with the milliseconds elapsed since loginTime: 180 × 86,400,000 =
        /// 15,552,000,000.
        /// </summary>
        public static long loginCookieTimeout = 15552000000; //180 days 

        /// <summary>
        /// Every request in GetResults and GetResultsFromGoogle shares this container, so session
        /// cookies carry from call to call. It is replaced wholesale on load and on timeout, so
        /// code must not keep a reference to an older instance.
        /// </summary>
        public static CookieContainer cookies = new CookieContainer();

        public class MenuTypes
        {
            public const string InApp = "Inapp";
            public const string Secondary = "Secondary";
            public const string Primary = "Primary";
        }
        public class InAppActions
        {
            public const string Ask = "Ask";
            public const string Write = "Write";
            public const string PostJob = "Post Job";
        }
        public class LoginTypes
        {
            /// <summary>
            /// Values stored in loginType and sent as the source in getURLLogin.
            /// checkWeblogoutButAppLogin picks its re-login route by these, and any other value
            /// takes the native route.
            /// </summary>
            public const string Native = "native";
            public const string Google = "gplus";
            public const string Facebook = "facebook";
        }
        public class AppWindows
        {
            public const string LoginWindow = "LoginWindow";
            public const string MainWindow = "MainWindow";
        }

        /// <summary>
        /// Each property forwards to the current appState object, so once loadAppStateFromFiles
        /// replaces that object, the properties read the loaded values.
        /// </summary>
        public static long loginTime {
			get { return appState.sLoginTime;  }
			set { appState.sLoginTime = value; }
		}
		public static string loginType {
			get { return appState.sLoginType;  }
			set { appState.sLoginType = value; }
		}
		public static string loginEmail {
			get { return appState.sLoginEmail;  }
			set { appState.sLoginEmail = value; }
		}
		public static string loginName {
			get { return appState.sLoginName;  }
			set { appState.sLoginName = value; }
		}
		public static string loginId {
			get { return appState.sLoginId;  }
			set { appState.sLoginId = value; }
		}
		public static string loginPasswd {
			get { return appState.sLoginPasswd; }
			set { appState.sLoginPasswd = value; }
		}

		public static bool isLoggedIn {
			get { return appState.sIsLogged;  }
			set { appState.sIsLogged = value; }
		}

		public static string currentPage {
			get { return appState.sCurrentPage;  }
			set {
				// Check the values we accept 
				if (value == null) appState.sCurrentPage = MainWebsiteURL ;
				else if (value != "") {
					// The Uri constructor throws on a relative or malformed string, so the setter
					// passes that exception to the caller.
					Uri newURI = new Uri(value);
					if (newURI.Host != null && (newURI.Host == MainWebsiteHost || newURI.Host.EndsWith("." + MainWebsiteHost))) appState.sCurrentPage = value;
					else appState.sCurrentPage = MainWebsiteURL;
				}
			}
		}

		public static string currentWindow {
			get { return appState.sCurrentWindow;  }
			set { appState.sCurrentWindow = value; }
		}
		public static string siteListVersion {
			get { return appState.sSiteListVersion;  }
			set { appState.sSiteListVersion = value; }
		}
		/// <summary>
		/// Null until setCategoryList is called; the getter hands back the same list object, not a
		/// copy.
		/// </summary>
		private static List<Category> categoryList = null;
		public static List<Category> getCategoryList () {
			return categoryList;
		}
		public static void setCategoryList (List<Category> list) {
			categoryList = list;
		}

		/// <summary>
		/// The key is concatenated unescaped; only the values routed through encodeQueryValue are
		/// escaped.
		/// </summary>
		public static string getURLUserLoggedInCheck (string key) {
			return MainWebsiteURL + "json-request/check-login?key=" + key;
		}
		public static string getURLSiteDetail  (string key) {
			return MainWebsiteURL + "json-request/site-detail?key=" + key;
		}
		public static string getURLSearch (string query) {
			return SearchLink + query;
		}
		public static string getURLNotification(string categoryAddress) {
			if (categoryAddress.EndsWith ("/")) {
				return categoryAddress + "flag-notification";
			} else {
				return categoryAddress + "/flag-notification";
			}
		}
		public static string getURLNotificationCount  (string key) {
			return MainWebsiteURL + "json-request/notification-count?key=" + key;
		}
		public static string getURLMenuList  (string key, string siteURL) {
			// Appends "/json-request/..." straight onto siteURL, the "url" value that
			// downloadSiteListToFiles reads from the site list.
			return siteURL + "/json-request/menu-list?key=" + key;
		}

		private static string encodeQueryValue (string value) {
			// Null becomes an empty value; otherwise EscapeDataString percent-encodes reserved
			// characters, e.g. "a b&c" becomes "a%20b%26c", so a value can't split the query.
			return value == null ? "" : Uri.EscapeDataString (value);
		}

		public static string getURLLogin  (string key, string email, string name, string source, string sourceId) {
			return MainWebsiteURL + "json-request/json-login?key=" + key + "&email=" + encodeQueryValue (email) + "&name=" + encodeQueryValue (name) + "&source=" + encodeQueryValue (source) + "&sourceid=" + encodeQueryValue (sourceId);
		}
		public static string getURLLoginNative  (string key, string email, string password) {
			return MainWebsiteURL + "json-request/json-direct-login?key=" + key + "&email=" + encodeQueryValue (email) + "&password=" + encodeQueryValue (password);
		}
		public static string getURLLogout  (string key) {
			return MainWebsiteURL + "json-request/json-logout?key=" + key;
		}

		public static string getURLFirebaseTokenRegistration (string key, string email, string token) {
			return MainWebsiteURL + "json-request/gcm-register?key=" + key + "&email=" + encodeQueryValue (email) + "&regid=" + encodeQueryValue (token);
		}
		public static string getURLSiteListVersion (string key) {
			return MainWebsiteURL + "json-request/get-version?key=" + key;
		}

		/// <summary>
		/// Expects "sites-count" plus a "sites-list" object keyed "site-0" to "site-(count-1)". It
		/// returns null when the request reports an error. A missing key or a wrongly typed value
		/// throws when cast.
		/// </summary>
		public static List<Site> getSitesList (){
			List<Site> listSites = new List<Site> ();
			JsonValue results = GetResults(getURLSiteDetail (Settings.tempKey));
			// ContainsKey comes first because a successful response need not carry an "error" key.
			if (results.ContainsKey("error") && (bool)results["error"]) {
				Console.WriteLine ("Could not retrieve sites list"); 
				return null;
			}

			int siteCount = (int)results["sites-count"];
			JsonValue sites = results["sites-list"];

			for (int i = 0; i < siteCount; i++) {
				string sitename = "site-" + i;
				JsonValue site = sites [sitename];
				listSites.Add (new Site {
					shortname = (string)site ["shortname"],
					longname = (string)site ["longname"],
					desc = (string)site ["desc"],
					url = (string)site ["url"]
				});
			}
			return listSites;
		}

		public static JsonValue GetResults(string url)
		{
			// The Uri is built outside the try, so a malformed url throws to the caller instead of
			// coming back as an error object.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
			request.ContentType = "application/json";
			request.Method = "GET";
			request.UserAgent = Settings.AgentName;
			request.CookieContainer = Settings.cookies;
			try
			{
				// GetResponse blocks the calling thread and throws WebException both on connection
				// failure and on an HTTP error status.
				using (WebResponse response = request.GetResponse())
				{
					using (Stream stream = response.GetResponseStream())
					{
						// A body that isn't valid JSON throws here and falls to the general catch
						// below, which keeps the exception text as the reason.
						JsonValue json = JsonObject.Load(stream);
						Console.Out.WriteLine("Response: {0}", json.ToString());
						return (json);
					}
				}
			}
			catch (WebException e)
			{
				Console.WriteLine("Cannot retrieve data: " + e);
				JsonObject result = new JsonObject {};
				result["error"] = true;
				// checkWeblogoutButAppLogin tests for this exact reason to tell an unreachable
				// site from a refused login.
				result ["reason"] = AuthenticationResult.ERROR_INTERNET_DISCONNECTED_MSG;
				return(result);
			}
			catch (Exception e)
			{
				Console.WriteLine("Cannot retrieve data: " + e);
				JsonObject result = new JsonObject {};
				result ["error"] = true;
				result ["reason"] = e.ToString();
				return(result);
			}
		}

		/// <summary>
		/// Logged in means the check-login response has "error" false; the result is cast directly,
		/// so the response must carry that key.
		/// </summary>
		public static bool checkIfIsLoggedIn (){
			JsonValue results = GetResults(getURLUserLoggedInCheck(Settings.tempKey));
			return !((bool)results["error"]);
		}

		/// <summary>
		/// Reads the file written by downloadSiteListToFiles, with the same shape as getSitesList.
		/// There is no catch, so a missing or unreadable file throws.
		/// </summary>
		public static List<Site> getSiteListFromFile (){
			string path = getApplicationPath();
			string filename = Path.Combine(path, "siteList.json");
            List<Site> listSites = new List<Site>();
            JsonValue results;
            using (StreamReader sr = File.OpenText(filename)) results = JsonObject.Load(sr);

			int siteCount = (int)results["sites-count"];
			JsonValue sites = results["sites-list"];

			for (int i = 0; i < siteCount; i++) {
				string sitename = "site-" + i;
				JsonValue site = sites [sitename];
				listSites.Add (new Site {
					shortname = (string)site ["shortname"],
					longname = (string)site ["longname"],
					desc = (string)site ["desc"],
					url = (string)site ["url"]
				});
			}
			return listSites;
		}

		public static List<Menu> getMenuListFromFile (string siteName) {
			// Generate the path
			string path = getApplicationPath();
			// downloadSiteListToFiles writes each file as shortname + ".json", so callers pass the
			// site's shortname.
			string filename = Path.Combine(path, siteName + ".json");

			// Read save data from json file and populate the list
			List<Menu> listMenus = new List<Menu>();
			StreamReader sr = null;
			try {
				// Opened outside a using so that only a missing file is caught here; the using
				// below then disposes the reader.
				sr = File.OpenText(filename);
			} catch (FileNotFoundException) {
				Console.WriteLine ("Menu list for site '" + siteName + "' not found.");
				return null;
			}

            JsonValue results;
            using (sr) results = JsonObject.Load(sr);
            int menuCount = (int)results["menu-count"];
			JsonValue menus = results["menu-list"];
			for (int i = 0; i < menuCount; i++) {
				string menuName = "menu-" + i;
				JsonValue menu = menus[menuName];
				Menu m = new Menu ();

				m.fontAwesomeClass = (string)menu ["fontawesome-class"];
				m.name = (string)menu ["name"];
				m.type = (string)menu ["type"];
				// "url-count" drives the inner loop over keys "url-0" to "url-(count-1)".
				m.urlcount = (int)menu ["url-count"];

				for (int j = 0; j < m.urlcount; j++) {
					JsonValue urls = menu ["url-" + j];
					if (urls == null) continue;
					// A null entry is skipped. A string is a bare URL, an object gives a name and
					// URL, and any other JSON type adds nothing.
					if (urls.JsonType == JsonType.String) {
						// No name exists
						m.addUrl ((string)urls);
					} else if (urls.JsonType == JsonType.Object) {
						// Both name and url exists
						string name = (string)urls ["name"];
						string url = (string)urls ["url"];
						m.addUrl (name, url);
					}
				}
				listMenus.Add (m);
			}
			return listMenus;
		}

		private static void replaceFile (string sourcePath, string destinationPath){
			// if destinationPath already exists overwrite
			if (File.Exists(sourcePath)) {
				// File.Move fails when the destination exists, so it is deleted first; when the
				// source is absent nothing changes.
				if (File.Exists (destinationPath)) File.Delete (destinationPath);
				File.Move (sourcePath, destinationPath);
			}
		}

		/// <summary>
		/// With update false, it writes siteList.json and each shortname.json in place. With update
		/// true, it writes ".tmp" files and renames them only after every save worked. It asks for
		/// the version before and after the download and starts again if the two differ. It sets
		/// siteListVersion and saves state only on success; on a failure it deletes the files it
		/// wrote and returns false.
		/// </summary>
		private static bool downloadSiteListToFiles (bool update, string newVersion) {
			// Download and save the external save_data_library file
			if (update == false) {
				Console.WriteLine ("Starting site data download"); 
			} else {
				Console.WriteLine ("Starting site data update"); 
			}
			if (newVersion == null) {
				newVersion = getSiteListVersionFromServer ();
			} 
			if (newVersion == null) {
				Console.WriteLine ("Could not retrieve site list version");
                return false;
			}

            string path = getApplicationPath ();
			string filenameSites;
			if (update) {
				filenameSites = Path.Combine(path, "siteList.json.tmp");
			} else {
				filenameSites = Path.Combine(path, "siteList.json");
			}

			// The site list is fetched again here, not reused from getSitesList.
			JsonValue results = GetResults(getURLSiteDetail (Settings.tempKey));
			if (results.ContainsKey("error") && (bool)results["error"]) {
				return false; 
			}
			// A first-time download that finds siteList.json already present returns true after
			// this request. It writes no menus, changes no version and saves no state.
			if (update == false && File.Exists (filenameSites)) return true;

            try {
                // Save the site list
                using (TextWriter streamWriter = File.CreateText (filenameSites)) {
                    results.Save (streamWriter);
                }
            } catch (IOException e) {
                Console.WriteLine ("SiteList save error: " + e.ToString());
                // Removes a partially written list file, so a later run won't take it as complete.
                File.Delete (filenameSites);
                return false;
            }

            int siteCount = (int)results["sites-count"];
			JsonValue sites = results["sites-list"];
			// Tracks every menu file written, so a failure anywhere can delete them all. In
			// download mode these are the final .json names.
			List<string> sitesSavedForUpdate = new List<string> ();
			bool shouldDump = false;
			for (int i = 0; i < siteCount; i++) {
				string sitename = "site-" + i;
				JsonValue site = sites [sitename];

				string siteURL = (string)site ["url"];
				string shortname = (string)site ["shortname"];
				JsonValue data = GetResults(getURLMenuList (Settings.tempKey, siteURL));
				// shouldDump holds a save failure from an earlier site; it is acted on only at the
				// next site, after that site's menu request has already been made.
				if (shouldDump || (data.ContainsKey("error") && (bool)data["error"])) {
					// cleanup previous saves
					File.Delete (filenameSites);

					foreach (string filename in sitesSavedForUpdate) {
						File.Delete (filename);
					}
                    return false;
				}
                string siteFileName;
                if (update) siteFileName = Path.Combine (path, shortname + ".json.tmp");
                else siteFileName = Path.Combine (path, shortname + ".json");
                try {
                    // Save the menu list for the site
                    using (TextWriter sw = File.CreateText (siteFileName)) {
                        data.Save (sw);
                    }
                    sitesSavedForUpdate.Add (siteFileName);
                } catch (IOException e) {
                    Console.WriteLine ("Site save error: " + e.ToString());
                    shouldDump = true;
                } 

			}
			// A failed save of the last site is only seen here, after the loop.
			if (shouldDump) {
				File.Delete (filenameSites);
				sitesSavedForUpdate.ForEach (File.Delete);
				return false;
			}

			if (update) {
				// Substring drops the trailing ".tmp": "siteList.json.tmp" becomes
				// "siteList.json". The list is replaced first, then each menu file.
				replaceFile (filenameSites, filenameSites.Substring (0, filenameSites.Length-4));
				foreach (string filename in sitesSavedForUpdate) {
					replaceFile (filename, filename.Substring (0, filename.Length-4));
				}
			}


			// If the version moved during the download, the call repeats in the same mode with the
			// new version. In update mode the files replaced above are then written and replaced
			// again; there is no limit on repeats.
			string newVersionFromServer = getSiteListVersionFromServer ();
			if (newVersionFromServer == null) {
				Console.WriteLine ("Could not retrieve new site list version");
				return false;
			} else if (!newVersion.Equals (newVersionFromServer)) {
				Console.WriteLine ("Version changed during download to '"+ newVersionFromServer +"'. Restarting download process.");
				return downloadSiteListToFiles (update, newVersionFromServer);
			} 
			// siteListVersion changes only here, so after any failure siteListNeedsUpdating keeps
			// reporting true.
			siteListVersion = newVersion;
			saveAppStateToFiles ();
			if (update == false) {
				Console.WriteLine ("Site data download finished"); 
			} else {
				Console.WriteLine ("Site data update finished"); 
			}
            return true;
		}

		/// <summary>
		/// Returns null when the server reports an error or sends no "version"; a non-string
		/// version throws on the cast.
		/// </summary>
		public static string getSiteListVersionFromServer () {
			JsonValue results = GetResults(getURLSiteListVersion (Settings.tempKey));
			if (results.ContainsKey ("error") && (bool)results ["error"]) {
				return null;
			}
			if (!results.ContainsKey ("version")) {
				return null;
			}
			return (string) results ["version"];
		}

		/// <summary>
		/// An unreachable server reports false, not true. The out value can be passed to
		/// updateSiteList to skip a second version request. For example, a stored "" against a
		/// server "3" gives true.
		/// </summary>
		public static bool siteListNeedsUpdating (out string newVersion) {
			newVersion = getSiteListVersionFromServer ();
			if (newVersion == null) {
				return false;
			}
			string currentVersion = Settings.siteListVersion;

			return !newVersion.Equals (currentVersion);
		}

		public static bool downloadSiteList (string newVersion) {
			return downloadSiteListToFiles (false, newVersion);
		}

		public static bool updateSiteList (string newVersion) {
			return downloadSiteListToFiles (true, newVersion);
		}

        /// <summary>
        /// Returns 0 when logged out, when the request reports an error, or when "flg-notification"
        /// is false. The response must carry both flags, because they are cast directly.
        /// </summary>
        public static int getNotificationCount () {
            if (Settings.isLoggedIn == false) return 0;
            JsonValue results = GetResults(getURLNotificationCount (Settings.tempKey));
            if ((bool)results["error"]) {
                Console.WriteLine ("Could not retrieve notification count");
                return 0;
            }
            if ((bool)results["flg-notification"]) {
                return (int) results["flg-notification-count"];
            }
            return 0;
        }

		public static bool isPrivitroLink (string url) {
			// Null and about:blank count as the app's own links.
			if (url == null || url == "about:blank") {
				return true;
			}
			// The Uri constructor throws on a relative string, so callers must pass absolute URLs.
			Uri newURI = new Uri(url);
			if (newURI.Host != null && (newURI.Host == MainWebsiteHost || newURI.Host.EndsWith("." + MainWebsiteHost))) return true;
			if (url != null && url.StartsWith (GoogleSearchUrlPrefix)) return isPrivitroLink (url.Substring (GoogleSearchUrlPrefix.Length));
			return false;

		}

        public static bool isPrivitroLoginLink (string url) {
            if (url == null) {
                return false;
            }
			// The match is a substring anywhere in the string, not a test of host and path.
			if (url.Contains(LoginUrl)) {
				return true;
			}
			if (url.Contains(RegisterUrl)) {
				return true;
			}
            return false;
        }

		public static void sendFirebaseTokenToServer (string userEmail, string firebaseToken){
			// Sends the request and discards the result, so a failed registration is visible only
			// in the console log.
			GetResults(getURLFirebaseTokenRegistration (Settings.tempKey, userEmail, firebaseToken));
		}

		public static JsonValue GetResultsFromGoogle(string url)
		{
			// Unlike GetResults, this sets no user agent or content type and catches nothing, so
			// network and parse exceptions reach the caller; it still shares the cookie container.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));

			request.CookieContainer = Settings.cookies;
			using (WebResponse response = request.GetResponse())
			{
				using (Stream stream = response.GetResponseStream())
				{
					JsonValue json = JsonObject.Load(stream);
					Console.Out.WriteLine("Response: {0}", json.ToString());
					return (json);
				}
			}
		}

		/// <summary>
		/// Property names follow the snake_case keys that getGoogleInfo reads.
		/// </summary>
		public class GoogleInfo{
			public string email{get; set;}
			public string family_name{get; set;}
			public string given_name{get; set;}
			public string id{get; set;}
			public string name{get; set;}
			public string picture{get; set;}
			public bool verified_email{get; set;}
		}

		public static GoogleInfo getGoogleInfo (JsonValue val){
			// Each key must be present and of the cast type; "verified_email" must be a JSON
			// boolean.
			GoogleInfo info = new GoogleInfo {
				email = (string)val["email"],
				family_name = (string)val["family_name"],
				given_name = (string)val["given_name"],
				id = (string)val["id"],
				name = (string)val["name"],
				picture = (string)val["picture"],
				verified_email = (bool)val["verified_email"]
			};
			return info;
		}

		/// <summary>
		/// Serializes the container with BinaryFormatter and returns the bytes as Base64 text; any
		/// exception returns string.Empty instead of throwing.
		/// </summary>
		static string SerializeCookiesToString(CookieContainer cookieContainer) {
			string cookiesString;
			using (MemoryStream fs = new MemoryStream()) {
				try {

					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(fs,cookieContainer);

					cookiesString = Convert.ToBase64String(fs.ToArray());
				}
				catch(Exception) {
					return string.Empty;
				}
			}
			return cookiesString;
		}

		/// <summary>
		/// Any failure in decoding or deserializing gives a fresh, empty container, so the app
		/// starts with no cookies instead of failing.
		/// </summary>
		static CookieContainer DeSerializeCookiesFromString(string cookies)
		{
			try
			{
				using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(cookies)))
				{
					BinaryFormatter bf = new BinaryFormatter();
					return (CookieContainer)bf.Deserialize(ms);
				}
			}
			catch (Exception)
			{
				return new CookieContainer();
			}
		}

		private static void saveAppCookiesToFile (System.Net.CookieContainer appCookies){
			string docFolder = getApplicationPath();
			// Despite the ".json" name, the file holds the Base64 text from
			// SerializeCookiesToString.
			string cookiesFilename = Path.Combine(docFolder, "cookies.json");

			string encodedCookies = SerializeCookiesToString (appCookies);
			File.WriteAllText (cookiesFilename, encodedCookies);

		}
		/// <summary>
		/// ReadAllText throws when the file is missing, and loadAppStateFromFiles doesn't check for
		/// it, so isAppStateSaved should be true before loading.
		/// </summary>
		private static CookieContainer loadAppCookiesFromFile() {
			string docFolder = getApplicationPath();
			string cookiesFilename = Path.Combine(docFolder, "cookies.json");

			string encodedCookies = File.ReadAllText (cookiesFilename);
			return DeSerializeCookiesFromString (encodedCookies);
				
		}

		private static void saveAppStateToFile (AppState appState) {
			string docFolder = getApplicationPath();
			string jsonFilename = Path.Combine(docFolder, "appState.json");
			// sLoginPasswd is left out by JsonIgnore, so after a load loginPasswd keeps its
			// initializer value until set again in this run.
			string json = JsonConvert.SerializeObject (appState);
			File.WriteAllText (jsonFilename, json);
		}

		private static AppState loadAppStateFromFile(){
			string docFolder = getApplicationPath();
			string jsonFilename = Path.Combine(docFolder, "appState.json");
			String json = File.ReadAllText (jsonFilename);
			// Deserializing the JSON literal null gives null, which loadAppStateFromFiles replaces
			// with a new AppState.
			return JsonConvert.DeserializeObject<AppState> (json);
		}

		/// <summary>
		/// Both files must exist, because loadAppStateFromFiles reads both without checking.
		/// </summary>
		public static bool isAppStateSaved(){
			string cookiesFilename = Path.Combine(getApplicationPath(), "cookies.json");
			string stateFilename = Path.Combine(getApplicationPath(), "appState.json");
			if (File.Exists(cookiesFilename) && File.Exists(stateFilename)) {
				return true;
			} else {
				return false;
			}
		}

		public static string getApplicationPath() {
			// Every file this class writes — state, cookies, site list and menus — lives in this
			// one folder.
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		}

		/// <summary>
		/// Called by downloadSiteListToFiles after a successful download, so a new siteListVersion
		/// is stored with the current cookies.
		/// </summary>
		public static void saveAppStateToFiles(){
			saveAppCookiesToFile (Settings.cookies);
			saveAppStateToFile (appState);
			Console.WriteLine ("SAVED APP STATE TO FILE");
		}

		public static void loadAppStateFromFiles() {
			// Cookies load before the state; both are replaced outright, not merged.
			Settings.cookies = loadAppCookiesFromFile ();
			Settings.appState = loadAppStateFromFile ();
			if (appState == null) {
				appState = new AppState ();
			}
			// The timeout runs first, so an expired login is cleared and the server check that
			// follows returns at once.
			checkLoginTimeout ();
			// This is async void: the check-login request runs synchronously before its first
			// await, but any re-login finishes after this method returns, so isLoggedIn may change
			// later.
			checkWeblogoutButAppLogin ();
			Console.WriteLine ("LOADED APP STATE FROM FILE");
		}

		public static async void checkWeblogoutButAppLogin () {
			if (!Settings.isLoggedIn) return;
			// Runs only when the app holds a login that the server no longer recognises; a
			// re-login of the stored kind follows.
			if (!checkIfIsLoggedIn ()) {
				JsonValue results;
				if (Settings.loginType == Settings.LoginTypes.Google) {
					string urlLogin = Settings.getURLLogin (Settings.tempKey, Settings.loginEmail, Settings.loginName, Settings.LoginTypes.Google, Settings.loginId);
					// Task.Run moves the blocking GetResults call off the calling thread; cookies
					// from a successful re-login land in the shared container.
					results = await Task.Run<JsonValue>(() => {
						return Settings.GetResults(urlLogin);
					});
				} else if (Settings.loginType == Settings.LoginTypes.Facebook) {
					string urlLogin = Settings.getURLLogin (Settings.tempKey, Settings.loginEmail, Settings.loginName, Settings.LoginTypes.Facebook, Settings.loginId);
					results = await Task.Run<JsonValue>(() => {
						return Settings.GetResults(urlLogin);
					});
				} else {
					// loginPasswd is not restored from appState.json, so after a fresh load it
					// holds only a value set during this run.
					string urlLoginNative = Settings.getURLLoginNative (Settings.tempKey, Settings.loginEmail, Settings.loginPasswd);
					results = await Task.Run<JsonValue>(() => {
						return Settings.GetResults(urlLoginNative);
					});
				}
				// A login that the site refuses ends the app's login; a site that cannot be reached
				// leaves it to the next check.
				if ((bool)results ["error"] && !(results.ContainsKey ("reason") && (string)results ["reason"] == AuthenticationResult.ERROR_INTERNET_DISCONNECTED_MSG)) {
					Settings.isLoggedIn = false;
				}
			}
		}

		/// <summary>
		/// Clears the login once loginCookieTimeout has passed, resetting the cookies, time, type
		/// and email; name and id keep their values.
		/// </summary>
		private static void checkLoginTimeout () {
			if (!Settings.isLoggedIn) {
				return;
			}
			// For example, a login 181 days old gives 15,638,400,000 ms elapsed, which reaches
			// 15,552,000,000, so it is cleared. A logged-in state with loginTime 0 always expires.
			if (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - Settings.loginTime >= Settings.loginCookieTimeout) {
				Settings.isLoggedIn = false;
				Settings.cookies = new CookieContainer ();
				Settings.loginTime = 0;
				Settings.loginType = "";
				Settings.loginEmail = "";
			}

		}
	}
}

// The web site's server, replaced: a small HTTP server on a loopback address that answers the app's
// json-request calls and serves small HTML pages, reading site.json on every request. Each answer
// is written to standard output as one line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Site
{
	public static class Server
	{
		static string prefix;
		static string dataFile;
		static readonly ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();
		static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
		static readonly ConcurrentDictionary<string, JObject> madeAccounts = new ConcurrentDictionary<string, JObject>();
		static readonly ConcurrentDictionary<string, int> readUpTo = new ConcurrentDictionary<string, int>();

		public static int Main(string[] args)
		{
			prefix = null;
			dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.json");
			for (int i = 0; i + 1 < args.Length; i += 2) {
				if (args[i] == "--listen") prefix = args[i + 1];
				else if (args[i] == "--data") dataFile = Path.GetFullPath(args[i + 1]);
			}
			if (prefix == null || !new Uri(prefix).IsLoopback) {
				Console.Error.WriteLine("usage: Site.exe --listen http://127.0.0.1:PORT/ [--data site.json]");
				return 2;
			}
			if (!prefix.EndsWith("/")) prefix += "/";
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Console.WriteLine("listening on " + prefix + " with " + dataFile);
			while (true) {
				var context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		static string Absolute(string path) { return prefix + path; }

		static JObject Data() { return JObject.Parse(File.ReadAllText(dataFile)); }

		static JObject Account(JObject data, string email)
		{
			if (string.IsNullOrEmpty(email)) return null;
			var found = data["accounts"].Cast<JObject>().FirstOrDefault(a => (string)a["email"] == email);
			return found ?? (madeAccounts.TryGetValue(email, out var made) ? made : null);
		}

		static void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			string body, type = "application/json", summary;
			try {
				var data = Data();
				var path = string.Join("/", request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
				var query = request.QueryString;
				var cookie = request.Cookies["session"]?.Value;
				string email = cookie != null && sessions.TryGetValue(cookie, out var e) ? e : null;
				int json = path.IndexOf("json-request/", StringComparison.Ordinal);
				if (json >= 0) {
					var result = Json(data, path.Substring(0, json).TrimEnd('/'), path.Substring(json + 13), query, email, response);
					body = result.ToString(Formatting.None);
					summary = body;
				} else {
					body = Page(data, path, query, email);
					type = "text/html";
					summary = "page";
				}
				Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + summary);
			} catch (Exception ex) {
				response.StatusCode = 500;
				body = "{\"error\":true,\"reason\":\"" + ex.Message.Replace("\"", "'") + "\"}";
				Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> 500 " + ex.Message);
			}
			var bytes = Encoding.UTF8.GetBytes(body);
			response.ContentType = type + "; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		static JObject Error(string reason) { return new JObject { ["error"] = true, ["reason"] = reason }; }

		static void StartSession(HttpListenerResponse response, string email)
		{
			var id = Guid.NewGuid().ToString("N");
			sessions[id] = email;
			response.AppendHeader("Set-Cookie", "session=" + id + "; Path=/");
		}

		static int Unread(JObject account)
		{
			var all = account["notifications"]?.Count() ?? 0;
			return all - readUpTo.GetOrAdd((string)account["email"], 0);
		}

		static JObject Json(JObject data, string sitePath, string call, System.Collections.Specialized.NameValueCollection query, string email, HttpListenerResponse response)
		{
			if (string.IsNullOrEmpty(query["key"]))
				return Error("Missing API key");
			switch (call) {
				case "check-login":
					return email == null ? Error("Not logged in") : new JObject { ["error"] = false, ["email"] = email };
				case "get-version":
					return new JObject { ["error"] = false, ["version"] = (string)data["version"] };
				case "site-detail": {
					var list = new JObject();
					var sites = data["sites"].Cast<JObject>().ToList();
					for (int i = 0; i < sites.Count; i++)
						list["site-" + i] = new JObject { ["shortname"] = sites[i]["shortname"], ["longname"] = sites[i]["longname"], ["desc"] = sites[i]["desc"], ["url"] = Absolute((string)sites[i]["path"]) };
					return new JObject { ["error"] = false, ["sites-count"] = sites.Count, ["sites-list"] = list };
				}
				case "menu-list": {
					var site = data["sites"].Cast<JObject>().FirstOrDefault(s => (string)s["path"] == sitePath);
					if (site == null)
						return Error("No site at /" + sitePath);
					var list = new JObject();
					var menus = site["menus"].Cast<JObject>().ToList();
					for (int i = 0; i < menus.Count; i++) {
						var urls = menus[i]["urls"].ToList();
						var menu = new JObject { ["fontawesome-class"] = menus[i]["fontawesome-class"], ["name"] = menus[i]["name"], ["type"] = menus[i]["type"], ["url-count"] = urls.Count };
						for (int j = 0; j < urls.Count; j++)
							menu["url-" + j] = urls[j].Type == JTokenType.String ? (JToken)Absolute((string)urls[j]) : new JObject { ["name"] = urls[j]["name"], ["url"] = Absolute((string)urls[j]["url"]) };
						list["menu-" + i] = menu;
					}
					return new JObject { ["error"] = false, ["menu-count"] = menus.Count, ["menu-list"] = list };
				}
				case "json-direct-login": {
					var account = Account(data, query["email"]);
					if (string.IsNullOrEmpty(query["email"]) || string.IsNullOrEmpty(query["password"]))
						return Error("Email and password are required");
					if (account == null || account["password"] == null || (string)account["password"] != query["password"])
						return Error("Wrong email or password");
					Thread.Sleep((int?)account["delay-ms"] ?? 0);
					StartSession(response, (string)account["email"]);
					return new JObject { ["error"] = false, ["name"] = account["name"] };
				}
				case "json-login": {
					if (string.IsNullOrEmpty(query["email"]))
						return Error("An email is required");
					if (query["source"] != "facebook" && query["source"] != "gplus")
						return Error("Unknown login source");
					var account = Account(data, query["email"]) ?? madeAccounts.GetOrAdd(query["email"], m => new JObject {
						["email"] = m, ["name"] = query["name"], ["source"] = query["source"], ["sourceid"] = query["sourceid"], ["notifications"] = new JArray()
					});
					StartSession(response, (string)account["email"]);
					return new JObject { ["error"] = false, ["name"] = account["name"] };
				}
				case "json-logout":
					if (email == null)
						return Error("Not logged in");
					foreach (var session in sessions.Where(s => s.Value == email).ToList())
						sessions.TryRemove(session.Key, out _);
					return new JObject { ["error"] = false };
				case "notification-count": {
					var account = Account(data, email);
					if (account == null)
						return Error("Not logged in");
					int unread = Unread(account);
					return new JObject { ["error"] = false, ["flg-notification"] = unread > 0, ["flg-notification-count"] = unread };
				}
				case "gcm-register":
					if (string.IsNullOrEmpty(query["email"]) || string.IsNullOrEmpty(query["regid"]))
						return Error("Email and token are required");
					tokens[query["email"]] = query["regid"];
					return new JObject { ["error"] = false };
				default:
					return Error("Unknown call " + call);
			}
		}

		static string Page(JObject data, string path, System.Collections.Specialized.NameValueCollection query, string email)
		{
			if (path == "slow")
				Thread.Sleep(8000);
			var sites = data["sites"].Cast<JObject>().ToList();
			var site = sites.Where(s => (string)s["path"] != "" && (path == (string)s["path"] || path.StartsWith((string)s["path"] + "/"))).FirstOrDefault() ?? sites.First();
			var account = Account(data, email);
			var html = new StringBuilder();
			var title = (string)site["longname"] + (path == "" ? "" : " - " + path);
			html.Append("<html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body>");
			html.Append("<p>" + (account == null ? "Not signed in" : "Signed in as " + WebUtility.HtmlEncode((string)account["name"])) + "</p>");
			if (path.EndsWith("flag-notification")) {
				if (account == null) {
					html.Append("<p>Sign in to see your notifications</p>");
				} else {
					foreach (var n in account["notifications"])
						html.Append("<p>Notification: " + WebUtility.HtmlEncode((string)n) + "</p>");
					readUpTo[(string)account["email"]] = account["notifications"].Count();
				}
			}
			if (path == "search")
				html.Append("<p>Search results for: " + WebUtility.HtmlEncode(query["q"] ?? "") + "</p>");
			foreach (var s in sites) {
				html.Append("<a href=\"" + Absolute((string)s["path"]) + "\">" + WebUtility.HtmlEncode((string)s["longname"]) + "</a>");
				if (s != site)
					continue;
				foreach (var menu in s["menus"])
					foreach (var url in menu["urls"])
						html.Append("<a href=\"" + Absolute(url.Type == JTokenType.String ? (string)url : (string)url["url"]) + "\">" + WebUtility.HtmlEncode(url.Type == JTokenType.String ? (string)menu["name"] : (string)url["name"]) + "</a>");
			}
			html.Append("<a href=\"" + Absolute("login") + "\">Login</a><a href=\"" + Absolute("register") + "\">Register</a>");
			html.Append("<a href=\"https://www.example.org/\">Elsewhere</a><a href=\"" + Absolute("slow") + "\">Slow page</a>");
			html.Append("</body></html>");
			return html.ToString();
		}
	}
}

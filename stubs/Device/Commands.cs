// The phone's typed commands: taps, typing, the system screens' answers, Firebase, intents and keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api;
using Firebase.Messaging;
using Xamarin.Facebook.Login;
using Xamarin.Forms;

namespace Device
{
	public static class Commands
	{
		public static string Describe(PendingResult screen)
		{
			switch (screen.Intent.Action) {
				case GoogleSignInApi.SignInAction: return "Google sign-in (google ID NAME EMAIL / google cancel / google error CODE)";
				case LoginManager.LoginAction: return "Facebook login (facebook ID NAME [EMAIL] / facebook cancel / facebook error TEXT)";
				case Intent.ActionChooser: return "file chooser (pick PATH / pick cancel)";
				default: return screen.Intent.Action;
			}
		}

		/// <summary>Words of a command; a double-quoted part is one word.</summary>
		static List<string> Words(string text)
		{
			return Regex.Matches(text, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
		}

		static string Unquote(string text)
		{
			return text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
		}

		static void NotOnScreen(string what) { Phone.Say("not on the screen: " + what); }

		static PendingResult Waiting(string action)
		{
			var screen = ActivityThread.Screens.LastOrDefault(s => s.Intent.Action == action);
			if (screen == null)
				Phone.Say("no such screen is waiting");
			return screen;
		}

		static Intent Extras(params string[] pairs)
		{
			var intent = new Intent();
			for (int i = 0; i + 1 < pairs.Length; i += 2)
				if (pairs[i + 1] != null)
					intent.PutExtra(pairs[i], pairs[i + 1]);
			return intent;
		}

		public static void Run(string line)
		{
			int space = line.IndexOf(' ');
			var name = space < 0 ? line : line.Substring(0, space);
			var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			var words = Words(rest);
			Screen.Render();
			switch (name) {
				case "tap": {
					var text = Unquote(rest);
					var target = Screen.Tappable.FirstOrDefault(t => t.Key == text);
					if (target.Value == null) NotOnScreen(text); else target.Value();
					break;
				}
				case "type": {
					var entry = Screen.Entries.Where(e => e.Placeholder != null && (rest == e.Placeholder || rest.StartsWith(e.Placeholder + " ")))
						.OrderByDescending(e => e.Placeholder.Length).FirstOrDefault();
					if (entry == null) NotOnScreen(rest); else entry.Text = Unquote(rest.Substring(entry.Placeholder.Length).Trim());
					break;
				}
				case "search": {
					var bar = Screen.SearchBars.FirstOrDefault();
					if (bar == null) { NotOnScreen("search bar"); break; }
					if (rest != "") bar.Text = rest;
					((ISearchBarController)bar).OnSearchButtonPressed();
					break;
				}
				case "link": {
					var web = Screen.WebViews.LastOrDefault();
					var link = web?.Links.FirstOrDefault(l => l.Value == rest || l.Key == rest);
					if (link?.Value == null) NotOnScreen(rest); else web.TapLink(link.Value.Value);
					break;
				}
				case "pull": {
					var layout = Screen.Pullable.LastOrDefault();
					if (layout == null) NotOnScreen("a page to pull");
					else if (!layout.Layout.Pull()) Phone.Say("the page is not at its top");
					break;
				}
				case "upload": {
					var web = Screen.WebViews.LastOrDefault();
					if (web == null || !web.RequestFile(null)) NotOnScreen("a file input");
					break;
				}
				case "pick": {
					var screen = Waiting(Intent.ActionChooser);
					if (screen == null) break;
					if (rest == "cancel")
						ActivityThread.DeliverResult(screen, Result.Canceled, null);
					else
						ActivityThread.DeliverResult(screen, Result.Ok, new Intent { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(rest)).AbsoluteUri) });
					break;
				}
				case "facebook": {
					var screen = Waiting(LoginManager.LoginAction);
					if (screen == null) break;
					if (rest == "cancel")
						ActivityThread.DeliverResult(screen, Result.Canceled, null);
					else if (words.Count > 0 && words[0] == "error")
						ActivityThread.DeliverResult(screen, Result.Canceled, Extras("error", rest.Substring(5).Trim()));
					else if (words.Count >= 2)
						ActivityThread.DeliverResult(screen, Result.Ok, Extras("id", words[0], "name", words[1], "email", words.Count > 2 ? words[2] : null));
					else
						Phone.Say("facebook ID NAME [EMAIL] / facebook cancel / facebook error TEXT");
					break;
				}
				case "google": {
					var screen = Waiting(GoogleSignInApi.SignInAction);
					if (screen == null) break;
					if (rest == "cancel")
						ActivityThread.DeliverResult(screen, Result.Canceled, new Intent().PutExtra("status", 12501));
					else if (words.Count >= 2 && words[0] == "error")
						ActivityThread.DeliverResult(screen, Result.Canceled, new Intent().PutExtra("status", int.Parse(words[1])));
					else if (words.Count >= 3)
						ActivityThread.DeliverResult(screen, Result.Ok, Extras("id", words[0], "name", words[1], "email", words[2]));
					else
						Phone.Say("google ID NAME EMAIL / google cancel / google error CODE");
					break;
				}
				case "push": {
					var plain = words.TakeWhile(w => !w.Contains("=")).ToList();
					var data = words.Skip(plain.Count).Where(w => w.Contains("=")).ToDictionary(w => w.Substring(0, w.IndexOf('=')), w => w.Substring(w.IndexOf('=') + 1));
					var notification = plain.Count > 0 ? new RemoteMessage.Notification(plain[0], plain.Count > 1 ? plain[1] : null) : null;
					var message = new RemoteMessage("site", notification, data);
					ActivityThread.StartService<FirebaseMessagingService>(FirebaseMessagingService.MessagingEvent, s => s.OnMessageReceived(message));
					break;
				}
				case "firebase": {
					if (words.Count < 1) { Phone.Say("firebase URL [SITEURL]"); break; }
					var intent = new Intent(ActivityThread.Current, ActivityThread.Current.GetType());
					intent.PutExtra("google.message_id", "0:" + DateTime.Now.Ticks);
					intent.PutExtra("from", "site");
					intent.PutExtra("url", words[0]);
					if (words.Count > 1) intent.PutExtra("siteurl", words[1]);
					ActivityThread.StartActivity(intent);
					break;
				}
				case "notification": {
					if (!int.TryParse(rest, out int n) || n < 1 || n > ActivityThread.Shade.Count) NotOnScreen("notification " + rest);
					else ActivityThread.TapNotification(n - 1);
					break;
				}
				case "open":
					ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(rest)));
					break;
				case "token":
					Firebase.Iid.FirebaseInstanceId.Instance.Refresh();
					break;
				case "ok": {
					var dialog = ActivityThread.Dialogs.LastOrDefault();
					if (dialog == null) NotOnScreen("an alert"); else dialog.PressOk();
					break;
				}
				case "back": {
					int times = rest == "" ? 1 : int.Parse(rest);
					for (int i = 0; i < times && !ActivityThread.Current.IsFinishing; i++)
						ActivityThread.Current.OnBackPressed();
					break;
				}
				case "home":
					ActivityThread.SendAway();
					break;
				case "resume":
					ActivityThread.BringBack();
					break;
				case "quit":
					if (ActivityThread.Current.IsFinishing) Android.OS.Looper.MainLooper.Quit(); else ActivityThread.Current.Finish();
					break;
				default:
					Phone.Say("unknown command: " + name);
					break;
			}
		}
	}
}

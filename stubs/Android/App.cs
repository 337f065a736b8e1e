// Stand-in for Android.App: activities, services, dialogs, notifications and pending intents, and
// ActivityThread, the part of the phone that runs the app's components and keeps what is on screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Views.SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
	}

	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class ActionBar : Java.Lang.Object
	{
		public bool IsShowing { get; private set; } = true;
		/// <summary>
		/// SetIcon ignores the id in this stub, unlike Android, where it sets the icon the action
		/// bar shows.
		/// </summary>
		public void SetIcon(int resId) { }
		public void Hide() { IsShowing = false; }
	}

	public class FragmentManager : Java.Lang.Object { }

	public class Activity : Context
	{
		public Intent Intent { get; set; }
		public ActionBar ActionBar { get; } = new ActionBar();
		public FragmentManager FragmentManager { get; } = new FragmentManager();
		public bool IsFinishing { get; private set; }

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnRestart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnNewIntent(Intent intent) { }
		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		public virtual void OnBackPressed() { Finish(); }

		public void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			ActivityThread.Finish(this);
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			ActivityThread.StartActivityForResult(intent, requestCode);
		}
	}

	public class Service : Context
	{
		public virtual void OnCreate() { }
		public virtual void OnDestroy() { }
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal Action onDismiss;
		public virtual string Title { get; protected set; }
		public virtual string Message { get; protected set; }
		public void Show() { ActivityThread.ShowDialog(this); }
		public void Dismiss()
		{
			ActivityThread.Dialogs.Remove(this);
			onDismiss?.Invoke();
		}
		/// <summary>The positive button, as the phone's "ok" presses it.</summary>
		public virtual void PressOk() { Dismiss(); }
	}

	public class AlertDialog : Dialog
	{
		string positiveText;
		EventHandler<DialogClickEventArgs> positiveHandler;

		public string ButtonText => positiveText;

		public override void PressOk()
		{
			Dismiss();
			positiveHandler?.Invoke(this, new DialogClickEventArgs(-1));
		}

		public class Builder
		{
			readonly AlertDialog dialog = new AlertDialog();
			public Builder(Context context) { }
			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				dialog.positiveText = text;
				dialog.positiveHandler = handler;
				return this;
			}
			/// <summary>
			/// Create returns the same AlertDialog on every call in this stub, unlike Android,
			/// where each create() builds a new dialog.
			/// </summary>
			public AlertDialog Create() { return dialog; }
		}
	}

	public class DialogFragment : Java.Lang.Object
	{
		public Bundle Arguments { get; set; }
		public Activity Activity { get; private set; }

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) { return new Dialog(); }
		public virtual void OnDismiss(IDialogInterface dialog) { }

		/// <summary>
		/// The manager and tag are ignored in this stub, and the dialog is built within this call.
		/// Android instead adds the fragment under the tag through a fragment transaction that runs
		/// later.
		/// </summary>
		public void Show(FragmentManager manager, string tag)
		{
			Activity = ActivityThread.Current;
			var dialog = OnCreateDialog(null);
			dialog.onDismiss = () => OnDismiss(dialog);
			dialog.Show();
		}
	}

	[Flags]
	public enum NotificationDefaults { Sound = 1, Vibrate = 2, Lights = 4, All = -1 }

	[Flags]
	public enum PendingIntentFlags { UpdateCurrent = 0x08000000, OneShot = 0x40000000 }

	public class PendingIntent : Java.Lang.Object
	{
		public Intent Intent { get; private set; }
		int requestCode;
		static readonly List<PendingIntent> made = new List<PendingIntent>();

		/// <summary>
		/// As on Android, a request code and an intent equal to an earlier one's, extras aside, give
		/// that same PendingIntent; UpdateCurrent gives it the new intent's extras.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
		{
			var same = made.FirstOrDefault(p => p.requestCode == requestCode && p.Intent.Action == intent.Action && p.Intent.Component == intent.Component
				&& p.Intent.Data?.ToString() == intent.Data?.ToString() && p.Intent.Type == intent.Type && p.Intent.Categories.SequenceEqual(intent.Categories));
			if (same == null)
				made.Add(same = new PendingIntent { Intent = intent, requestCode = requestCode });
			else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
				same.Intent = intent;
			return same;
		}

		/// <summary>
		/// OneShot is ignored in this stub, so Send can be repeated, unlike Android, where a
		/// PendingIntent made with that flag can be sent only once.
		/// </summary>
		public void Send() { ActivityThread.StartActivity(Intent); }
	}

	public class Notification : Java.Lang.Object
	{
		public string Title { get; private set; }
		public string Text { get; private set; }
		public int SmallIcon { get; private set; }
		public bool AutoCancel { get; private set; }
		public PendingIntent ContentIntent { get; private set; }

		public class Builder
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			/// <summary>
			/// The defaults are dropped in this stub, unlike Android, where the builder keeps them
			/// to set the notification's sound, vibration and lights.
			/// </summary>
			public Builder SetDefaults(NotificationDefaults defaults) { return this; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Notification Build() { return n; }
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify(int id, Notification notification)
		{
			ActivityThread.Post(() => {
				ActivityThread.Shade.RemoveAll(e => e.Key == id);
				ActivityThread.Shade.Add(new KeyValuePair<int, Notification>(id, notification));
			});
		}
	}

	/// <summary>An activity started for a result: a system screen that waits for the phone's answer.</summary>
	public class PendingResult
	{
		public int RequestCode;
		public Intent Intent;
	}

	/// <summary>
	/// Runs the app's activity, services and receivers on the main looper, and holds what the phone
	/// shows besides the app: dialogs, the notification shade, system screens and links handed out.
	/// </summary>
	public static class ActivityThread
	{
		public static Activity Current { get; private set; }
		public static Assembly AppAssembly { get; private set; }
		public static bool Started { get; private set; }
		public static event Action Finished;

		public static readonly List<Dialog> Dialogs = new List<Dialog>();
		public static readonly List<KeyValuePair<int, Notification>> Shade = new List<KeyValuePair<int, Notification>>();
		public static readonly List<PendingResult> Screens = new List<PendingResult>();
		public static readonly List<string> HandedOut = new List<string>();
		static readonly List<KeyValuePair<Context, KeyValuePair<BroadcastReceiver, IntentFilter>>> receivers = new List<KeyValuePair<Context, KeyValuePair<BroadcastReceiver, IntentFilter>>>();

		public static void Post(Action action) { Looper.MainLooper.Post(action); }

		static void OnMain(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread) action(); else Post(action);
		}

		/// <summary>Creates the activity and runs OnCreate, OnStart and OnResume with the intent.</summary>
		public static void Launch(Type activityType, Intent intent)
		{
			AppAssembly = activityType.Assembly;
			if (LinkHosts.Count == 0)
				LinkHosts = AppLinkHosts(AppAssembly);
			var activity = (Activity)System.Activator.CreateInstance(activityType);
			activity.Intent = intent;
			Current = activity;
			activity.OnCreate(null);
			activity.OnStart();
			activity.OnResume();
			Started = true;
		}

		public static void SendAway()
		{
			if (Current == null || !Started) return;
			Current.OnPause();
			Current.OnStop();
			Started = false;
		}

		public static void BringBack()
		{
			if (Current == null || Started) return;
			Current.OnRestart();
			Current.OnStart();
			Current.OnResume();
			Started = true;
		}

		internal static void Finish(Activity activity)
		{
			Post(() => {
				if (Started) {
					activity.OnPause();
					activity.OnStop();
					Started = false;
				}
				activity.OnDestroy();
				Finished?.Invoke();
			});
		}

		/// <summary>An intent for the app's activity comes in through OnNewIntent; a VIEW link for another app is handed out.</summary>
		public static void StartActivity(Intent intent)
		{
			OnMain(() => {
				if (Current != null && (intent.Component == Current.GetType() || (intent.Component == null && intent.Action == Intent.ActionView && IsAppLink(intent.Data)))) {
					Current.OnNewIntent(intent);
					BringBack();
				} else if (intent.Action == Intent.ActionView && intent.Data != null) {
					HandedOut.Add(intent.Data.ToString());
				} else {
					throw new ActivityNotFoundException("No activity for " + intent.Action);
				}
			});
		}

		/// <summary>The hosts of the VIEW links the app's packed manifest takes.</summary>
		public static List<string> AppLinkHosts(Assembly app)
		{
			var android = XNamespace.Get("http://schemas.android.com/apk/res/android");
			var manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(app.Location), "AndroidManifest.xml"));
			return manifest.Descendants("intent-filter")
				.Where(f => f.Elements("action").Any(a => (string)a.Attribute(android + "name") == Intent.ActionView))
				.SelectMany(f => f.Elements("data")).Select(d => (string)d.Attribute(android + "host")).Where(h => h != null).ToList();
		}

		public static List<string> LinkHosts = new List<string>();

		static bool IsAppLink(Android.Net.Uri uri) { return uri != null && LinkHosts.Contains(uri.Host); }

		internal static void StartActivityForResult(Intent intent, int requestCode)
		{
			OnMain(() => Screens.Add(new PendingResult { RequestCode = requestCode, Intent = intent }));
		}

		/// <summary>Answers a system screen: the activity gets the result through OnActivityResult.</summary>
		public static void DeliverResult(PendingResult screen, Result result, Intent data)
		{
			Screens.Remove(screen);
			Current.OnActivityResult(screen.RequestCode, result, data);
		}

		internal static void ShowDialog(Dialog dialog) { OnMain(() => Dialogs.Add(dialog)); }

		public static void TapNotification(int index)
		{
			var entry = Shade[index];
			if (entry.Value.AutoCancel)
				Shade.RemoveAt(index);
			entry.Value.ContentIntent?.Send();
		}

		internal static void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
		{
			receivers.Add(new KeyValuePair<Context, KeyValuePair<BroadcastReceiver, IntentFilter>>(context, new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter)));
		}

		internal static void UnregisterReceiver(BroadcastReceiver receiver)
		{
			if (receivers.RemoveAll(r => r.Value.Key == receiver) == 0)
				throw new ArgumentException("Receiver not registered: " + receiver);
		}

		/// <summary>Delivers the broadcast on the main thread to each registered receiver whose filter has the action.</summary>
		internal static void SendBroadcast(Intent intent)
		{
			Post(() => {
				foreach (var r in receivers.ToList())
					if (r.Value.Value.HasAction(intent.Action))
						r.Value.Key.OnReceive(r.Key, intent);
			});
		}

		/// <summary>Starts each of the app's [Service] classes whose [IntentFilter] names the action, on a worker thread.</summary>
		public static void StartService<T>(string action, Action<T> work) where T : Service
		{
			if (AppAssembly == null)
				return;
			var types = AppAssembly.GetTypes().Where(t => t.GetCustomAttribute<ServiceAttribute>() != null
				&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action))).ToList();
			foreach (var type in types) {
				Looper.MainLooper.BeginWork();
				// Each service is created and run on a worker thread in this stub, unlike Android,
				// which runs a Service's lifecycle methods on the main thread.
				Task.Run(() => {
					try {
						var service = (T)System.Activator.CreateInstance(type);
						service.OnCreate();
						work(service);
						service.OnDestroy();
					} catch (Exception e) {
						Console.WriteLine("Service " + type.Name + " failed: " + e);
					} finally {
						Looper.MainLooper.EndWork();
					}
				});
			}
		}

		/// <summary>Finds the resource name of the id in the app's generated Resource class, then its value in Resources/values.</summary>
		internal static string GetStringResource(int resId)
		{
			var resource = AppAssembly.GetTypes().First(t => t.Name == "String" && t.DeclaringType != null && t.DeclaringType.Name == "Resource");
			var field = resource.GetFields().First(f => (int)f.GetValue(null) == resId);
			var dir = Path.Combine(Path.GetDirectoryName(AppAssembly.Location), "Resources", "values");
			foreach (var file in Directory.GetFiles(dir, "*.xml"))
				foreach (var s in XDocument.Load(file).Root.Elements("string"))
					if ((string)s.Attribute("name") == field.Name)
						return s.Value;
			throw new KeyNotFoundException("String resource " + field.Name);
		}
	}
}

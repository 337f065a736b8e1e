// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res, Android.Net and
// Android.Provider: intents, contexts, receivers and the connectivity service of the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string PowerService = "power";

		/// <summary>
		/// This returns the same object unless a subclass overrides it, whereas on Android an
		/// activity's ApplicationContext is the separate, app-wide application context.
		/// </summary>
		public virtual Context ApplicationContext => this;
		public Res.AssetManager Assets { get; } = new Res.AssetManager();
		public ContentResolver ContentResolver { get; } = new ContentResolver();
		public PM.ApplicationInfo ApplicationInfo { get; } = new PM.ApplicationInfo();

		public Java.IO.File CacheDir
		{
			get {
				var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "cache");
				Directory.CreateDirectory(dir);
				return new Java.IO.File(dir);
			}
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name) {
				case NotificationService: return new NotificationManager();
				case Android.Net.ConnectivityManager.ConnectivityService: return new Android.Net.ConnectivityManager();
				case PowerService: return new PowerManager();
				default: return null;
			}
		}

		/// <summary>Reads a string resource from the packed values files by its generated id.</summary>
		public string GetString(int resId)
		{
			return ActivityThread.GetStringResource(resId);
		}

		public void SendBroadcast(Intent intent) { ActivityThread.SendBroadcast(intent); }

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			ActivityThread.RegisterReceiver(this, receiver, filter);
			// This always gives null, whereas Android returns the last sticky broadcast that the
			// filter matches, when there is one.
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver) { ActivityThread.UnregisterReceiver(receiver); }

		public virtual void StartActivity(Intent intent) { ActivityThread.StartActivity(intent); }
	}

	public class ContentResolver : Java.Lang.Object { }

	public interface IDialogInterface
	{
		void Dismiss();
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x04000000 }

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";

		readonly Bundle extras = new Bundle();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		/// <summary>
		/// The package context is ignored here, and the class type itself is stored as the
		/// component; Android builds a ComponentName from the context's package and the class.
		/// </summary>
		public Intent(Context packageContext, Type type) { Component = type; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public Type Component { get; set; }
		public ActivityFlags Flags { get; private set; }
		public string Type { get; private set; }
		public List<string> Categories { get; } = new List<string>();
		/// <summary>Null while the intent holds no extras, as on Android.</summary>
		public Bundle Extras => extras.values.Count == 0 ? null : extras;

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }
		public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
		public Intent PutExtra(string name, int value) { extras.PutInt(name, value); return this; }
		public Intent PutExtra(string name, IParcelable value) { extras.Put(name, value); return this; }
		public Intent PutExtra(string name, Intent value) { extras.Put(name, value); return this; }
		public Intent PutExtras(Bundle bundle)
		{
			foreach (var pair in bundle.values)
				extras.values[pair.Key] = pair.Value;
			return this;
		}
		public IParcelable GetParcelableExtra(string name) { return extras.Get(name) as IParcelable; }
		public string GetStringExtra(string name) { return extras.GetString(name); }
		public Intent GetIntentExtra(string name) { return extras.Get(name) as Intent; }

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra("android.intent.extra.TITLE", title);
			return chooser;
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new List<string>();
		public void AddAction(string action) { actions.Add(action); }
		public bool HasAction(string action) { return actions.Contains(action); }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

	[Flags]
	public enum ApplicationInfoFlags { Debuggable = 2 }

	public class ApplicationInfo : Java.Lang.Object
	{
		public ApplicationInfoFlags Flags { get; set; }
	}
}

namespace Android.Content.Res
{
	/// <summary>The app's packed Assets folder beside its assembly.</summary>
	public class AssetManager : Java.Lang.Object
	{
		public string PathOf(string name)
		{
			var path = Path.Combine(Path.GetDirectoryName(ActivityThread.AppAssembly.Location), "Assets", name);
			if (!File.Exists(path))
				throw new FileNotFoundException("Asset not found: " + name);
			return path;
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString) { return new Uri(uriString); }
		public string Host => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.Host : null;
		public override string ToString() { return text; }
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => true;
	}

	/// <summary>The phone is always online.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity";
		/// <summary>
		/// This is never null here, whereas Android gives null when no network is active.
		/// </summary>
		public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
	}
}

namespace Android.Net.Http
{
	public class SslError : Java.Lang.Object { }
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>The one setting asked for, the device id: a hash of this machine's name.</summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				return name == AndroidId ? ((uint)Environment.MachineName.GetHashCode()).ToString("x16") : null;
			}
		}
	}
}

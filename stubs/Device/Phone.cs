// The phone stand-in, the app's start: points the app at the site, keeps its storage, runs the main
// thread and the app's activity as Android does, prints the screen as text and takes typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;

namespace Device
{
	public static class Phone
	{
		static TextWriter screenOut;
		static string lastScreen;
		static readonly ManualResetEventSlim ended = new ManualResetEventSlim();

		public static int Main(string[] args)
		{
			string site = null, storage = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".calsabex-phone");
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--site" && i + 1 < args.Length) site = args[++i];
				else if (args[i] == "--storage" && i + 1 < args.Length) storage = args[++i];
				else { Console.Error.WriteLine("usage: Device.exe [--site URL] [--storage DIR]"); return 2; }
			}
			Directory.CreateDirectory(storage);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.GetFullPath(storage));

			// The screen goes to standard output; the app's own log goes to standard error, like logcat.
			screenOut = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
			Console.SetOut(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });

			var launcher = FindLauncher();
			if (site != null)
				PointAtSite(launcher.Assembly, site);

			var looper = Looper.MainLooper;
			looper.Idle += ShowScreen;
			looper.Crashed += e => {
				Say("(the app stopped: " + e.GetType().Name + ": " + e.Message + ")");
				Console.WriteLine(e);
				looper.Quit();
			};
			ActivityThread.Finished += () => {
				Say("(the app closed)");
				looper.Quit();
			};
			looper.Post(() => ActivityThread.Launch(launcher, new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher)));
			new Thread(ReadCommands) { IsBackground = true, Name = "input" }.Start();
			looper.Loop();
			ended.Set();
			Environment.Exit(0);
			return 0;
		}

		/// <summary>The class marked MainLauncher in the app beside the phone.</summary>
		static Type FindLauncher()
		{
			var dir = Path.GetDirectoryName(typeof(Phone).Assembly.Location);
			foreach (var file in Directory.GetFiles(dir, "*.dll")) {
				Type[] types;
				try { types = Assembly.LoadFrom(file).GetTypes(); } catch (Exception) { continue; }
				var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
				if (launcher != null)
					return launcher;
			}
			throw new InvalidOperationException("No MainLauncher activity beside the phone");
		}

		/// <summary>
		/// Rewrites the site address in the app's Settings strings: the base URL, the host, and the
		/// paths and links built on them.
		/// </summary>
		static void PointAtSite(Assembly app, string site)
		{
			var settings = app.GetTypes().First(t => t.Name == "Settings");
			var baseField = settings.GetField("MainWebsiteURL");
			var hostField = settings.GetField("MainWebsiteHost");
			string oldBase = (string)baseField.GetValue(null), oldHost = (string)hostField.GetValue(null);
			var uri = new Uri(site.EndsWith("/") ? site : site + "/");
			foreach (var field in settings.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(string) && !f.IsLiteral && !f.IsInitOnly)) {
				var value = (string)field.GetValue(null);
				if (value == oldHost)
					field.SetValue(null, uri.Host);
				else if (value != null)
					field.SetValue(null, value.Replace(oldBase, uri.ToString()).Replace(oldHost, uri.Authority));
			}
			ActivityThread.LinkHosts = ActivityThread.AppLinkHosts(app).Select(h => h.EndsWith(oldHost) ? uri.Host : h).ToList();
		}

		public static void Say(string line)
		{
			lock (screenOut)
				screenOut.WriteLine(line);
		}

		static DateTime rendered;

		static void ShowScreen()
		{
			if (Looper.MainLooper.LastActivity <= rendered)
				return;
			rendered = Looper.MainLooper.LastActivity;
			string text;
			try {
				text = Screen.Render();
			} catch (Exception e) {
				text = "(screen unreadable: " + e.Message + ")";
			}
			if (text == lastScreen)
				return;
			lastScreen = text;
			Say("----" + Environment.NewLine + text.TrimEnd());
		}

		/// <summary>Takes each command once the app has been quiet for about half a second.</summary>
		static void ReadCommands()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) {
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				WaitQuiet();
				Say("> " + line);
				foreach (var command in line.Split(';'))
					RunOnMain(command.Trim());
			}
			WaitQuiet();
			Looper.MainLooper.Post(() => Commands.Run("quit"));
		}

		/// <summary>Runs one command on the main thread and waits for it.</summary>
		static void RunOnMain(string line)
		{
			using (var done = new ManualResetEventSlim()) {
				Looper.MainLooper.Post(() => {
					try {
						Commands.Run(line);
					} catch (Exception e) {
						Say("(command failed: " + e.Message + ")");
						Console.WriteLine(e);
					} finally {
						done.Set();
					}
				});
				while (!done.Wait(100))
					if (ended.IsSet) return;
			}
		}

		static void WaitQuiet()
		{
			var idle = TimeSpan.FromMilliseconds(500);
			var soon = TimeSpan.FromMilliseconds(2500);
			while (!Looper.MainLooper.IsQuiet(idle, soon))
				Thread.Sleep(50);
		}
	}
}

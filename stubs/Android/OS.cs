// Stand-in for Android.OS: the main looper (the phone's main thread), Handler, Bundle, PowerManager, Build.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public interface IParcelable { }

	/// <summary>
	/// The main thread's message queue: actions run in due order on the thread that called Loop.
	/// </summary>
	public sealed class Looper
	{
		public static Looper MainLooper { get; } = new Looper();

		readonly object gate = new object();
		readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
		long seq;
		bool quit;
		int busy;

		public Thread Thread { get; private set; }
		public DateTime LastActivity { get; private set; } = DateTime.Now;
		/// <summary>Raised on the main thread each time the queue has nothing due.</summary>
		public event Action Idle;
		/// <summary>An exception nothing caught on the main thread: the app stops, as on Android.</summary>
		public event Action<Exception> Crashed;

		public bool IsCurrentThread => Thread.CurrentThread == this.Thread;

		public void Post(Action action, long delayMillis = 0)
		{
			lock (gate) {
				queue.Add((DateTime.Now.AddMilliseconds(delayMillis), seq++, action));
				Monitor.PulseAll(gate);
			}
		}

		/// <summary>Marks work in flight off the main thread (a page fetch), so the phone is not quiet.</summary>
		public void BeginWork() { Interlocked.Increment(ref busy); }
		public void EndWork() { Interlocked.Decrement(ref busy); LastActivity = DateTime.Now; }

		/// <summary>
		/// Quiet: nothing ran for the given time, nothing is due soon and no stand-in or pool work runs.
		/// </summary>
		public bool IsQuiet(TimeSpan idle, TimeSpan soon)
		{
			ThreadPool.GetAvailableThreads(out int freeWorkers, out _);
			ThreadPool.GetMaxThreads(out int maxWorkers, out _);
			lock (gate) {
				var now = DateTime.Now;
				if (now - LastActivity < idle || busy > 0 || maxWorkers - freeWorkers > 0)
					return false;
				foreach (var item in queue)
					if (item.due - now < soon)
						return false;
				return true;
			}
		}

		public void Quit()
		{
			lock (gate) { quit = true; Monitor.PulseAll(gate); }
		}

		public void Loop()
		{
			Thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainContext(this));
			while (true) {
				Action next = null;
				bool idle = false;
				lock (gate) {
					if (quit)
						return;
					var now = DateTime.Now;
					int best = -1;
					for (int i = 0; i < queue.Count; i++)
						if (queue[i].due <= now && (best < 0 || queue[i].due < queue[best].due || (queue[i].due == queue[best].due && queue[i].seq < queue[best].seq)))
							best = i;
					if (best >= 0) {
						next = queue[best].action;
						queue.RemoveAt(best);
					} else {
						idle = true;
					}
				}
				if (idle) {
					Idle?.Invoke();
					lock (gate) {
						if (quit)
							return;
						var wait = TimeSpan.FromMilliseconds(200);
						var now = DateTime.Now;
						foreach (var item in queue)
							if (item.due - now < wait)
								wait = item.due - now;
						if (wait > TimeSpan.Zero)
							Monitor.Wait(gate, wait);
					}
					continue;
				}
				LastActivity = DateTime.Now;
				try {
					next();
				} catch (Exception e) {
					if (Crashed == null)
						throw;
					Crashed(e);
				}
				LastActivity = DateTime.Now;
			}
		}
	}

	/// <summary>Brings awaited work back to the main thread, as on Android.</summary>
	sealed class MainContext : SynchronizationContext
	{
		readonly Looper looper;
		public MainContext(Looper looper) { this.looper = looper; }
		public override void Post(SendOrPostCallback d, object state) { looper.Post(() => d(state)); }
		public override void Send(SendOrPostCallback d, object state)
		{
			if (looper.IsCurrentThread) { d(state); return; }
			using (var done = new ManualResetEventSlim()) {
				looper.Post(() => { try { d(state); } finally { done.Set(); } });
				done.Wait();
			}
		}
		public override SynchronizationContext CreateCopy() { return this; }
	}

	public class Handler
	{
		readonly Looper looper;
		public Handler(Looper looper) { this.looper = looper; }
		public bool Post(Action action) { looper.Post(action); return true; }
		public bool PostDelayed(Action action, long delayMillis) { looper.Post(action, delayMillis); return true; }
	}

	/// <summary>String, boolean and int values by key; a missing key answers the default.</summary>
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void PutString(string key, string value) { values[key] = value; }
		public void PutBoolean(string key, bool value) { values[key] = value; }
		public void PutInt(string key, int value) { values[key] = value; }
		internal void Put(string key, object value) { values[key] = value; }
		internal object Get(string key) { return values.TryGetValue(key, out var v) ? v : null; }

		public string GetString(string key) { return GetString(key, null); }
		public string GetString(string key, string defaultValue) { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public bool GetBoolean(string key, bool defaultValue) { return values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue; }
		public int GetInt(string key) { return values.TryGetValue(key, out var v) && v is int i ? i : 0; }
		public IEnumerable<string> KeySet => values.Keys;
	}

	public enum WakeLockFlags { Partial = 1 }

	/// <summary>Wake locks only count; the phone never sleeps.</summary>
	public class PowerManager : Java.Lang.Object
	{
		public static int HeldLocks;

		public static PowerManager FromContext(Android.Content.Context context) { return new PowerManager(); }

		public WakeLock NewWakeLock(WakeLockFlags flags, string tag) { return new WakeLock(); }

		public class WakeLock : Java.Lang.Object
		{
			public void Acquire() { Interlocked.Increment(ref HeldLocks); }
			public void Release() { Interlocked.Decrement(ref HeldLocks); }
		}
	}

	public enum BuildVersionCodes { Lollipop = 21, Kitkat = 19, O = 26 }

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
		}
	}
}

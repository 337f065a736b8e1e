/*
 * Runs the test site as a separate mono process on a loopback port and collects its standard
 * output as a request log. The constructor copies the data file and picks a port. Start launches
 * the process and blocks until it prints its listening line. Stop and Start can be repeated with
 * the same port and data file, so the phone keeps the same URL. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
	/// <summary>The site stand-in on a free loopback port, with its own copy of the data file.</summary>
	public sealed class SiteRun : IDisposable
	{
		Process process;
		readonly StringBuilder log = new StringBuilder();
		public string Url { get; private set; }
		public string DataFile { get; }
		public int Port { get; private set; }

		public SiteRun()
		{
			// Each instance works on its own copy of the data, so one test's changes do not reach
			// another.
			DataFile = Path.Combine(PhoneRun.NewStorage(), "site.json");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.json"), DataFile);
			// Port 0 lets the operating system choose a free port. The listener is stopped at once
			// so the site can bind that port.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			Start();
		}

		/// <summary>
		/// Output lines are appended on another thread, so reads and writes share this lock.
		/// </summary>
		public string Log { get { lock (log) return log.ToString(); } }

		public void Start()
		{
			Url = "http://127.0.0.1:" + Port + "/";
			var ready = new ManualResetEventSlim();
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Site.exe") + "\" --listen " + Url + " --data \"" + DataFile + "\"") {
				RedirectStandardOutput = true, UseShellExecute = false
			};
			process = Process.Start(info);
			// The handler is attached before BeginOutputReadLine, so no line is lost before
			// reading starts.
			process.OutputDataReceived += (s, e) => {
				// A null line marks the end of the output stream.
				if (e.Data == null) return;
				lock (log) log.AppendLine(e.Data);
				if (e.Data.StartsWith("listening")) ready.Set();
			};
			process.BeginOutputReadLine();
			// Waits up to 20 seconds for the listening line, then gives up with an exception.
			if (!ready.Wait(20000))
				throw new InvalidOperationException("The site did not start");
		}

		public void Stop()
		{
			// Does nothing if the process was never started or has already exited, so Dispose
			// after Stop is harmless.
			if (process != null && !process.HasExited) {
				process.Kill();
				process.WaitForExit();
			}
		}

		public void Dispose() { Stop(); }
	}
}

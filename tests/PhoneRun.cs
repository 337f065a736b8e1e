/*
 * Launches Device.exe under mono with the storage folder and optional site, writes each command as
 * a line of input, then closes input so the phone runs its quit command. Standard output becomes
 * Screen and standard error becomes Log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	/// <summary>Runs the phone as a user starts it, typing the commands; keeps what its screen and log showed.</summary>
	public class PhoneRun
	{
		public string Screen;
		public string Log;

		public static string NewStorage()
		{
			var dir = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static PhoneRun Start(string storage, string site, params string[] commands)
		{
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			var args = "\"" + Path.Combine(dir, "Device.exe") + "\" --storage \"" + storage + "\"" + (site == null ? "" : " --site " + site);
			var info = new ProcessStartInfo("mono", args) {
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
			};
			using (var process = Process.Start(info)) {
				// Both streams are read before any input is written, so neither pipe can fill and
				// stall the child.
				var stderr = process.StandardError.ReadToEndAsync();
				var stdout = process.StandardOutput.ReadToEndAsync();
				foreach (var command in commands)
					process.StandardInput.WriteLine(command);
				process.StandardInput.Close();
				// After two minutes the process is killed and the test fails, showing the screen
				// output.
				if (!process.WaitForExit(120000)) {
					process.Kill();
					Assert.Fail("The phone did not end: " + stdout.Result);
				}
				return new PhoneRun { Screen = stdout.Result, Log = stderr.Result };
			}
		}

		/// <summary>The screens printed after the command given (or the start of it), up to the next command.</summary>
		public string After(string command)
		{
			int at = Screen.IndexOf("> " + command + "\n", StringComparison.Ordinal);
			if (at < 0)
				at = Screen.IndexOf("> " + command, StringComparison.Ordinal);
			Assert.True(at >= 0, "No command '" + command + "' in: " + Screen);
			// Starting at at + 2 skips this command's own "> ".
			int next = Screen.IndexOf("\n> ", at + 2, StringComparison.Ordinal);
			return next < 0 ? Screen.Substring(at) : Screen.Substring(at, next - at);
		}
	}
}

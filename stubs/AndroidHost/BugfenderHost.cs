/*
 * Stands in for BugfenderDroid and the Bugfender service: the session's log lines are written to
 * bugfender.log in the data folder (begun anew when the host starts) instead of being sent, and
 * GetSessionLog reads them back. Errors and issues are also printed on standard error.
 */
using System;
using System.IO;
using TorlaDex.UI;

namespace TorlaDex.AndroidHost
{
	public class BugfenderHost : IBugfender
	{
		static readonly object fileLock = new object();

		static string LogPath => Path.Combine(HostServices.DataDir, "bugfender.log");

		static BugfenderHost()
		{
			File.WriteAllText(LogPath, "");
		}

		static void WriteLine(string msg)
		{
			lock (fileLock)
				File.AppendAllText(LogPath, DateTime.Now.ToString() + ": " + msg + Environment.NewLine);
		}

		public void LogError(string msg)
		{
			WriteLine("ERROR " + msg);
			Console.Error.WriteLine("log: ERROR " + msg);
		}

		public void LogWarning(string msg) => WriteLine("W " + msg);

		public void LogMessage(string msg) => WriteLine("M " + msg);

		public void LogIssue(string title, string msg)
		{
			WriteLine("ISSUE " + msg);
			Console.Error.WriteLine("log: ISSUE " + title + ": " + msg);
		}

		public string GetSessionLog()
		{
			lock (fileLock)
				return File.ReadAllText(LogPath);
		}
	}
}

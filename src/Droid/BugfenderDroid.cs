/*
 * Keeps a timestamped in-memory session log and forwards each error, warning, message or issue to
 * Bugfender. Every call appends the local line first and then makes the remote call, inside a try
 * that swallows exceptions. This means logging never throws to the caller, and a failing remote
 * call still leaves the local entry.
 */
using Com.Bugfender.Sdk;
using System;
using TorlaDex.UI;

[assembly: Xamarin.Forms.Dependency(typeof(TorlaDex.Droid.BugfenderDroid))]
namespace TorlaDex.Droid
{
    public class BugfenderDroid : IBugfender
    {
        /// <summary>
        /// Static, so all instances share one log for the life of the process; it only grows, and
        /// GetSessionLog returns all of it.
        /// </summary>
        static System.Text.StringBuilder sbSessionLog = new System.Text.StringBuilder();

        private static void WriteLine(string msg)
        {
            lock (sbSessionLog)
            {
                sbSessionLog.AppendLine(DateTime.Now.ToString() + ": " + msg);
            }
        }

        public void LogError(string msg)
        {
            try
            {
                WriteLine("ERROR " + msg);

                Bugfender.E("Err", msg);
            }
            catch (Exception) { }
        }

        public void LogWarning(string msg)
        {
            try
            {
                WriteLine("W " + msg);

                Bugfender.W("Warn", msg);
            }
            catch (Exception) { }
        }

        public void LogMessage(string msg)
        {
            try
            {
                WriteLine("M " + msg);

                Bugfender.D("Msg", msg);
            }
            catch (Exception) { }
        }

        public void LogIssue(string title, string msg)
        {
            try
            {
                // Only the message is written locally; the title goes to Bugfender alone.
                WriteLine("ISSUE " + msg);

                Bugfender.SendIssue(title, msg);
            }
            catch (Exception) { }
        }

        public string GetSessionLog()
        {
            lock (sbSessionLog)
            {
                return sbSessionLog.ToString();
            }
        }

        public BugfenderDroid()
        {
        }
    }
}

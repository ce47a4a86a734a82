/*
 * Routes log messages and exceptions to the IBugfender service obtained through DependencyService.
 * Whether an entry is sent depends on Settings.DoLogUsageData, a force flag, or debug and
 * developer mode. The methods record their latest entry in Settings.LastLog, and a per-session
 * counter shared by all of them stops logging once a cap is reached. Failures inside the logging
 * methods are caught and dropped, except in LogIssue and GetSessionLog, which have no try block.
 */
using TorlaDex.UI;
using TorlaDex.UI.CustomControls;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TorlaDex
{
    public static class Logger
    {
        #region private

        /// <summary>
        /// Shared by every method that calls CheckAndIncrementLogCnt. It is static, so it starts
        /// from zero only when the process starts.
        /// </summary>
        static int LogsCnt = 0;
        const int MAX_LOGS_PER_SESSION = 1000;

        static bool CheckAndIncrementLogCnt()
        {
            LogsCnt += 1;

            // The counter is incremented before the test, so the 1000th call returns false and at
            // most 999 entries pass per session. The counter keeps rising after that.
            return LogsCnt < MAX_LOGS_PER_SESSION;
        }
        #endregion

        public static void LogMessage(string msg)
        {
            try
            {
                // LastLog is updated before the cap check, so it still shows the latest message
                // after logging has stopped.
                Settings.LastLog = "Message: " + msg;
                if (CheckAndIncrementLogCnt() == false)
                    return;

                if (Settings.DoLogUsageData)
                {
                    DependencyService.Get<IBugfender>().LogMessage(msg);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void LogWarning(string msg, bool force = false)
        {
            try
            {
                Settings.LastLog = "Warning: " + msg;
                if (CheckAndIncrementLogCnt() == false)
                    return;

                // force sends the warning even when the user has turned off usage-data logging.
                if ((Settings.DoLogUsageData) || (force))
                {
                    DependencyService.Get<IBugfender>().LogWarning(msg);
                }
            }
            catch (Exception ex)
            {
            }

        }

        public static void LogError(string msg, bool force = false)
        {
            try
            {
                Settings.LastLog = "Error: " + msg;
                if (CheckAndIncrementLogCnt() == false)
                    return;

                // In debug mode errors are shown locally, as a toast and on the console, and are
                // not sent to the service, even when force is set.
                if (Globals.InDebugMode)
                {
                    PELMETRAToast.Show(msg, false);
                    Console.WriteLine(msg);
                }
                else if ((Settings.DoLogUsageData) || (force))
                {

                    DependencyService.Get<IBugfender>().LogError(msg);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public enum LogType
        {
            None = 0,
            Message = 1,
            Warning = 2,
            Error = 3
        }
        /// <summary>
        /// Both short overloads forward with empty text, and CallerMemberName fills callerName with
        /// the calling member's name when it is omitted.
        /// </summary>
        public static void Log(Exception ex, LogType type = LogType.Error, [CallerMemberName] string callerName = "")
        {
            LogException("", ex, type, callerName);
        }
        public static void LogException(Exception ex, LogType type = LogType.Error, [CallerMemberName] string callerName = "")
        {
            LogException("", ex, type, callerName);
        }

        public static void LogException(string text, Exception ex, LogType type = LogType.Error, [CallerMemberName] string callerName = "")
        {
            try
            {
                // LogType.None ends the call before it counts against the session cap.
                if (type == LogType.None)
                    return;

                if (CheckAndIncrementLogCnt() == false)
                    return;

                // The resulting text reads "caller: text Ex: exception details"; with the short
                // overloads the text part is empty.
                var str = callerName + ": " + text + " Ex: " + ex.ToString();
                if ((Globals.InDebugMode) || (Settings.DeveloperMode))
                {
                    ClipboardService.SetClipboard(str);
                    PELMETRAToast.Show(str, false);
                }
                // Set after the cap check, unlike in the other methods, so once the cap is reached
                // exceptions no longer update LastLog.
                Settings.LastLog = "Exception: " + str;

                if (Settings.DoLogUsageData)
                {
                    var service = DependencyService.Get<IBugfender>();
                    if (type == LogType.Message)
                    {
                        service.LogMessage(str);
                    }
                    else if (type == LogType.Warning)
                    {
                        service.LogWarning(str);
                    }
                    else if (type == LogType.Error)
                    {
                        service.LogError(str);
                    }
                }
            }
            catch (Exception ex2)
            {
            }
        }

        /// <summary>
        /// send issue reports
        /// </summary>
        public static void LogIssue(string title, string msg, bool enableReset = false)
        {
            // The device ID is prepended directly to the message. Issues bypass the session cap,
            // and enableReset sends them even when usage logging is off.
            msg = Settings.DeviceID + msg;
            if ((Settings.DoLogUsageData) || (enableReset))
            {
                DependencyService.Get<IBugfender>().LogIssue(title, msg);
            }
        }

        public static string GetSessionLog()
        {
            return DependencyService.Get<IBugfender>().GetSessionLog();
        }
    }
}

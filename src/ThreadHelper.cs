/*
 * Keeps the main thread's id, which must be set through Initialize first, so callers can run
 * actions on that thread.
 */
using System;

namespace TorlaDex
{
	public static class ThreadHelper
	{
		public static int MainThreadId { get; private set; }

		public static void Initialize(int mainThreadId)
		{
			MainThreadId = mainThreadId;
		}

		public static bool IsOnMainThread
		{
			get { return Environment.CurrentManagedThreadId == MainThreadId; }
		}

		public static void DoOnMainThread(Action a)
		{
			try
			{
				if (IsOnMainThread)
					a();
				else
				{
					// Queued actions run later, so exceptions they throw are not caught by this
					// handler.
					Xamarin.Forms.Device.BeginInvokeOnMainThread(a);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, Logger.LogType.Error, "DoOnMainThread");
			}
		}

	}
}

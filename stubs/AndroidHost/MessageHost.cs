/*
 * Stands in for MessageDroid's Android toasts: each message is printed as "toast: <message>".
 */
using System;
using TorlaDex.UI;

namespace TorlaDex.AndroidHost
{
	public class MessageHost : IMessage
	{
		public void LongAlert(string message) => Console.WriteLine("toast: " + message);

		public void ShortAlert(string message) => Console.WriteLine("toast: " + message);
	}
}

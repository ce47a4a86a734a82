/*
 * Stands in for the phone: does what MainActivity.OnCreate does on Android (Forms with the host's
 * platform, the Droid services, the plugins' hooks, LoadApplication(new App()) and the start), then
 * shows the page on top as text and carries out the commands read from standard input, one a line.
 * The data folder is TORLADEX_DATA, else ~/.torladex.
 */
using System;
using System.IO;
using System.Text;
using Xamarin.Forms;

namespace TorlaDex.AndroidHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Console.OutputEncoding = Encoding.UTF8;
			Console.InputEncoding = Encoding.UTF8;
			string dataDir = Environment.GetEnvironmentVariable("TORLADEX_DATA");
			if (string.IsNullOrEmpty(dataDir))
				dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".torladex");
			HostPlatform.Init(dataDir);
			var app = new App();
			var console = new HostConsole(app, Console.Out) {
				OnClip = text => ClipboardServiceHost.Text = text,
				OnFile = path => Plugin.FilePicker.CrossFilePicker.NextFilePath = path
			};
			// On a phone the pages appear when the window is attached, after the activity's OnStart.
			app.SendStart();
			console.Settle();
			Console.Write(console.Render());
			string line;
			while ((line = Console.ReadLine()) != null && console.Execute(line)) {
			}
			app.SendSleep();
			HostPlatform.RunUntilIdle();
		}
	}
}

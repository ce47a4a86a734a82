// Stand-in for Xam.Plugins.Settings (Plugin.Settings): a key-value store kept in a text file,
// one "key<TAB>type<TAB>=value" line per setting (nothing after the type for null; \\, tab and line ends
// escaped), written again on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault(string key, string defaultValue);
		bool GetValueOrDefault(string key, bool defaultValue);
		int GetValueOrDefault(string key, int defaultValue);
		float GetValueOrDefault(string key, float defaultValue);
		double GetValueOrDefault(string key, double defaultValue);
		DateTime GetValueOrDefault(string key, DateTime defaultValue);
		bool AddOrUpdateValue(string key, string value);
		bool AddOrUpdateValue(string key, bool value);
		bool AddOrUpdateValue(string key, int value);
		bool AddOrUpdateValue(string key, float value);
		bool AddOrUpdateValue(string key, double value);
		bool AddOrUpdateValue(string key, DateTime value);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		/// <summary>The file the settings are kept in; the host points it into the app data folder.</summary>
		public static string SettingsFilePath { get; set; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TorlaDex", "settings.txt");

		public static ISettings Current { get; } = new FileSettings();
	}

	class FileSettings : ISettings
	{
		static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
		readonly Dictionary<string, KeyValuePair<string, string>> values = new Dictionary<string, KeyValuePair<string, string>>();
		string loadedPath;

		public string GetValueOrDefault(string key, string defaultValue) => Get(key, "string", defaultValue, s => s);
		public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, "bool", defaultValue, bool.Parse);
		public int GetValueOrDefault(string key, int defaultValue) => Get(key, "int", defaultValue, s => int.Parse(s, Invariant));
		public float GetValueOrDefault(string key, float defaultValue) => Get(key, "float", defaultValue, s => float.Parse(s, Invariant));
		public double GetValueOrDefault(string key, double defaultValue) => Get(key, "double", defaultValue, s => double.Parse(s, Invariant));
		public DateTime GetValueOrDefault(string key, DateTime defaultValue) =>
			Get(key, "DateTime", defaultValue, s => DateTime.Parse(s, Invariant, DateTimeStyles.RoundtripKind));

		public bool AddOrUpdateValue(string key, string value) => Set(key, "string", value);
		public bool AddOrUpdateValue(string key, bool value) => Set(key, "bool", value.ToString());
		public bool AddOrUpdateValue(string key, int value) => Set(key, "int", value.ToString(Invariant));
		public bool AddOrUpdateValue(string key, float value) => Set(key, "float", value.ToString("R", Invariant));
		public bool AddOrUpdateValue(string key, double value) => Set(key, "double", value.ToString("R", Invariant));
		public bool AddOrUpdateValue(string key, DateTime value) => Set(key, "DateTime", value.ToString("o", Invariant));

		T Get<T>(string key, string type, T defaultValue, Func<string, T> parse)
		{
			lock (values)
			{
				Load();
				if (values.TryGetValue(key, out var entry) && entry.Key == type && entry.Value != null)
					return parse(entry.Value);
				return defaultValue;
			}
		}

		bool Set(string key, string type, string value)
		{
			lock (values)
			{
				Load();
				values[key] = new KeyValuePair<string, string>(type, value);
				var sb = new StringBuilder();
				foreach (var kvp in values)
					sb.Append(Escape(kvp.Key)).Append('\t').Append(kvp.Value.Key).Append('\t')
						.Append(kvp.Value.Value == null ? "" : "=" + Escape(kvp.Value.Value)).Append('\n');
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedPath)));
				File.WriteAllText(loadedPath, sb.ToString());
				return true;
			}
		}

		// Reads the file again whenever CrossSettings.SettingsFilePath names another one.
		void Load()
		{
			if (loadedPath == CrossSettings.SettingsFilePath) return;
			loadedPath = CrossSettings.SettingsFilePath;
			values.Clear();
			if (!File.Exists(loadedPath)) return;
			foreach (var line in File.ReadAllLines(loadedPath))
			{
				var parts = line.Split('\t');
				if (parts.Length == 3)
					values[Unescape(parts[0])] = new KeyValuePair<string, string>(parts[1], parts[2] == "" ? null : Unescape(parts[2].Substring(1)));
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
	}
}

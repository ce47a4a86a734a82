// Stand-in for Xam.Plugin.FilePicker (Plugin.FilePicker) and LeoJHarris.FilePicker: a file chooser that
// returns the file the host was told to pick (Plugin.FilePicker.CrossFilePicker.NextFilePath), read from
// disk, and forgets it; with no file named it returns null, as when the user cancels.
using System.IO;
using System.Threading.Tasks;

namespace Plugin.FilePicker.Abstractions
{
	public class FileData
	{
		public string FileName { get; set; }
		public byte[] DataArray { get; set; }
	}

	public interface IFilePicker
	{
		Task<FileData> PickFile(string[] allowedTypes = null);
	}
}

namespace Plugin.FilePicker
{
	using Plugin.FilePicker.Abstractions;

	public static class CrossFilePicker
	{
		/// <summary>The file the next pick returns; the host sets it, a pick clears it.</summary>
		public static string NextFilePath { get; set; }

		public static IFilePicker Current { get; } = new HostFilePicker();

		internal static string TakeNextFilePath()
		{
			string path = NextFilePath;
			NextFilePath = null;
			return path;
		}
	}

	class HostFilePicker : IFilePicker
	{
		public Task<FileData> PickFile(string[] allowedTypes = null)
		{
			string path = CrossFilePicker.TakeNextFilePath();
			if (path == null) return Task.FromResult<FileData>(null);
			return Task.FromResult(new FileData { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) });
		}
	}
}

namespace LeoJHarris.FilePicker.Abstractions
{
	public class FilePlaceholder
	{
		public string FileName { get; set; }
		public byte[] DataArray { get; set; }
	}

	public interface IFilePicker
	{
		Task<FilePlaceholder> PickFileAsync();
	}
}

namespace LeoJHarris.FilePicker
{
	using LeoJHarris.FilePicker.Abstractions;

	public static class CrossFilePicker
	{
		public static IFilePicker Current { get; } = new HostFilePicker();
	}

	class HostFilePicker : IFilePicker
	{
		public Task<FilePlaceholder> PickFileAsync()
		{
			string path = Plugin.FilePicker.CrossFilePicker.TakeNextFilePath();
			if (path == null) return Task.FromResult<FilePlaceholder>(null);
			return Task.FromResult(new FilePlaceholder { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) });
		}
	}
}

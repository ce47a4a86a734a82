/*
 * Gives shared code access to files bundled with the app and to app folders without knowing the
 * platform. Each method looks up the platform's IAssetsFileHelper through the Xamarin.Forms
 * DependencyService on every call. It passes its arguments through unchanged and returns the
 * helper's result. No state is cached here, so the platform implementation must be registered
 * before any method is called.
 */
using System;
using Xamarin.Forms;

namespace TorlaDex
{
    public static class AssetFile
    {
        public static byte[] ReadBytes(string filename)
        {
            return DependencyService.Get<IAssetsFileHelper>().ReadBytes(filename);
        }

        public static string[] ReadLines(string filename)
        {
            return DependencyService.Get<IAssetsFileHelper>().ReadLines(filename);   
        }

        /// <summary>
        /// The lines are awaited from the helper's own task, so a caller can load large assets
        /// without blocking on the read.
        /// </summary>
        public static async System.Threading.Tasks.Task<string[]> ReadLinesAsync(string filename)
        {
            return await DependencyService.Get<IAssetsFileHelper>().ReadLinesAsync(filename);
        }

        public static string ReadText(string filename)
        {
            return DependencyService.Get<IAssetsFileHelper>().ReadText(filename);
        }

        public static string GetDBFilePath(string filename)
        {
            return DependencyService.Get<IAssetsFileHelper>().GetDBFilePath(filename);
        }

        public static bool CopyDBFromAssetsToDBDir(string filename)
        {
            return DependencyService.Get<IAssetsFileHelper>().CopyDBFromAssetsToDBDir(filename);
        }

        public static string SaveTextFileToDownloads(string filename, string text)
        {
            return DependencyService.Get<IAssetsFileHelper>().SaveTextFileToDownloads(filename, text);
        }

        /// <summary>
        /// The second argument is forwarded as given, in the same position, to the helper's method
        /// of the same name.
        /// </summary>
        public static string CopyFileToDownloads(string filename, string text)
        {
            return DependencyService.Get<IAssetsFileHelper>().CopyFileToDownloads(filename, text);
        }

        public static string GetDocumentsPath()
        {
            return DependencyService.Get<IAssetsFileHelper>().GetDocumentsPath();
        }

		public static string GetAppDataFolder()
		{
            return DependencyService.Get<IAssetsFileHelper>().GetAppDataFolder();
		}

        public static bool CopyFromAssetsToAppDataFolder(string filename)
		{
            return DependencyService.Get<IAssetsFileHelper>().CopyFromAssetsToAppDataFolder(filename);
		}

        public static bool FileExists(string filename)
        {
            return DependencyService.Get<IAssetsFileHelper>().FileExists(filename);
        }


    }
}

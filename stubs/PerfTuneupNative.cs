// Stand-in for the native tune-up and file-system SDKs (Hp.Bridge.Client) that the tune-up program
// (037) calls. They do the same work with .NET's file calls: delete a folder's files, clean the
// Windows temp folder (none where no windir is set), and hold the browsers' clean-up flags.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Hp.Bridge.Client.SDKs.PerfTuneupNativeSDK
{
    public class MozillaFirefoxBrowserCleanupResult
    {
        public bool MozillaHistoryCleanup { get; set; }
        public bool MozillaCookiesCleanup { get; set; }
        public bool MozillaCacheCleanup { get; set; }
    }

    public class ChromeBrowserCleanupResult
    {
        public ChromeBrowserCleanupResult(bool historyCleanup, bool cookiesCleanup)
        {
            ChromeHistoryCleanup = historyCleanup;
            ChromeCookiesCleanup = cookiesCleanup;
        }

        public bool ChromeHistoryCleanup { get; set; }
        public bool ChromeCookiesCleanup { get; set; }
        public bool ChromeCacheCleanup { get; set; }
    }
}

namespace Hp.Bridge.Client.SDKs.FileSystemNativeSDK
{
    public static class FileSystemHelperNative
    {
        /// <summary>Deletes the files in the folder (and in its subfolders with recursive); files in use stay.</summary>
        public static Task<bool> DeleteFileSystemObjectAsync(string path, bool recursive)
        {
            return Task.Run(() => Native.DeleteFiles(path, recursive));
        }
    }
}

namespace Hp.Bridge.Client.BusinessLogic.PerfTuneupNativeBL
{
    public static class PerformanceDiagnosticPackage
    {
        /// <summary>Cleans the Windows temp folder; false where there is none.</summary>
        public static Native.Operation<bool> SystemTempFilesCleanupAsync()
        {
            string windows = Environment.GetEnvironmentVariable("windir");
            return new Native.Operation<bool>(!string.IsNullOrEmpty(windows) && Native.DeleteFiles(Path.Combine(windows, "Temp"), true));
        }
    }
}

namespace Hp.Bridge.Client
{
    public static class Native
    {
        /// <summary>A finished operation of the SDK, whose result GetResults gives.</summary>
        public class Operation<T>
        {
            private readonly T _result;
            public Operation(T result) { _result = result; }
            public T GetResults() { return _result; }
        }

        internal static bool DeleteFiles(string folder, bool recursive)
        {
            if (!Directory.Exists(folder)) return false;
            foreach (string file in Directory.GetFiles(folder, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                try { File.Delete(file); } catch (Exception) { }
            }
            return true;
        }
    }
}

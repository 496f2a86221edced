using System.IO;

namespace IXVEVO.ActiveHealth.Commons.Utils
{
    public static class FileSystemUtils
    {
        /// <summary>
        /// The bytes of every file in the folder and its subfolders.
        /// </summary>
        public static long FolderSize(DirectoryInfo folder)
        {
            long size = 0;
            foreach (FileInfo file in folder.EnumerateFiles("*", SearchOption.AllDirectories))
                size += file.Length;
            return size;
        }
    }
}

/*
 * Filesystem helpers. The internal members forward to Platform-prefixed implementations, which
 * total the file sizes under a directory, list every file path under it, and pass save and load
 * paths through unchanged. Both directory walks recurse depth-first, taking the files of a
 * directory before each of its subdirectories. Listing swallows any exception and yields an empty
 * list, while the size total lets filesystem exceptions reach the caller.
 */
using System.Collections.Generic;
using System.IO;

namespace Plugin.Chat.IO
{
    class FileOperation
    {
        /// <summary>
        /// ディレクトリ内すべてのファイルのサイズの合計を取得します。
        /// </summary>
        internal long GetDirectorySize(string path)
        {
            return PlatformGetDirectorySize(path);
        }

        internal static string ConvertSaveFilePath(string path)
        {
            return FileOperation.PlatformConvertSaveFilePath(path);
        }

        internal static string ConvertLoadFilePath(string path)
        {
            return FileOperation.PlatformConvertLoadFilePath(path);
        }

        internal static List<string> GetDirectoryAllFiles(string path)
        {
            return FileOperation.PlatformGetDirectoryAllFiles(path);
        }

        /// <summary>
        /// ディレクトリ内すべてのファイルのサイズの合計を取得します。
        /// </summary>
        public long PlatformGetDirectorySize(string path)
        {
            return PlatformGetDirectoryFileSize(new DirectoryInfo(path));
        }

        /// <summary>
        /// ディレクトリのサイズを計算します。
        /// </summary>
        private static long PlatformGetDirectoryFileSize(DirectoryInfo directoryInfo)
        {
            // Sums every file's Length in this directory plus, recursively, each subdirectory's
            // total; a folder holding a 10-byte file and a subfolder with a 5-byte file gives 15.
            long directorySize = 0;

            foreach (FileInfo file in directoryInfo.GetFiles())
                directorySize += file.Length;

            foreach (DirectoryInfo aDirectoryInfo in directoryInfo.GetDirectories())
                directorySize += PlatformGetDirectoryFileSize(aDirectoryInfo);

            return directorySize;
        }


        public static string PlatformConvertSaveFilePath(string path)
        {
            return path;
        }

        public static string PlatformConvertLoadFilePath(string path)
        {
            return path;
        }

        public static List<string> PlatformGetDirectoryAllFiles(string path)
        {

            // A missing directory or denied access makes GetFiles or GetDirectories throw during
            // the walk, which lands in the empty catch and yields an empty list rather than an
            // error.
            try
            {
                var directoryInfo = new DirectoryInfo(path);
                if (directoryInfo == null) { return new List<string>(); }

                return FileOperation.PlatformGetDirectoryAllFilePath(new DirectoryInfo(path));
            }
            catch
            {

            }
            return new List<string>();
        }
        /// <summary>
        /// ディレクトリ内のすべてのファイルのパスを再帰的に取得します。
        /// </summary>
        public static List<string> PlatformGetDirectoryAllFilePath(DirectoryInfo directoryInfo)
        {
            // Paths are FullName values, so they are absolute, and this directory's files come
            // before those of its subdirectories.
            List<string> filePaths = new List<string>();
            foreach (FileInfo file in directoryInfo.GetFiles())
                filePaths.Add(file.FullName);

            foreach (DirectoryInfo aDirectoryInfo in directoryInfo.GetDirectories())
                filePaths.AddRange(PlatformGetDirectoryAllFilePath(aDirectoryInfo));

            return filePaths;
        }
    }


}

using System;
using System.IO;

namespace Common
{
    public class DirectoryHelper
    {
        public static bool IsClear(string path)
        {
            // Throws when the folder does not exist, as GetFileSystemEntries does.
            return Directory.GetFileSystemEntries(path).Length == 0;
        }

        /// <summary>
        /// Deletes everything inside the folder and keeps the folder; an entry that cannot be
        /// deleted is logged and skipped.
        /// </summary>
        public static void Clear(string path)
        {
            foreach (string entry in Directory.GetFileSystemEntries(path))
            {
                try
                {
                    if (Directory.Exists(entry))
                    {
                        // Directory.Delete without recursion needs an empty folder, hence the
                        // clear first; if anything inside remains, the delete throws and the
                        // folder is kept.
                        Clear(entry);
                        Directory.Delete(entry);
                    }
                    else
                    {
                        File.Delete(entry);
                    }
                }
                catch (Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.WARN, ex.ToString());
                }
            }
        }

        public static ulong DirSize(DirectoryInfo directory)
        {
            ulong size = 0;
            // An unreadable subfolder makes GetFiles throw, and nothing here catches it.
            foreach (FileInfo file in directory.GetFiles("*", SearchOption.AllDirectories))
            {
                size += (ulong)file.Length;
            }
            return size;
        }
    }
}

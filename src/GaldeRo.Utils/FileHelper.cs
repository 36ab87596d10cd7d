/*
 * Thin wrappers over System.IO for deleting, creating and recursively copying directories.
 */
using System.IO;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 目录操作
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 删除目录及其内容
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                // The true argument removes all files and subfolders. A path that does not exist
                // is skipped by the check above instead of throwing.
                Directory.Delete(path, true);
            }
        }

        public static void CreateDirectory(string path)
        {
            // Does nothing when the directory already exists.
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 递归复制目录（复制到自身时不变）
        /// </summary>
        public static void CopyDirectory(string sourcePath, string destinationPath, bool overwrite)
        {
            // The two full paths are compared as exact strings, so "a" and "a/" count as
            // different. A missing source copies nothing and raises no error.
            if (!Directory.Exists(sourcePath) || Path.GetFullPath(sourcePath) == Path.GetFullPath(destinationPath))
            {
                return;
            }
            Directory.CreateDirectory(destinationPath);
            foreach (string file in Directory.GetFiles(sourcePath))
            {
                // With overwrite false, an existing file of the same name makes File.Copy throw
                // IOException.
                File.Copy(file, Path.Combine(destinationPath, Path.GetFileName(file)), overwrite);
            }
            foreach (string dir in Directory.GetDirectories(sourcePath))
            {
                // Recursion rebuilds each subfolder under the same name in the destination.
                CopyDirectory(dir, Path.Combine(destinationPath, Path.GetFileName(dir)), overwrite);
            }
        }
    }
}

/*
 * Appends timestamped lines to per-kind, per-day files in a Log folder under the executable's
 * directory. The four public methods differ only in the kind prefix. SaveImg writes an image into
 * the same folder.
 */
using System;
using System.IO;
using Emgu.CV;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 日志：程序目录下 Log 文件夹中按日期分文件
    /// </summary>
    public static class LogHelper
    {
        private static readonly string LogFolder = Path.Combine(AppContext.BaseDirectory, "Log");
        /// <summary>
        /// A single lock orders the writes within this process.
        /// </summary>
        private static readonly object Lock = new object();

        private static void Write(string kind, string message)
        {
            lock (Lock)
            {
                // The folder is created on each write, so logging still works if the folder was
                // deleted.
                Directory.CreateDirectory(LogFolder);
                // The file is named kind-yyyyMMdd.log, e.g. Error-<day>.log. DateTime.Now is read
                // twice, so around midnight a line's timestamp and its file date can differ.
                File.AppendAllText(Path.Combine(LogFolder, kind + "-" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + Environment.NewLine);
            }
        }

        public static void Error(string message) => Write("Error", message);

        public static void Msg(string message) => Write("Msg", message);

        public static void UploadErrorLog(string message) => Write("UploadError", message);

        public static void UploadInfoLog(string message) => Write("UploadInfo", message);

        /// <summary>
        /// 保存出错区域的图片
        /// </summary>
        public static void SaveImg(string key, Mat img)
        {
            Directory.CreateDirectory(LogFolder);
            // Runs outside the lock. An image with the same key replaces the earlier one, and the
            // .jpg extension sets the format.
            CvInvoke.Imwrite(Path.Combine(LogFolder, key + ".jpg"), img);
        }
    }
}

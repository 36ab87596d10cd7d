/*
 * Writes a Mat under a TEMPIMG_FOLDER subfolder named by student number, creating the folder if
 * needed, and returns the relative path.
 */
using System.IO;
using Emgu.CV;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 保存学生信息切图
    /// </summary>
    public static class SaveImageToLocal
    {
        /// <summary>
        /// 保存到 TEMPIMG_FOLDER/学号/文件名
        /// </summary>
        public static string SaveImage(Mat mat, string xh, string name)
        {
            // "TempImg/" combined with "123" gives "TempImg/123", resolved against the current
            // directory.
            string folder = Path.Combine(ConfigHelper.ValueItem("TEMPIMG_FOLDER"), xh);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            // An existing file with the same name is replaced, and the format follows the
            // extension.
            CvInvoke.Imwrite(path, mat);
            return path;
        }
    }
}

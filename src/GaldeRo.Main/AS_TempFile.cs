/*
 * Copies files into a temporary directory under a converted file name and keeps a process-wide,
 * in-memory list that pairs each source path with its copy, so that either path can later be found
 * from the other. CopyFile builds the destination path, copies the file, then records the pair
 * through AddRecord, which keeps at most one record per destination path. GetSourcePath maps a
 * copy back to its source. GetDestinationPath maps a source to its copy and drops records whose
 * copy is gone from disk.
 */
using GaldeRo.Model.Dto;
using GaldeRo.Utils;
using System.Collections.Generic;
using System.Linq;

namespace GaldeRo.Main
{
    /// <summary>
    /// 临时文件操作类
    /// </summary>
    public static class AS_TempFile
    {

        /// <summary>
        /// 源路径，目标路径
        /// </summary>
        public static List<TempFile> TempFileList=new List<TempFile>();


        /// <summary>
        /// 复制文件到临时目录，同时记录复制的源文件与目标文件的路径
        /// </summary>
        /// <param name="SourcePath">需要复制的源文件的路径</param>
        /// <param name="DestinationPath">复制后的目标目录(临时目录)</param>
        /// <param name="overwriteexisting"></param>
        /// <returns></returns>
        public static string CopyFile(string SourcePath, string DestinationPath, bool overwriteexisting)
        {
            // The trailing separator lets the file name be joined by plain concatenation below;
            // for example "C:\tmp" becomes "C:\tmp\".
            if (!DestinationPath.EndsWith(System.IO.Path.DirectorySeparatorChar))
                DestinationPath += System.IO.Path.DirectorySeparatorChar;
            if (!System.IO.Directory.Exists(DestinationPath))
                System.IO.Directory.CreateDirectory(DestinationPath); //检查临时目录是否存在
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(SourcePath);
            string SourceFileName = System.IO.Path.GetFileNameWithoutExtension(SourcePath);
            // Only the name stem goes through Chinese2CipherText and the original extension is
            // appended unchanged, so "D:\in\成绩.jpg" still ends in ".jpg".
            string destPath = DestinationPath + ChineseConvertHelper.Chinese2CipherText(SourceFileName) +
                              fileInfo.Extension;
            // When overwriteexisting is false and the destination already exists, CopyTo throws,
            // so no record is added.
            fileInfo.CopyTo(destPath, overwriteexisting);
            AddRecord(SourcePath, destPath);
            return destPath;
        }
        /// <summary>
        /// 添加一条临时数据记录
        /// </summary>
        /// <param name="SourcePath">由GaldeRo.Main.CopyFile方法结合传入参数SourcePath、标记后的DestinationPath路径。</param>
        /// <param name="DestinationPath"></param>
        public static void AddRecord(string SourcePath, string DestinationPath)
        {
            var t = new TempFile() { SourcePath = SourcePath,DestinationPath=DestinationPath };

            // Any earlier record for the same destination is removed first, so copying again
            // replaces the old source mapping instead of adding a duplicate.
            TempFileList.RemoveAll(o => o.DestinationPath == DestinationPath);
            TempFileList.Add(t);
        }

        /// <summary>
        ///  根据临时目录文件路径查找原文件路径。
        /// </summary>
        /// <param name="DestinationPath"></param>
        /// <returns></returns>
        public static string GetSourcePath(string DestinationPath)
        {
            // A missing file throws even when a record exists for it. An existing file with no
            // record returns an empty string.
            if(!System.IO.File.Exists(DestinationPath))
                throw new System.Exception("AS_TempFile.GetSourcePath(string DestinationPath)方法，DestinationPath不存在，DestinationPath："+ DestinationPath);

            if (TempFileList.Any(o => o.DestinationPath == DestinationPath))
                return TempFileList.First(o => o.DestinationPath == DestinationPath).SourcePath;
            else
                return "";
        }
        /// <summary>
        /// 通过源文件路径查找复制到临时目录的文件路径
        /// </summary>
        /// <param name="SourcePath"></param>
        /// <returns></returns>
        public static string GetDestinationPath(string SourcePath)
        {
            // If several records share one source, the first one in the list is used.
            if (TempFileList.Any(o => o.SourcePath == SourcePath))
            {
                string RtStr = TempFileList.First(o => o.SourcePath == SourcePath).DestinationPath;
                if(System.IO.File.Exists(RtStr))
                    return RtStr;
                else
                {
                    // The record whose copy no longer exists is removed, so later calls for that
                    // source also return an empty string without checking the disk.
                    TempFileList.Remove(TempFileList.First(o => o.SourcePath == SourcePath));
                    return "";
                }
            }
            else
                return "";
        }

    }
}

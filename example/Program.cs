/*
 * Runs one answer-sheet recognition pass over a folder of scans against a platform at a local
 * address. It first writes the config file, so every later configuration read sees these values.
 * Arguments containing "=" are wrong=right student-number pairs, and the first argument without
 * "=" is the folder, which defaults to scans beside the executable. After Upload, each flagged
 * student's number is replaced from those pairs or kept as read, the list is passed to AfterCheck,
 * and the static status and result collections of ImageSelect are printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldeRo.Main;
using GaldeRo.Model.Dto;
using GaldeRo.Utils;
using Newtonsoft.Json;

namespace GaldeRo.Example
{
    /// <summary>
    /// 调用示例：识别文件夹（默认 scans）中的答题卡，参数 错误学号=正确学号 用于更正学号
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The folder is resolved to a full path before the current directory changes, so a
            // relative folder argument is read against the starting directory, not the
            // executable's.
            string folder = Path.GetFullPath(args.FirstOrDefault(o => !o.Contains('=')) ?? Path.Combine(AppContext.BaseDirectory, "scans"));
            // Relative config folders such as TEMP_FOLDER and TEMPIMG_FOLDER resolve against the
            // executable's directory from here on.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            string platform = "http://127.0.0.1:5080";
            // The whole config file is replaced, so any key not listed here is gone for every
            // later ConfigHelper.ValueItem call.
            File.WriteAllText(ConfigHelper.ConfigPath, JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["TEMP_FOLDER"] = "Temp/",
                ["TEMPIMG_FOLDER"] = "TempImg/",
                ["DRAW_RECT"] = "N",
                ["ROTATE_FLAG"] = "N",
                ["CHECK_XH"] = "Y",
                ["SHOW_LOG"] = "N",
                ["PLATFORM_URL"] = platform,
                ["P14_URL"] = platform,
                ["HANVON_URL"] = platform
            }));
            // "123=456" maps 123 to 456; with "a=b=c" only "b" is kept. A repeated wrong number
            // makes ToDictionary throw ArgumentException.
            var rightXH = args.Where(o => o.Contains('=')).Select(o => o.Split('=')).ToDictionary(o => o[0], o => o[1]);

            var select = new ImageSelect();
            // File names, without folders, are sorted and joined with ";", e.g. "a.jpg;b.jpg".
            CheckXHDto check = select.Upload(folder, string.Join(";", Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(o => o)), 0);
            foreach (ErrorStudent student in check.ErrorStudents)
            {
                // If a wrong number was given on the command line as "111=222", then 111 becomes
                // 222; otherwise RightXH equals ErrorXH, which leaves that number unchanged.
                student.RightXH = rightXH.TryGetValue(student.ErrorXH, out string xh) ? xh : student.ErrorXH;
            }
            Console.WriteLine("ErrorStudents: " + JsonConvert.SerializeObject(check.ErrorStudents, Formatting.Indented));
            select.AfterCheck(check.ErrorStudents);

            Console.WriteLine("Status: " + JsonConvert.SerializeObject(ImageSelect.dic, Formatting.Indented));
            Console.WriteLine("Results: " + JsonConvert.SerializeObject(ImageSelect.WaitPush, Formatting.Indented));
        }
    }
}

/*
 * Stitches the answer crops of a student's subjective questions into one image, sends that image
 * to a handwriting service and maps the returned text lines back onto the questions.
 * StitchImage_Hanvon and Do must get the same answer list with the same files on disk. Do rebuilds
 * each crop's vertical band from the image heights, in the order Images yields them, so a crop
 * that appears or vanishes between the two calls shifts every later band. Images reads the files
 * from disk again on every enumeration.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Emgu.CV;
using Emgu.CV.CvEnum;
using GaldeRo.Model.Output;
using Newtonsoft.Json;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 手写识别服务
    /// </summary>
    public static class Hanvon_OCR
    {
        /// <summary>
        /// 把学生的主观题切图自上而下拼成一张，返回其路径；没有切图时返回空字符串
        /// </summary>
        public static string StitchImage_Hanvon(List<StuAnswer> answers, string StuID)
        {
            // Materialises the lazy query once, so each file is read a single time and every Mat
            // can be disposed after stitching.
            List<Mat> images = Images(answers).Select(o => o.Value).ToList();
            if (images.Count == 0)
            {
                return "";
            }
            // Stitch allocates a new Mat that the using frees after saving; the source crops are
            // disposed inside, once their pixels have been copied.
            using (Mat stitched = ImageStitcher.Stitch(images))
            {
                images.ForEach(o => o.Dispose());
                return SaveImageToLocal.SaveImage(stitched, StuID, "Hanvon.jpg");
            }
        }

        /// <summary>
        /// 识别拼接图，把落在各题区域内的文字行写入该题的 DistinguishResult
        /// </summary>
        public static List<StuAnswer> Do(string path, List<StuAnswer> answers)
        {
            var content = new ByteArrayContent(File.ReadAllBytes(path));
            // The reply is parsed as a JSON array of lines whose Top and Height are pixel
            // positions in the stitched image.
            string result = new HttpClientHelper().Post(ConfigHelper.ValueItem("HANVON_URL") + "/api/Hanvon/Recognize", content, null);
            List<OcrLine> lines = JsonConvert.DeserializeObject<List<OcrLine>>(result);
            // top is the running y offset of the current crop, which matches the order in which
            // ImageStitcher stacked them.
            int top = 0;
            foreach (var item in Images(answers))
            {
                int bottom = top + item.Value.Height;
                // Only the height is needed, so each freshly read Mat is released at once.
                item.Value.Dispose();
                // A line belongs to a question when its vertical midpoint lies in [top, bottom).
                // With crops 200 and 300 high the bands are [0,200) and [200,500), so a line with
                // Top 190 and Height 30 has midpoint 205 and goes to the second question. A
                // question with no line gets an empty string.
                item.Key.DistinguishResult = string.Join("\n", lines.Where(o => o.Top + o.Height / 2 >= top && o.Top + o.Height / 2 < bottom).Select(o => o.Text));
                top = bottom;
            }
            return answers;
        }

        /// <summary>
        /// Answers with an empty ImagePath or a missing file are skipped, and the caller owns and
        /// must dispose each returned Mat.
        /// </summary>
        private static IEnumerable<KeyValuePair<StuAnswer, Mat>> Images(List<StuAnswer> answers)
        {
            return answers.Where(o => !string.IsNullOrEmpty(o.ImagePath) && File.Exists(o.ImagePath))
                .Select(o => new KeyValuePair<StuAnswer, Mat>(o, CvInvoke.Imread(o.ImagePath, LoadImageType.Color)));
        }

        /// <summary>
        /// 识别出的文字行
        /// </summary>
        private class OcrLine
        {
            public string Text { get; set; }
            public int Top { get; set; }
            public int Height { get; set; }
        }
    }
}

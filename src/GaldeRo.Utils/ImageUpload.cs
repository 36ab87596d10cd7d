/*
 * Keeps the batch list of subjective crops. ImageSave writes a crop under TEMPIMG_FOLDER/<XH>/ and
 * then records it with its metadata and saved path. Init starts a new batch, and Upload posts a
 * local file as multipart form data to the platform's /api/File/Upload, returning the response
 * body.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Emgu.CV;
using GaldeRo.Model.Dto;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 主观题切图的保存与上传
    /// </summary>
    public static class ImageUpload
    {
        /// <summary>
        /// 本批次保存的主观题切图
        /// </summary>
        public static List<StuAnswerImgScoreModel> QuestionScore = new List<StuAnswerImgScoreModel>();

        public static void Init()
        {
            // Assigns a new list instead of clearing, so a reference taken before Init keeps the
            // old entries.
            QuestionScore = new List<StuAnswerImgScoreModel>();
        }

        /// <summary>
        /// 保存切图到 TEMPIMG_FOLDER/学号/题号.jpg 并记录
        /// </summary>
        public static void ImageSave(Mat mat, string SourceImagePath, string QuestionIndex, string PaperCode, string PageIndex, string XH, decimal Score, int ScoringMethod)
        {
            // The file is written before the record is added, so if the write or the config read
            // throws, nothing is recorded. A repeated QuestionIndex for the same XH overwrites the
            // file but adds a second entry.
            string path = SaveImageToLocal.SaveImage(mat, XH, QuestionIndex + ".jpg");
            QuestionScore.Add(new StuAnswerImgScoreModel
            {
                Image = mat,
                PaperCode = PaperCode,
                PageIndex = PageIndex,
                SourceImagePath = SourceImagePath,
                QuestionIndex = QuestionIndex,
                Score = Score,
                ScoringMethod = ScoringMethod,
                TempStorePath = path,
                XH = XH
            });
        }

        /// <summary>
        /// 上传到平台文件存储，返回存储路径
        /// </summary>
        public static string Upload(string LocalPath, string SchoolID, string PaperID, string StuID)
        {
            var content = new MultipartFormDataContent
            {
                { new StringContent(SchoolID ?? ""), "SchoolID" },
                { new StringContent(PaperID ?? ""), "PaperID" },
                { new StringContent(StuID ?? ""), "StuID" },
                { new ByteArrayContent(File.ReadAllBytes(LocalPath)), "File", Path.GetFileName(LocalPath) }
            };
            // Returns the raw response body; a non-success status throws from Post.
            return new HttpClientHelper().Post(BasePlat.GetServerAddr() + "/api/File/Upload", content, null);
        }
    }
}

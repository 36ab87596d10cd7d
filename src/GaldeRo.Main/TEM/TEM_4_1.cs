/*
 * Saves the whole first answer sheet image as a single subjective-question crop under group "1".
 * The crop is labelled with the first detail text of the page 1 subjective's first line feature,
 * and the answer list is passed back untouched.
 */
using Emgu.CV;
using GaldeRo.Model.Dto;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using System.Collections.Generic;
using System.Linq;

namespace GaldeRo.Main.TEM
{
    /// <summary>
    /// 4_1处理
    /// </summary>
    public static class TEM_4_1
    {
        /// <summary>
        /// 区分主观题-答题纸NO.1专注力
        /// </summary>
        /// <param name="srcImage">初始图像Mat</param>
        /// <param name="SourceImagePath">Image源链接</param>
        /// <param name="PaperCode">试卷编码</param>
        /// <param name="XH">学号</param>
        /// <param name="sal">答案集合</param>
        /// <param name="AnswerFeature">答案特征</param>
        /// <returns></returns>
        public static List<StuAnswer> DistinguishSubjective(Mat srcImage, string SourceImagePath, string PaperCode, string XH, List<StuAnswer> sal, AnswerFeature AnswerFeature)
        {
            // The config lookup may fail; the empty catch then leaves the default 'N', so no debug
            // window is shown.
            string DrawRectNeed = "N";
            try
            {
                DrawRectNeed = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch { }
            // First throws if no subjective has PageIndex 1; only element 0 of this list is read
            // below.
            var subjectiveList = AnswerFeature.Subjectives.First(o => o.PageIndex == 1).Content.LineFeatures[0].Details.ToList();//收集大题下每个小题的文字
            #region 第一大题专注力
            #region 1.1
            /*两种获取方式：1、直接写死坐标与宽高；2、每题生成填写个数遍坐标与宽高，有无作答都只供导出*/
            int X1_1 = 0;
            // The region covers the full image, so the cut below copies the whole page.
            int Y1_1 = 0;
            int Width1_1 = srcImage.Width;
            int Height1_1 = srcImage.Height;
            Mat srcImagePaper1_1;
            // With DRAW_RECT set to 'Y', the region is drawn on srcImage and a window blocks until
            // a key is pressed.
            if (DrawRectNeed == "Y")
            {
                srcImage = CommonUtils.DrawRectangle(srcImage, X1_1, Y1_1, Width1_1, Height1_1);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey();
            }
            srcImagePaper1_1 = CommonUtils.CutImage(srcImage, X1_1, Y1_1, Width1_1, Height1_1);
            ImageUpload.ImageSave(srcImagePaper1_1, SourceImagePath, subjectiveList[0].Text, PaperCode, "1", XH, -2, 2);
            #endregion
            #endregion
            return sal;
        }
    }
}

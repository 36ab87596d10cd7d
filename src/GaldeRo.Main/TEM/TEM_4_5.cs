/*
 * Saves the full page image as one subjective answer image, named by the first detail of the
 * subjective configured for PageIndex 5. The answer list is returned unchanged. When DRAW_RECT is
 * "Y", the region is drawn into the image and a blocking debug window opens before the save.
 */
using System.Collections.Generic;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using Emgu.CV;
using GaldeRo.Utils;
using System.Linq;
using System;

namespace GaldeRo.Main.TEM
{
    public static class TEM_4_5
    {
        /// <summary>
        /// 识别主观题
        /// </summary>
        /// <param name="srcImage">图像</param>
        /// <param name="SourceImagePath">图像保存位置</param>
        /// <param name="PaperCode">试卷编码</param>
        /// <param name="XH">考生编号</param>
        /// <param name="sal">答案列表</param>
        /// <param name="AnswerFeature">多级式特征数据</param>
        public static List<StuAnswer> DistinguishSubjective(Mat srcImage, string SourceImagePath, string PaperCode, string XH, List<StuAnswer> sal, AnswerFeature AnswerFeature)
        {
            string DRAW_RECT = "N";

            try
            {
                DRAW_RECT = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }

            #region 主观题识别

            // First() throws InvalidOperationException when no subjective has PageIndex 5, and
            // details needs at least one entry for details[0].
            List<SubjectiveDetails> details = AnswerFeature.Subjectives.Where(o => o.PageIndex == 5).First().Content.LineFeatures[0].Details.ToList();

            //soi题裁剪的起始位置x,y和右下角位置xr,yr
            int x = 0, y = 0, xr = srcImage.Width, yr = srcImage.Height;
            // In debug mode the rectangle is drawn into srcImage itself, so the crop taken next
            // includes the drawn rectangle.
            if (DRAW_RECT == "Y")
            {
                srcImage = CommonUtils.DrawRectangle(srcImage, x, y, xr, yr);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey(0);
            }

            ////图像截取
            Mat roiImage = CommonUtils.CutImage(srcImage, x, y, xr, yr);

            // The "5" passed here matches the PageIndex filter used to pick details.
            ImageUpload.ImageSave(roiImage, SourceImagePath, details[0].Text, PaperCode, "5", XH, -2m, 2);//保存图片，与保存PaperCode的值相同

            #endregion
            return sal;
        }
    }
}

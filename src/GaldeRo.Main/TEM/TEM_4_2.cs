/*
 * Cuts ten fixed-height rows from the second answer sheet and saves each one as a
 * subjective-question crop under group "2". Each crop is labelled with the matching detail text of
 * the second subjective's first line feature, and the input answer list is returned unchanged.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using GaldeRo.Model.Dto;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using System.Collections.Generic;

namespace GaldeRo.Main.TEM
{
    /// <summary>
    /// 4_2处理
    /// </summary>
    public static class TEM_4_2
    {
        /// <summary>
        /// 区分主观题-答题纸NO.2技能迁移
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
            string DrawRectNeed = "N";
            try
            {
                DrawRectNeed = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch { }
            Mat img0 = new Mat();
            //计算图像通道数
            if (srcImage.NumberOfChannels != 1)
            {
                CvInvoke.CvtColor(srcImage, img0, ColorConversion.Bgr2Gray);
            }
            else
            {
                img0 = srcImage;
            }

            int X = 90;
            int Y = 30;
            int Width = 750;
            int Height = 60;

            // The subjective is taken by list position, not by PageIndex; the loop reads details 0
            // to 9, so this line feature needs at least ten.
            var subjective = AnswerFeature.Subjectives[1];
            // Rows are 750x60 at x=90; after row i the top moves to 30 + i*70, giving tops 30,
            // 100, 170, ... 660. The rows are therefore 70 px apart with 10 px gaps, and the last
            // one ends at y=720.
            for (int i = 1; i < 11; i++)
            {
                var name = subjective.Content.LineFeatures[0].Details[i - 1].Text;
                if (DrawRectNeed == "Y")
                {
                    img0 = CommonUtils.DrawRectangle(srcImage, X, Y, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey();
                }
                Mat img = CommonUtils.CutImage(srcImage, X, Y, Width, Height);//技能迁移
                ImageUpload.ImageSave(img, SourceImagePath, name, PaperCode, "2", XH, -2, 2);
                Y = 30 + i * 70;
            }
            return sal;
        }
    }
}

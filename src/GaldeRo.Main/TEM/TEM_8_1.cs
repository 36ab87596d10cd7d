/*
 * Cuts fifteen horizontal strips from the page and saves each one as a subjective answer image.
 * Each strip is named by the matching detail of the first configured subjective. All strips use
 * the same x range and move down in 70-pixel steps. The answer list is returned unchanged.
 */
using System;
using System.Collections.Generic;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using Emgu.CV;
using Emgu.CV.Util;
using GaldeRo.Utils;

namespace GaldeRo.Main.TEM
{
    public static class TEM_8_1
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
            //图像预处理
            Mat processedImage = new Mat();

            // A grayscale copy is made only for colour input; for single-channel input,
            // processedImage refers to srcImage itself.
            if (srcImage.NumberOfChannels != 1)
            {
                CvInvoke.CvtColor(srcImage, processedImage, Emgu.CV.CvEnum.ColorConversion.Bgr2Gray);
            }
            else
            {
                processedImage = srcImage;
            }

            //soi题裁剪的起始位置x,y和右下角位置xr,yr
            int x1 = 90, y1 = 30, xr1 = 750, yr1 = 60;

            // Subjectives[0] needs at least fifteen Details in its first LineFeature, one for each
            // strip in order.
            Subjective subjective = AnswerFeature.Subjectives[0];
            // i runs from 1 to 15, and Details[i - 1] names strip i.
            for (int i = 1; i < 16; i++)
            {
                string questionIndex = subjective.Content.LineFeatures[0].Details[i - 1].Text;
                if (DRAW_RECT == "Y")
                {
                    processedImage = CommonUtils.DrawRectangle(srcImage, x1, y1, xr1, yr1);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }
                // Crops are always cut from srcImage.
                Mat roiImage = CommonUtils.CutImage(srcImage, x1, y1, xr1, yr1);

                ImageUpload.ImageSave(roiImage, SourceImagePath, questionIndex, PaperCode, "1", XH, -2m, 2);//保存图片，与保存PaperCode的值相同
                // Each strip starts 70 pixels below the previous one: 30, 100, 170, and so on up
                // to 1010 for the fifteenth.
                y1 = 30 + i * 70;
            }

            #endregion

            return sal;
        }
    }
}

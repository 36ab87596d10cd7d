/*
 * Finds dark marks in a fixed region of the page and saves one answer strip starting just to the
 * right of each mark. The region is cleaned with a black-hat, an Otsu threshold and an erosion,
 * and its contours are reduced to centre points. Those points are sorted to place the strips, and
 * the i-th strip is named by the i-th detail of the subjective configured for PageIndex 3. The
 * answer list is returned unchanged, and DRAW_RECT set to "Y" opens blocking debug windows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using Emgu.CV;
using Emgu.CV.Util;
using GaldeRo.Utils;
using System.Linq;

namespace GaldeRo.Main.TEM
{
    public static class TEM_8_3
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

            // First() throws InvalidOperationException when no subjective has PageIndex 3. details
            // must have at least as many entries as there are contours, or details[i] throws in
            // the loop below.
            List<SubjectiveDetails> details = AnswerFeature.Subjectives.Where(o => o.PageIndex == 3).First().Content.LineFeatures[0].Details.ToList();

            // Colour input is converted to gray. Single-channel input is used as is, in which case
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
            int x1 = 1080, y1 = 0, xr1 = 50, yr1 = 1538;

            if (DRAW_RECT == "Y")
            {
                processedImage = CommonUtils.DrawRectangle(processedImage, x1, y1, xr1, yr1);
                CvInvoke.Imshow("ProcessedImage", processedImage);
                CvInvoke.WaitKey(0);
            }

            // The crop comes from the gray image when srcImage is in colour, and from srcImage
            // itself otherwise.
            Mat roiImage = CommonUtils.CutImage(processedImage, x1, y1, xr1, yr1);

            // Makes sure the black-hat and Otsu steps below work on a single channel, even if the
            // crop still has colour channels.
            if (roiImage.NumberOfChannels != 1)
            {
                CvInvoke.CvtColor(roiImage, roiImage, Emgu.CV.CvEnum.ColorConversion.Bgr2Gray);
            }



            //形态学运算Mat，3*3的腐蚀，5*5的黑帽运算
            Mat kernel_open = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new System.Drawing.Size(5, 5), new System.Drawing.Point(1, 1));

            //对roiImage 先进行形态学的黑帽运算，再进行自适应二值化
            CvInvoke.MorphologyEx(roiImage, roiImage, Emgu.CV.CvEnum.MorphOp.Blackhat, kernel_open, new System.Drawing.Point(1, 1), 20, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));


            // Otsu picks the threshold itself; ToZero keeps the above-threshold values and zeroes
            // the rest.
            CvInvoke.Threshold(roiImage, roiImage, 0, 255, Emgu.CV.CvEnum.ThresholdType.Otsu | Emgu.CV.CvEnum.ThresholdType.ToZero);//自适应二值化

            Mat kernel_erode = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new System.Drawing.Size(3, 3), new System.Drawing.Point(1, 1));
            // A 3x3 erosion removes isolated specks before contours are selected.
            CvInvoke.Erode(roiImage, roiImage, kernel_erode, new System.Drawing.Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));


            VectorOfVectorOfPoint contours = CommonUtils.GetSelectedContours(roiImage);

            //图像ROI_查找轮廓
            Mat color_mat = CommonUtils.DrawContours(srcImage, contours);

            // One centre point per contour; its length decides how many strips are saved.
            System.Drawing.Point[] gravitys = CommonUtils.GetGravityOfContours(contours);
            // X and Y are sorted separately. The i-th strip therefore combines the i-th smallest Y
            // with the i-th smallest X, and its detail name follows the same Y order.
            System.Drawing.Point[] gravitys_y = gravitys.OrderBy(o => o.Y).ToArray();
            System.Drawing.Point[] gravitys_x = gravitys.OrderBy(o => o.X).ToArray();

            for (int i = 0; i < gravitys_y.Length; i++)
            {
                // Each strip starts 10 pixels to the right of the centre and 30 pixels above it;
                // 1320 and 60 are passed unchanged as the remaining crop arguments. For example, a
                // centre at (25, 400) gives x = 35 and y = 370.
                int x = gravitys_x[i].X + 10, y = gravitys_y[i].Y - 30, xr = 1320, yr = 60;
                if (DRAW_RECT == "Y")
                {
                    processedImage = CommonUtils.DrawRectangle(srcImage, x, y, xr, yr);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                // Each strip is cut from the original srcImage and saved as soon as it is cut.
                ImageUpload.ImageSave(CommonUtils.CutImage(srcImage, x, y, xr, yr), SourceImagePath, details[i].Text, PaperCode, "3", XH, -2m, 2);
            }

            #endregion

            return sal;
        }
    }
}

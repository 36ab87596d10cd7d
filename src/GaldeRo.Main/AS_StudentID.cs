/*
 * Reads the student ID from a resized crop of the ID bubble area. Two grayscale copies go through
 * different morphology and threshold pipelines and are blended 60/40. The contours of the blend
 * are then matched against a grid of ten columns built from the StudentIDConfig offsets, and the
 * per-column digits are concatenated. An empty result is possible, and AS_BaseInfo replaces it
 * with a GUID.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GaldeRo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace GaldeRo.Main
{
    public static class AS_StudentID
    {
        /// <summary>
        /// 获取准考证号
        /// </summary>
        /// <param name="srcImage">输入的准考证图片</param>
        /// <returns></returns>
        public static string GetStudentID(Mat srcImage)
        {
            string DRAW_RECT = "N";
            try
            {
                DRAW_RECT = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {

            }
            int startx = InitJsonConfig.model.StudentIDConfig.StartX;
            int starty = InitJsonConfig.model.StudentIDConfig.StartY;
            int barx = InitJsonConfig.model.StudentIDConfig.BarX;
            int bary = InitJsonConfig.model.StudentIDConfig.BarY;
            int columnCount = 10;

            CommonUtils.GetValueAndDrawGrid_Vertical_1(srcImage, startx, bary, columnCount, starty, barx, 10);
            Mat threshold_output = new Mat();
            Mat threshold_output1 = new Mat();
            // Two grayscale copies are taken so each can be processed separately and combined
            // afterwards.
            Emgu.CV.CvInvoke.CvtColor(srcImage, threshold_output, ColorConversion.Bgr2Gray);
            Emgu.CV.CvInvoke.CvtColor(srcImage, threshold_output1, ColorConversion.Bgr2Gray);
            Mat kernel3x3 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(3, 3), new Point(1, 1));
            Mat kernel5x5 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(5, 5), new Point(1, 1));
            // A blackhat with a 5x5 kernel over 20 iterations isolates dark marks smaller than the
            // kernel.
            CvInvoke.MorphologyEx(threshold_output, threshold_output, MorphOp.Blackhat, kernel5x5, new Point(1, 1), 20, BorderType.Reflect101, new MCvScalar(0, 0, 0));

            CvInvoke.Dilate(threshold_output1, threshold_output1, kernel3x3, new Point(1, 1), 1, BorderType.Reflect101, new MCvScalar(0, 0, 0));
            // The second copy is dilated once, then blackhatted with a 3x3 kernel over 50
            // iterations.
            CvInvoke.MorphologyEx(threshold_output1, threshold_output1, MorphOp.Blackhat, kernel3x3, new Point(1, 1), 50, BorderType.Reflect101, new MCvScalar(0, 0, 0));


            // Otsu with ToZero keeps values above the Otsu level and zeroes the rest; the erode
            // then trims small specks.
            CvInvoke.Threshold(threshold_output, threshold_output, 0, 255, ThresholdType.Otsu | ThresholdType.ToZero);
            CvInvoke.Erode(threshold_output, threshold_output, kernel5x5, new Point(1, 1), 1, BorderType.Reflect101, new MCvScalar(0, 0, 0));


            // A plain Otsu binary threshold, followed by erode then dilate with the same 5x5
            // kernel. This acts as an opening that removes small noise.
            CvInvoke.Threshold(threshold_output1, threshold_output1, 0, 255, ThresholdType.Otsu);
            CvInvoke.Erode(threshold_output1, threshold_output1, kernel5x5, new Point(1, 1), 1, BorderType.Reflect101, new MCvScalar(0, 0, 0));

            CvInvoke.Dilate(threshold_output1, threshold_output1, kernel5x5, new Point(1, 1), 1, BorderType.Reflect101, new MCvScalar(0, 0, 0));

            // The blend weights marks by which pipeline found them. A pixel at 255 in both images
            // stays 255, in only the first it becomes 153, and in only the second it becomes 102.
            double alpha = 0.6;
            double beta = 1.0 - alpha;
            CvInvoke.AddWeighted(threshold_output, alpha,
                threshold_output1, beta, 0.0, threshold_output, DepthType.Default);

            CvInvoke.Dilate(threshold_output, threshold_output, kernel5x5, new Point(1, 1), 1, BorderType.Reflect101, new MCvScalar(0, 0, 0));

            Emgu.CV.Util.VectorOfVectorOfPoint contours = CommonUtils.GetSelectedContours(threshold_output);
            Mat color_mat = CommonUtils.DrawContours(srcImage, contours);

            // Each grid column yields a string, and they are appended left to right to form the
            // ID.
            List<string> lst_str = CommonUtils.GetValueAndDrawGrid_Vertical(color_mat, contours, startx, bary, columnCount, starty, barx, 10);

            StringBuilder sb = new StringBuilder();
            foreach (var item in lst_str)
            {
                sb.Append(item);
            }
            string xh = sb.ToString();
            // Debug view of the detected contours; WaitKey(0) blocks until a key is pressed.
            if (DRAW_RECT == "Y")
            {
                Emgu.CV.CvInvoke.Imshow("color_mat", color_mat);

                Emgu.CV.CvInvoke.WaitKey(0);
            }
            return xh;
        }
    }
}

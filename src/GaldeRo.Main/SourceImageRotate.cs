/*
 * Turns a scanned page and two companion Mats by quarter turns until a marker check succeeds. Each
 * attempt crops the top-left 500x350 window, finds mark contours there, takes the topmost one and
 * probes a small strip to its right. If the strip holds no contour, all three Mats are rotated 90
 * degrees clockwise together so they stay aligned, and the check repeats. After at most four
 * attempts the Mats are handed back through the out parameters.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GaldeRo.Utils;
using System.Drawing;
using System.Linq;

namespace GaldeRo.Main
{
    /// <summary>
    /// 原图旋转
    /// </summary>
    public class SourceImageRotate
    {
        /// <summary>
        /// 原图旋转
        /// </summary>
        public static void Rotate(Mat srcImage, Mat ProcessedImage, Mat Warp_Mat, out Mat srcImage1, out Mat ProcessedImage1, out Mat Warp_Mat1)
        {
            string DrawRectNeed = "N";
            try
            {
                DrawRectNeed = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch { }
            // i caps the attempts at four; j collects the contours found in the probe strip, and
            // any nonzero count ends the loop.
            for (int i = 0, j = 0; (i < 4 && j < 1); i++)
            {
                int _X = 0;
                int _Y = 0;
                int _Width = 500;
                int _Height = 350;
                if (DrawRectNeed == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, _X, _Y, _Width, _Height);
                    CvInvoke.Imshow("ProcessedImage", srcImage);
                    CvInvoke.WaitKey();
                }
                Mat img0 = CommonUtils.CutImage(srcImage, _X, _Y, _Width, _Height);
                //计算图像通道数
                if (img0.NumberOfChannels != 1)
                {
                    CvInvoke.CvtColor(img0, img0, ColorConversion.Bgr2Gray);
                }
                //黑帽运算
                Mat element = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new Size(7, 7), new Point(1, 1));
                // Black-hat with a 7x7 kernel over 20 iterations brings out small dark marks
                // against the lighter paper, so Otsu's threshold below can choose the cut-off on
                // its own.
                CvInvoke.MorphologyEx(img0, img0, Emgu.CV.CvEnum.MorphOp.Blackhat, element, new Point(1, 1), 20, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
                CvInvoke.Threshold(img0, img0, 0, 255, Emgu.CV.CvEnum.ThresholdType.Otsu);
                Point[] contours0Gravitys = CommonUtils.GetGravityOfContours(CommonUtils.GetSelectedContours_Marks(img0));
                Point[] YOrderList = contours0Gravitys.OrderBy(o => o.Y).ToArray();//平面Y轴从上往下找 排序
                // The probe strip starts 50 px right of and 5 px above the topmost centroid; a
                // centroid at (40, 120) gives a 150x25 strip at (90, 115). If no mark contour was
                // found, the sorted array is empty and this index throws.
                int _X1 = YOrderList[0].X + 50;
                int _Y1 = YOrderList[0].Y - 5;
                int _Width1 = 150;
                int _Height1 = 25;
                if (DrawRectNeed == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, _X1, _Y1, _Width1, _Height1);
                    CvInvoke.Imshow("ProcessedImage", srcImage);
                    CvInvoke.WaitKey();
                }
                Mat img1 = CommonUtils.CutImage(srcImage, _X1, _Y1, _Width1, _Height1);
                //计算图像通道数
                if (img1.NumberOfChannels != 1)
                {
                    CvInvoke.CvtColor(img1, img1, ColorConversion.Bgr2Gray);
                }
                //黑帽运算
                Mat element1 = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new Size(5, 5), new Point(1, 1));
                CvInvoke.MorphologyEx(img1, img1, Emgu.CV.CvEnum.MorphOp.Blackhat, element1, new Point(1, 1), 20, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
                Mat element2 = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new Size(15, 15), new Point(1, 1));
                // Dilation merges nearby fragments into larger blobs, so a marking inside the
                // strip survives thresholding as a contour.
                CvInvoke.Dilate(img1, img1, element2, new Point(1, 1), 1, BorderType.Default, new MCvScalar(0, 0, 0));
                CvInvoke.Threshold(img1, img1, 0, 255, Emgu.CV.CvEnum.ThresholdType.Otsu);
                var contour2 = CommonUtils.GetSelectedContours_Permissive(img1);
                j += contour2.Size;
                if (j < 1)
                {
                    // Transpose followed by a horizontal flip turns the image 90 degrees
                    // clockwise, and ProcessedImage and Warp_Mat get the same turn. If all four
                    // attempts fail, the Mats have made a full turn and end in their starting
                    // orientation.
                    CvInvoke.Transpose(srcImage, srcImage);
                    CvInvoke.Flip(srcImage, srcImage, FlipType.Horizontal);

                    CvInvoke.Transpose(ProcessedImage, ProcessedImage);
                    CvInvoke.Flip(ProcessedImage, ProcessedImage, FlipType.Horizontal);

                    CvInvoke.Transpose(Warp_Mat, Warp_Mat);
                    CvInvoke.Flip(Warp_Mat, Warp_Mat, FlipType.Horizontal);
                }
            }
            srcImage1 = srcImage;
            ProcessedImage1 = ProcessedImage;
            Warp_Mat1 = Warp_Mat;
        }
    }
}

/*
 * Splits a two-page scan into left and right halves at two marks found in a 43-pixel strip along
 * the top edge, starting at x = 1080. The strip is converted to gray, black-hat filtered and
 * Otsu-thresholded. Contour centroids are then sorted by X. The left half runs from 0 to the first
 * mark and the right half from the second mark to the edge. Each half is resized to 1200x1700.
 */
using System;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GaldeRo.Utils;
using System.Linq;
using System.Drawing;


namespace GaldeRo.Main
{
  public class CutA3
  {
    /// <summary>
    ///  A3切割左右2部分
    /// </summary>
    /// <param name="srcImage"></param>
    public static void Cut(Mat srcImage, out Mat srcImage1, out Mat srcImage2)
    {
      string drawRect = "N";
      try
      {
        drawRect = ConfigHelper.ValueItem("DRAW_RECT");
      }
      catch (Exception)
      {
      }
      //宽度
      int Width = srcImage.Width - 1080;
      //高度
      int Height = 43;
      //矩形左上角x坐标
      int X1 = 1080;
      //矩形左上角y坐标
      int Y1 = 0;
      if (drawRect == "Y")
      {
        //左右边框线之间写准考证号，在此左右边框线的区域内截取二值图像，通过查找轮廓求质心的方法确定左右边框线的坐标
        srcImage = CommonUtils.DrawRectangle(srcImage, X1, Y1, Width, Height);
        CvInvoke.Imshow("ProcessedImage", srcImage);
        CvInvoke.WaitKey(0);
      }
      Mat refineImg = CommonUtils.CutImage(srcImage, X1, Y1, Width, Height);
      //判断是否为单通道的二值图像
      if (refineImg.NumberOfChannels != 1)
      {
        CvInvoke.CvtColor(refineImg, refineImg, ColorConversion.Bgr2Gray);
      }
      //矩形黑帽运算
      Mat structmat = CvInvoke.GetStructuringElement(ElementShape.Rectangle,
          new Size(5, 5), new Point(1, 1));
      CvInvoke.MorphologyEx(refineImg, refineImg, MorphOp.Blackhat, structmat,
          new Point(1, 1), 20, BorderType.Default, new MCvScalar(0, 0, 0));
      //Otsu阈值
      CvInvoke.Threshold(refineImg, refineImg, 0, 255, ThresholdType.Otsu);

      // At least two mark contours are needed, or pointsBySort[1] throws; the two with the
      // smallest X are used.
      var pointsBySort = CommonUtils.GetGravityOfContours(CommonUtils.GetSelectedContours_Marks(refineImg)).OrderBy(o => o.X).ToArray();

      //左边坐标并修正
      Point point1 = pointsBySort[0];
      // Centroids are relative to the strip, so X1 is added back along with a −19 shift; e.g. a
      // centroid at 150 gives x1 = 150 − 20 + 1 + 1080 = 1211.
      int x1 = point1.X - 20 + 1 + X1;
      //右边坐标并修正
      Point point2 = pointsBySort[1];
      int x2 = point2.X - 20 + 1 + X1;

      //a、裁剪出左半部分，返回Mat
      int x11 = 0, y11 = 0, Width1 = x1, Height1 = srcImage.Height;
      if (drawRect == "Y")
      {
        srcImage = CommonUtils.DrawRectangle(srcImage, x11, y11, Width1, Height1);
      }
      srcImage1 = CommonUtils.CutImage(srcImage, x11, y11, Width1, Height1);
      // Both halves are resized to a fixed 1200x1700 with cubic interpolation, whatever their cut
      // width.
      CvInvoke.Resize(srcImage1, srcImage1, new Size(1200, 1700), 0, 0, Inter.Cubic);

      //b、裁剪出右半部分，返回Mat
      int x21 = x2, y21 = 0, Width2 = srcImage.Width - x2, Height2 = srcImage.Height;
      if (drawRect == "Y")
      {
        srcImage = CommonUtils.DrawRectangle(srcImage, x21, y21, Width2, Height2);
      }
      srcImage2 = CommonUtils.CutImage(srcImage, x21, y21, Width2, Height2);
      CvInvoke.Resize(srcImage2, srcImage2, new Size(1200, 1700), 0, 0, Inter.Cubic);
    }
  }
}

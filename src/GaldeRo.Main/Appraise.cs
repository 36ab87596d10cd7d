/*
 * Scores handwritten red-ink marks on a cropped image. Both methods isolate red pixels by an HSV
 * range, dilate the mask, find external contours and keep only those whose bounding box passes a
 * minimum size. Appraise_Score maps the kept contours onto a fixed grid of cells and converts the
 * hit cells into a decimal score through a value table. Appraise_TrueOrFalse only checks whether
 * any mark survived. Errors in either are logged and rethrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using Emgu.CV.Structure;
using GaldeRo.Utils;

namespace GaldeRo.Main
{
  public static class Appraise
  {
    /// <summary>
    /// HSV bounds for red ink, shared by both methods. OpenCV's 8-bit hue runs 0–180, so 156–180
    /// covers only the upper red band, and value ≥120 drops dark pixels.
    /// </summary>
    private static double h_min_red = 156;
    private static double s_min_red = 46;
    private static double v_min_red = 120;
    private static double h_max_red = 180;
    private static double s_max_red = 255;
    private static double v_max_red = 255;

    /// <summary>
    /// 评分题
    /// </summary>
    /// <param name="srcImage"></param>
    /// <returns></returns>
    public static decimal Appraise_Score(Mat srcImage)
    {
      string drawRect = "N";
      try
      {
        drawRect = ConfigHelper.ValueItem("DRAW_RECT");
      }
      catch (Exception)
      {
      }
      try
      {
        // These grid values go unchanged to both the debug grid drawing and
        // GetTargetValues_Appraise, so the drawn grid shows the cells that are measured.
        int startX = 63;
        int oneLength = 5;
        int height = 43;
        int width = 33;
        int cardWidth = 18;
        /**读图片，颜色空间的变换**/
        Mat img = srcImage;
        Mat hsv = new Mat();
        Mat mat_mask_red = new Mat();
        var lowerb = new ScalarArray(new MCvScalar(h_min_red, s_min_red, v_min_red));
        var upperb = new ScalarArray(new MCvScalar(h_max_red, s_max_red, v_max_red));
        CvInvoke.CvtColor(img, hsv, ColorConversion.Bgr2Hsv, 0);
        CvInvoke.InRange(hsv, lowerb, upperb, mat_mask_red);
        CvInvoke.MedianBlur(mat_mask_red, mat_mask_red, 1);

        Mat element5x5 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(5, 5), new Point(2, 2));
        CvInvoke.Dilate(mat_mask_red, mat_mask_red, element5x5, new Point(1, 1), 1, BorderType.Default, new MCvScalar(0, 0, 0));

        VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
        VectorOfRect boundingBox = new VectorOfRect();
        CvInvoke.FindContours(mat_mask_red, contours, boundingBox, RetrType.External, ChainApproxMethod.ChainApproxNone, default(Point));
        VectorOfVectorOfPoint selectedContours = new VectorOfVectorOfPoint();
        for (int k = 0; k < contours.Size; k++)
        {
          //得到轮廓外接矩形的宽高
          Rectangle rect = CvInvoke.BoundingRectangle(contours[k]);
          // Blobs must be at least 8 wide and 15 tall; e.g. a 10x12 stroke is dropped here but
          // would pass the 10-pixel height limit in Appraise_TrueOrFalse.
          if (rect.Width >= 8 && rect.Height >= 15)
          {
            selectedContours.Push(contours[k]);
          }
        }

        if (drawRect == "Y")
        {
          //画轮廓
          CommonUtils.DrawContours(img, selectedContours);
          //画方格
          Mat mat_grid = CommonUtils.DrawGridByXY_Appraise(img, startX, height, cardWidth, oneLength, width);
          CvInvoke.Imshow("mat_grid", mat_grid);
          CvInvoke.WaitKey(0);
        }

        //根据轮廓得到具体的值
        int[] targetValues = CommonUtils.GetTargetValues_Appraise(selectedContours, startX, height, cardWidth, oneLength, width);
        // This 18-entry value table is passed with the cell hits to GetStringOfIntArray_Appraise,
        // which turns them into the returned score.
        decimal[] allValues = new decimal[] { 50, 40, 30, 20, 10, 0, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0, 0, 0.5m };
        decimal score = CommonUtils.GetStringOfIntArray_Appraise(targetValues, allValues);
        return score;
      }
      catch (Exception e)
      {
        // Failures are logged with their stack trace and rethrown, so callers still see the
        // exception.
        LogHelper.Msg(e.StackTrace);
        throw e;
      }
    }

    /// <summary>
    /// 是非题
    /// </summary>
    /// <param name="srcImage"></param>
    public static decimal Appraise_TrueOrFalse(Mat srcImage)
    {
      string drawRect = "N";
      try
      {
        drawRect = ConfigHelper.ValueItem("DRAW_RECT");
      }
      catch (Exception)
      {
      }
      try
      {
        Mat img = srcImage;
        Mat hsv = new Mat();
        Mat mat_mask_red = new Mat();
        var lowerb = new ScalarArray(new MCvScalar(h_min_red, s_min_red, v_min_red));
        var upperb = new ScalarArray(new MCvScalar(h_max_red, s_max_red, v_max_red));
        CvInvoke.CvtColor(img, hsv, ColorConversion.Bgr2Hsv, 0);
        CvInvoke.InRange(hsv, lowerb, upperb, mat_mask_red);
        // A 9x9 dilation, larger than the scoring path's 5x5, joins broken pen strokes into one
        // contour before the size filter.
        Mat element9x9 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(9, 9), new Point(2, 2));
        CvInvoke.Dilate(mat_mask_red, mat_mask_red, element9x9, new Point(1, 1), 1, BorderType.Default, new MCvScalar(0, 0, 0));

        VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
        VectorOfRect boundingBox = new VectorOfRect();
        CvInvoke.FindContours(mat_mask_red, contours, boundingBox, RetrType.External, ChainApproxMethod.ChainApproxNone, default(Point));
        VectorOfVectorOfPoint selectedContours = new VectorOfVectorOfPoint();
        for (int k = 0; k < contours.Size; k++)
        {
          //得到轮廓外接矩形的宽高
          Rectangle rect = CvInvoke.BoundingRectangle(contours[k]);
          if (rect.Width >= 8 && rect.Height >= 10)
          {
            selectedContours.Push(contours[k]);
          }
        }


        if (drawRect == "Y")
        {
          //画轮廓
          Mat color_mat = CommonUtils.DrawContours(img, selectedContours);
          CvInvoke.Imshow("color_mat", color_mat);
          CvInvoke.WaitKey(0);
        }
        // Any contour that passes the filter counts as a mark: the result is 0 when one or more is
        // found and -1 when none is.
        if (selectedContours.Size > 0)
        {
          return 0;
        }
        else
        {
          return -1;
        }
      }
      catch (Exception e)
      {
        LogHelper.Msg(e.StackTrace);
        throw e;
      }
    }

  }
}

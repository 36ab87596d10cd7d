/*
 * Reads a page's index from a vertical column of 20 mark cells on the binarized page and returns
 * it as a one-based number string.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GaldeRo.Utils;
using System;

namespace GaldeRo.Main
{
    public static class AS_PageIndex
    {
        /// <summary>
        /// 获取页序号
        /// </summary>
        /// <param name="srcImage">源数据</param>
        /// <param name="StartX">配置文件：页序号条形码锚点X坐标</param>
        /// <param name="StartY">配置文件：页序号条形码锚点Y坐标</param>
        /// <param name="BarX">配置文件：条形码1宽度</param>
        /// <param name="BarY">配置文件：条形码1高度</param>
        /// <returns></returns>
        public static string GetPageIndex(Mat srcImage, int StartX, int StartY, int BarX, int BarY)
        {
            string DRAW_RECT = "N";
            try
            {
                DRAW_RECT = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {

            }
            int cellCount = 20;

            Mat threshold_output = new Mat();
            // Dark pixels at or below 190 become white (255), so printed or filled marks turn into
            // contours.
            if (srcImage.NumberOfChannels != 1)
            {
                Emgu.CV.CvInvoke.CvtColor(srcImage, threshold_output, ColorConversion.Bgr2Gray);
                Emgu.CV.CvInvoke.Threshold(threshold_output, threshold_output, 190, 255, ThresholdType.BinaryInv);
            }
            else
            {
                Emgu.CV.CvInvoke.Threshold(srcImage, threshold_output, 190, 255, ThresholdType.BinaryInv);
            }
            // The cell values found in the column at StartX/StartY are joined into a digit string.
            string pageInfo = CommonUtils.GetStringOfIntArray(CommonUtils.GetTargetValues_Vertical(CommonUtils.GetSelectedContours(threshold_output), StartX, BarX, 1, StartY, BarY, cellCount));

            // Converts to one-based numbering, so a read of 0 becomes "1". An empty or non-numeric
            // read makes int.Parse throw.
            string PageIndex = (int.Parse(pageInfo) + 1).ToString();//页序号
            return PageIndex;
        }
    }
}

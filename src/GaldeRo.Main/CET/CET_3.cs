/*
 * Reads the filled answers of one page's objective section. The page image is cut to a band, and
 * two grayscale copies of the band go through different morphology and threshold chains. The
 * copies are blended and searched for contours, and those contours feed
 * CommonUtils.GetValueAndDrawGrid_Horizontal once per answer row. Each value returned from a row
 * becomes a StuAnswer appended to the caller's list. The rows come from five LineFeatures groups
 * of the second Objective entry, so that layout and the fixed pixel offsets here must agree.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using GaldeRo.Main;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldeRo.Main.CET
{
    /// <summary>
    /// CET_3
    /// </summary>
    public static class CET_3
    {
        #region "切图识别客观题"
        /// <summary>
        /// 切图识别客观题
        /// </summary>
        public static List<StuAnswer> DistinguishObjective(Mat srcImage, string PaperCode, string XH, List<StuAnswer> sal, AnswerFeature AnswerFeature)
        {
            // Debug display defaults to off. Any exception from the config lookup leaves it at
            // "N", and only the exact value "Y" turns it on.
            string DrawRect = "N";

            try
            {
                DrawRect = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }

            // The band keeps the full width and drops 150 rows at the top and 10 at the bottom.
            // For the 1568-row image that CET_Main passes, height is 1408 and the band covers rows
            // 150 to 1557.
            int x = 0;
            int y = 150;
            int width = srcImage.Width;
            int height = srcImage.Height - 160;

            if (DrawRect == "Y")
            {
                // srcImage is replaced by DrawRectangle's result, so the cut below is taken from
                // that result rather than from the caller's Mat.
                srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey(0);
            }

            // Every later coordinate, including tempx and tempy, is relative to this band, not to
            // the full page.
            Mat srcImage_s = CommonUtils.CutImage(srcImage, x, y, width, height);

            //创建两个空白区域，分别用于存放提取的水平和垂直的细线 
            Mat gray = new Mat();
            Mat gray_1 = new Mat();
            CvInvoke.CvtColor(srcImage_s, gray, Emgu.CV.CvEnum.ColorConversion.Bgr2Gray);
            CvInvoke.CvtColor(srcImage_s, gray_1, Emgu.CV.CvEnum.ColorConversion.Bgr2Gray);

            #region
            Mat kernel_1 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(3, 3), new Point(1, 1));
            Mat kernel_2 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(5, 5), new Point(1, 1));
            Mat kernel_3 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(9, 9), new Point(1, 1));
            // Black-hat (closing minus source) with the 5x5 kernel, run for 20 iterations, turns
            // dark marks smaller than the kernel bright against the light paper.
            CvInvoke.MorphologyEx(gray, gray, Emgu.CV.CvEnum.MorphOp.Blackhat, kernel_2, new Point(1, 1), 20, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            // The second copy is dilated with the 9x9 kernel before its own 3x3 black-hat pass.
            CvInvoke.Dilate(gray_1, gray_1, kernel_3, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            CvInvoke.MorphologyEx(gray_1, gray_1, Emgu.CV.CvEnum.MorphOp.Blackhat, kernel_1, new Point(1, 1), 20, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            // Otsu picks the threshold from the histogram. ToZero keeps pixels above it at their
            // value and zeroes the rest, so this copy stays graded rather than binary.
            CvInvoke.Threshold(gray, gray, 0, 255, Emgu.CV.CvEnum.ThresholdType.ToZero | Emgu.CV.CvEnum.ThresholdType.Otsu);
            CvInvoke.Erode(gray, gray, kernel_2, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            // Otsu alone combines with Binary, whose value is zero, so this copy becomes pure 0 or
            // 255. The erode then dilate pair that follows trims specks and regrows what survives.
            CvInvoke.Threshold(gray_1, gray_1, 0, 255, Emgu.CV.CvEnum.ThresholdType.Otsu);
            CvInvoke.Erode(gray_1, gray_1, kernel_1, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            CvInvoke.Dilate(gray_1, gray_1, kernel_2, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            double alpha = 0.6;
            double beta = 1 - alpha;
            // The 0.6/0.4 blend makes a pixel that is 255 in both copies 255, but one bright only
            // in the binary copy just 102. Marks found by both chains are therefore strongest.
            CvInvoke.AddWeighted(gray, alpha, gray_1, beta, 0.0, gray);
            CvInvoke.Dilate(gray, gray, kernel_2, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            // Every grid read below shares this contour set and img_color, and img_color is what
            // the debug display later shows.
            VectorOfVectorOfPoint contours = CommonUtils.GetSelectedContours(gray);
            Mat img_color = CommonUtils.DrawContours(srcImage_s, contours);
            #endregion

            if (true)
            {
                // Objectives[1] must exist and its LineFeatures must have at least five entries,
                // otherwise an index exception ends the call.
                Objective AnswerFeature_T = AnswerFeature.Objectives[1];

                // Grid geometry is in band pixels. Columns start at x 117 and cells are 50 by 40,
                // and tempy is the row top that moves down 282 per row in the first four groups.
                int tempx = 117;
                int tempy = 0;
                int width_1 = 50;
                int height_1 = 40;
                int columnCount = 15;
                int step = 5;

                foreach (var t in AnswerFeature_T.Content.LineFeatures[0].Texts)
                {
                    List<string> vs = CommonUtils.GetValueAndDrawGrid_Horizontal(img_color, contours, tempx, width_1, columnCount, tempy, height_1, step);
                    // Each text is one answer row, and its '|'-separated parts name that row's
                    // questions in column order.
                    var _data = t.Split('|');

                    for (int k = 0; k < _data.Length; k++)
                    {
                        StuAnswer sa = new StuAnswer();
                        sa.Index = _data[k];
                        sa.SortIndex = _data[k];
                        // vs[k] pairs the k-th question with the k-th grid value. A text with more
                        // parts than vs has entries throws ArgumentOutOfRangeException, and extra
                        // vs entries are ignored.
                        sa.Answer = vs[k];
                        sa.ScoringMethod = ScoringMethod.Objective;
                        sal.Add(sa);

                    }
                    // tempy is never reset between groups. With two texts in group 0, the rows sit
                    // at y 0 and 282, and group 1 starts at 564.
                    tempy += 282;
                }

                foreach (var t in AnswerFeature_T.Content.LineFeatures[1].Texts)
                {
                    List<string> vs = CommonUtils.GetValueAndDrawGrid_Horizontal(img_color, contours, tempx, width_1, columnCount, tempy, height_1, step);
                    var _data = t.Split('|');

                    for (int k = 0; k < _data.Length; k++)
                    {
                        StuAnswer sa = new StuAnswer();
                        sa.Index = _data[k];
                        sa.SortIndex = _data[k];
                        sa.Answer = vs[k];
                        sa.ScoringMethod = ScoringMethod.Objective;
                        sal.Add(sa);

                    }
                    tempy += 282;
                }


                List<string> strList_1 = AnswerFeature_T.Content.LineFeatures[2].Texts;

                // Groups 2 and 3 read 19 columns per row instead of 15, with the same origin, cell
                // size and row pitch.
                int columnCount_2 = 19;
                foreach (var t in strList_1)
                {
                    List<string> vs = CommonUtils.GetValueAndDrawGrid_Horizontal(img_color, contours, tempx, width_1, columnCount_2, tempy, height_1, step);
                    var _data = t.Split('|');

                    for (int k = 0; k < _data.Length; k++)
                    {
                        StuAnswer sa = new StuAnswer();
                        sa.Index = _data[k];
                        sa.SortIndex = _data[k];
                        sa.Answer = vs[k];
                        sa.ScoringMethod = ScoringMethod.Objective;
                        sal.Add(sa);

                    }
                    tempy += 282;
                }

                foreach (var t in AnswerFeature_T.Content.LineFeatures[3].Texts)
                {
                    List<string> vs = CommonUtils.GetValueAndDrawGrid_Horizontal(img_color, contours, tempx, width_1, columnCount_2, tempy, height_1, step);
                    var _data = t.Split('|');

                    for (int k = 0; k < _data.Length; k++)
                    {
                        StuAnswer sa = new StuAnswer();
                        sa.Index = _data[k];
                        sa.SortIndex = _data[k];
                        sa.Answer = vs[k];
                        sa.ScoringMethod = ScoringMethod.Objective;
                        sal.Add(sa);

                    }
                    tempy += 282;
                }

                List<string> strList_2 = AnswerFeature_T.Content.LineFeatures[4].Texts;

                // Group 4 reads 4 columns per row, and its rows lie side by side. tempy stays
                // where group 3 left it while tempx moves right 573 per text, so a second text
                // starts at x 690.
                int columnCount_3 = 4;
                foreach (var t in strList_2)
                {
                    List<string> vs = CommonUtils.GetValueAndDrawGrid_Horizontal(img_color, contours, tempx, width_1, columnCount_3, tempy, height_1, step);
                    var _data = t.Split('|');

                    for (int k = 0; k < _data.Length; k++)
                    {
                        StuAnswer sa = new StuAnswer();
                        sa.Index = _data[k];
                        sa.SortIndex = _data[k];
                        sa.Answer = vs[k];
                        sa.ScoringMethod = ScoringMethod.Objective;
                        sal.Add(sa);

                    }
                    tempx += 573;
                }
            }

            if (DrawRect == "Y")
            {
                CvInvoke.Imshow("color_mat", img_color);
                CvInvoke.WaitKey(0);

                // With the 1408-row band, this debug cut covers band rows 650 to 1357 and is
                // resized to 985 by 600 only for display.
                Mat srcImage_1 = CommonUtils.CutImage(srcImage_s, x, y + 500, width, height - 700);
                CvInvoke.Resize(srcImage_1, srcImage_1, new System.Drawing.Size(985, 600), 0, 0, Inter.Linear);
                CvInvoke.Imshow("color_mat_1", srcImage_1);
                CvInvoke.WaitKey(0);
            }

            
            // Only the Mats created here are disposed. srcImage belongs to the caller, which
            // disposes it after this returns.
            srcImage_s.Dispose();
            img_color.Dispose();
            gray.Dispose();
            gray_1.Dispose();
            kernel_1.Dispose();
            kernel_2.Dispose();
            kernel_3.Dispose();
            // The list instance passed in is returned, with this page's answers appended after any
            // already in it.
            return sal;
        }
        #endregion

    }
}

/*
 * Handles a page-2 scan in two ways. DistinguishSubjective crops a fixed 876-pixel-wide,
 * full-height strip and saves it the same way as the page-1 handler. DistinguishObjective turns a
 * colour answer image into a mask of filled marks, finds contours in it and reads a grid of cells
 * for each text line into StuAnswer entries. Both methods read DRAW_RECT on every call and, when
 * it is "Y", show the image and wait for a key press.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GaldeRo.Main.CET
{
    public static class CET_2
    {
        /// <summary>
        /// 主观题图片处理
        /// </summary>
        public static void  DistinguishSubjective(Mat srcImage, string SourceImagePath, string PaperCode, string XH, AnswerFeature AnswerFeature)
        {
            string DrawRect = "N";
            try
            {
                DrawRect = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }
            // Throws when no subjective has PageIndex 2; only the first detail's text is used as
            // the save key.
            List<SubjectiveDetails> sd = AnswerFeature.Subjectives.First(o => o.PageIndex == 2).Content.LineFeatures[0].Details.ToList();
            //获取起始坐标  图片宽度  图片高度
            int x = 0;                                          //起始坐标点 X
            int y = 0;                                          //起始坐标点 Y
            int width = 876;                                    //主观题图片宽度
            // The height follows the input, so the strip runs from the top edge to the bottom of
            // srcImage.
            int height =  srcImage.Height;                      //主观题图片高度
                
            if (DrawRect == "Y")
            {
                srcImage = CommonUtils.DrawRectangle(srcImage, x,y, width, height);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey();
            }
            GaldeRo.Utils.ImageUpload.ImageSave(CommonUtils.CutImage(srcImage, x, y, width, height), SourceImagePath, sd[0].Text, PaperCode, "2", XH, -2, 2);
        }

        /// <summary>
        /// 客观题图片处理
        /// </summary>
        public static List<StuAnswer> DistinguishObjective(Mat Answer, string PaperCode, string XH, List<StuAnswer> sal, AnswerFeature AnswerFeature)
        {
            string DrawRect = "N";
            try
            {
                DrawRect = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }
            Mat gray = new Mat();
            Mat gray_1 = new Mat();
            CvInvoke.CvtColor(Answer, gray, ColorConversion.Bgr2Gray);
            CvInvoke.CvtColor(Answer, gray_1, ColorConversion.Bgr2Gray);
            Mat element3 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new System.Drawing.Size(3, 3), new Point(1, 1));
            Mat element = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new System.Drawing.Size(5, 5), new Point(1, 1));
            Mat element9 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new System.Drawing.Size(9, 9), new Point(1, 1));
            // The two grayscale copies take different paths. gray gets a 5x5 black-hat applied 20
            // times, which lifts dark marks smaller than the kernel. gray_1 is first dilated with
            // 9x9 and then black-hatted with 3x3.
            CvInvoke.MorphologyEx(gray, gray, MorphOp.Blackhat, element, new Point(1, 1), 20, BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            CvInvoke.Dilate(gray_1, gray_1, element9, new Point(1, 1), 1, BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            CvInvoke.MorphologyEx(gray_1, gray_1, MorphOp.Blackhat, element3, new Point(1, 1), 20, BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            // Otsu with ToZero keeps the black-hat strength of pixels above the chosen threshold
            // and zeroes the rest, while gray_1 below becomes strictly 0 or 255.
            CvInvoke.Threshold(gray, gray, 0, 255, ThresholdType.Otsu | ThresholdType.ToZero);
            CvInvoke.Erode(gray, gray, element, new Point(1, 1), 1, BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            CvInvoke.Threshold(gray_1, gray_1, 0, 255, ThresholdType.Otsu);
            CvInvoke.Erode(gray_1, gray_1, element3, new Point(1, 1), 1, BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            CvInvoke.Dilate(gray_1, gray_1, element, new Point(1, 1), 1, BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            double alpha = 0.6;
            double beta = (1.0 - alpha);
            // Blends the two masks 0.6 to 0.4. A pixel at 255 in both stays 255, one lit only in
            // gray becomes 153, and one lit only in gray_1 becomes 102, so agreement between the
            // masks counts most.
            CvInvoke.AddWeighted(gray, alpha, gray_1, beta, 0.0, gray);
            CvInvoke.Dilate(gray, gray, element, new Point(1, 1), 1, BorderType.Default, new Emgu.CV.Structure.MCvScalar(0, 0, 0));
            VectorOfVectorOfPoint filteredContours = CommonUtils.GetSelectedContours(gray);
            Mat clone = CommonUtils.DrawContours(Answer, filteredContours);
            List<string> itcl = AnswerFeature.Objectives[0].Content.LineFeatures[0].Texts;
            //获取起始坐标  图片宽度  图片高度
            int x = 55;
            int y = 25;
            int rect_width = 50;
            int rect_height = 30;
            int rect_col_cnt = 4;
            int rect_row_cnt = 5;
            foreach (string line in itcl)
            {
                List<string> ll = CommonUtils.GetValueAndDrawGrid_Horizontal(clone, filteredContours, x, rect_width, rect_col_cnt, y, rect_height, rect_row_cnt);
                // Each '|'-separated entry is a question number paired by position with ll; ll
                // needs at least as many values as the line has entries, or ll[i] throws.
                string[] sas = line.Split('|');
                for (int i = 0; i < sas.Length; i++)
                {
                    StuAnswer sa = new StuAnswer() { Index = sas[i], SortIndex = sas[i], Answer = ll[i], ScoringMethod = 0 };
                    sal.Add(sa);
                }
                x += 266;
            }
            if (DrawRect == "Y")
            {

                CvInvoke.Imshow("color_mat", clone);
                CvInvoke.WaitKey();
            }

            gray.Dispose();
            gray_1.Dispose();
            element3.Dispose();
            element.Dispose();
            element9.Dispose();
                // The returned list is the same sal object passed in, with this image's answers
                // appended.
                return sal;
        }
    }
}

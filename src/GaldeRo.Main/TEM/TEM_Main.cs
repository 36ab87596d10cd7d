/*
 * Routes one scanned page of a TEM-4 or TEM-8 paper to the code that reads it. Each Process method
 * compares PageIndex with page-number strings and cuts fixed pixel rectangles out of srcImage. It
 * rescales each cut with cubic interpolation to the size its page handler works on and calls that
 * handler with the running answer list. The cut is disposed after the handler returns. Each
 * handler's returned list replaces sal, so answers build up as pages are processed.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV.Util;
using Emgu.CV.CvEnum;
namespace GaldeRo.Main.TEM
{
    /// <summary>
    /// Holds no state; both methods are static and work only on their arguments.
    /// </summary>
    public class TEM_Main
    {
        /// <summary>
        /// TEM-4
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="SourceImagePath"></param>
        /// <param name="AnswerFeature"></param>
        /// <param name="PageIndex"></param>
        /// <param name="XH"></param>
        /// <param name="PaperType"></param>
        /// <param name="EveryPageHaveHeader"></param>
        /// <returns></returns>
        public static List<StuAnswer> Process_TEM_4(Mat srcImage, string SourceImagePath, AnswerFeature AnswerFeature, string PageIndex, string XH, string PaperType, bool EveryPageHaveHeader, List<StuAnswer> sal, List<AssociateDetail> AssociateDetailList, string DrawRect,string PAPERID)
        {

            // The branches are separate if statements, but PageIndex can equal only one literal,
            // so at most one runs. Any other value, including null, returns sal untouched.
            if (PageIndex == "1")
            {
                // Page 1 covers x 62 to 1173 and y 470 to 1639, so srcImage must extend at least
                // that far.
                int X0 = 62;//截取的起始点
                int Y0 = 470; //截取的起始点
                int Width = 1112;
                int Height = 1170;
                // DrawRectangle returns the marked image, which replaces srcImage before the cut.
                // WaitKey(0) blocks until a key is pressed, so this path needs an interactive
                // desktop session.
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                // Resizing in place to 876x1120 scales width by 876/1112, about 0.79, and height
                // by 1120/1170, about 0.96, so the aspect ratio changes.
                CvInvoke.Resize(SC1, SC1, new Size(876, 1120), 0, 0, Inter.Cubic);
                 sal = TEM_4_1.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                // SC1 holds native memory that is released here, so the handler must not keep
                // using it after it returns.
                SC1.Dispose();
            }
            // Page 2 is a shorter strip, y 530 to 1319, scaled to 876x750.
            if (PageIndex == "2")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 530; //截取的起始点
                int Width = 1112;
                int Height =790;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    // In preview mode, the marked page is also written to a fixed bitmap path on
                    // disk, replacing any earlier file there.
                    CvInvoke.Imwrite("E:\\m1.bmp", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(876, 750), 0, 0, Inter.Cubic);
                  sal = TEM_4_2.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            // Page 3 has two areas read in order: objective answers first, then subjective
            // answers. The list returned by the first call feeds the second.
            if (PageIndex == "3")
            {
                int X0 = 60;//截取的起始点
                int Y0 = 333; //截取的起始点
                int Width = 1112;
                int Height = 888;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                // The cut goes from 1112x888 to 1368x1097, roughly 1.23 on both axes, so unlike
                // the subjective cuts it keeps its proportions.
                CvInvoke.Resize(SC1, SC1, new Size(1368, 1097), 0, 0, Inter.Cubic);
                sal = TEM_4_3.DistinguishObjective(SC1, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
                // The second area starts at row 1225, just below the first, which ends before 333
                // + 888 = 1221. It reuses the same variables.
                X0 = 61;//截取的起始点
                Y0 = 1225; //截取的起始点
                Width = 1112;
                Height = 330;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC2 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                // The subjective strip shrinks from 1112x330 to 876x300.
                CvInvoke.Resize(SC2, SC2, new Size(876, 300), 0, 0, Inter.Cubic);
                sal = TEM_4_3.DistinguishSubjective(SC2, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC2.Dispose();
            }
            // Pages 4 and 5 use the same rectangle and target size as page 1, but each calls its
            // own handler.
            if (PageIndex == "4")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 470; //截取的起始点
                int Width = 1112;
                int Height = 1170;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(876, 1120), 0, 0, Inter.Cubic);
                 sal = TEM_4_4.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            if (PageIndex == "5")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 470; //截取的起始点
                int Width = 1112;
                int Height = 1170;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(876, 1120), 0, 0, Inter.Cubic);
                sal = TEM_4_5.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            // Returns the list from the last matching handler, or the caller's own list if no
            // branch matched.
            return   sal;
        }
        /// <summary>
        /// TEM-8
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="SourceImagePath"></param>
        /// <param name="AnswerFeature"></param>
        /// <param name="PageIndex"></param>
        /// <param name="XH"></param>
        /// <param name="PaperType"></param>
        /// <param name="EveryPageHaveHeader"></param>
        /// <returns></returns>
        public static List<StuAnswer> Process_TEM_8(Mat srcImage, string SourceImagePath, AnswerFeature AnswerFeature, string PageIndex, string XH, string PaperType, bool EveryPageHaveHeader, List<StuAnswer> sal, List<AssociateDetail> AssociateDetailList, string DrawRect, string PAPERID)
        {

            // The same dispatch runs over pages "1" to "6". Page 1 starts lower here, at row 530,
            // so its cut runs from y 530 to 1699.
            if (PageIndex == "1")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 530; //截取的起始点
                int Width = 1112;
                int Height = 1170;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(876, 1120), 0, 0, Inter.Cubic);
                sal = TEM_8_1.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            // Page 2 is the two-area page: an objective strip at y 332 to 741, then a subjective
            // strip at y 845 to 1344.
            if (PageIndex == "2")
            {
                int X0 = 60;//截取的起始点
                int Y0 = 332; //截取的起始点
                int Width = 1112;
                int Height = 410;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                // This strip is stretched much more vertically than horizontally: 752/410 is about
                // 1.83, while 1368/1112 is about 1.23.
                CvInvoke.Resize(SC1, SC1, new Size(1368, 752), 0, 0, Inter.Cubic);
                sal = TEM_8_2.DistinguishObjective(SC1, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
                // Rows 742 to 844, between the two strips, are never cut.
                X0 = 61;//截取的起始点
                 Y0 = 845; //截取的起始点
                 Width = 1112;
                 Height = 500;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC2 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                // The 500 rows become 385 and the 1112 columns become 876, factors of about 0.77
                // and 0.79.
                CvInvoke.Resize(SC2, SC2, new Size(876, 385), 0, 0, Inter.Cubic);
                sal = TEM_8_2.DistinguishSubjective(SC2, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC2.Dispose();
            }
            // Page 3 is read as one tall subjective area, y 470 to 1689, enlarged to 1368x1568.
            if (PageIndex == "3")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 470; //截取的起始点
                int Width = 1112;
                int Height = 1220;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(1368, 1568), 0, 0, Inter.Cubic);
                sal = TEM_8_3.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            // Pages 4, 5 and 6 all resize to 876x1120, but they start at different rows (515, 470,
            // 395) and have different heights (1170, 1185, 1300). Their handlers then save that
            // resized image whole.
            if (PageIndex == "4")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 515; //截取的起始点
                int Width = 1112;
                int Height = 1170;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(876, 1120), 0, 0, Inter.Cubic);
                sal = TEM_8_4.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            if (PageIndex == "5")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 470; //截取的起始点
                int Width = 1112;
                int Height = 1185;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(876, 1120), 0, 0, Inter.Cubic);
                sal = TEM_8_5.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            if (PageIndex == "6")
            {
                int X0 = 62;//截取的起始点
                int Y0 = 395; //截取的起始点
                int Width = 1112;
                int Height = 1300;
                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat SC1 = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
                CvInvoke.Resize(SC1, SC1, new Size(876, 1120), 0, 0, Inter.Cubic);
                sal = TEM_8_6.DistinguishSubjective(SC1, SourceImagePath, PAPERID, XH, sal, AnswerFeature);
                SC1.Dispose();
            }
            // Page numbers outside "1" to "6", such as "7", fall through and return sal as passed
            // in.
            return sal;
        }

    }
}

/*
 * Routes pages exactly as CET_Main does, with the same handlers, target sizes and results, but
 * with rectangles placed for another page layout. Pages 1 and 3 use identical rectangles, while
 * pages 2 and 4 start much higher on the page and are 1110 wide. The handlers use fixed internal
 * offsets, so each rectangle here must resize to content placed the same way as in CET_Main's
 * cuts.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GaldeRo.Main.CET;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using System.Collections.Generic;

namespace GaldeRo.Main.CET
{
    /// <summary>
    /// CET_Main_A3
    /// </summary>
    public class CET_Main_A3
    {
        public static List<StuAnswer> Process(Mat srcImage, string SourceImagePath, AnswerFeature AnswerFeature, string PageIndex, string XH, string PaperType, bool EveryPageHaveHeader, List<StuAnswer> sal, List<AssociateDetail> AssociateDetailList, string DrawRect, string PAPERID)
        {
            if (PageIndex == "1")
            {
                int x = 62;
                int y = 319;
                int width = 1112;
                int height = 1367;

                if (DrawRect == "Y")
                {
                    // srcImage is replaced by DrawRectangle's output, so the cut below comes from
                    // that output.
                    srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat srcImage_T1 = CommonUtils.CutImage(srcImage, x, y, width, height);
                CvInvoke.Resize(srcImage_T1, srcImage_T1, new System.Drawing.Size(876, 1120), 0, 0, Inter.Linear);
                CET_1.Distinguish(srcImage_T1, SourceImagePath, PAPERID, XH, AnswerFeature);
                srcImage_T1.Dispose();
            }

            if (PageIndex == "2")
            {
                // The page-2 subjective region covers y 60 to 756 and is squeezed to 876 by 537.
                // That is a vertical factor of about 0.77 against about 0.79 horizontally.
                int x = 62;
                int y = 60;
                int width = 1110;
                int height = 697;

                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat srcImage_T1 = CommonUtils.CutImage(srcImage, x, y, width, height);
                CvInvoke.Resize(srcImage_T1, srcImage_T1, new System.Drawing.Size(876, 537), 0, 0, Inter.Linear);
                CET_2.DistinguishSubjective(srcImage_T1, SourceImagePath, PAPERID, XH, AnswerFeature);
                srcImage_T1.Dispose();

                // The objective strip starts at y 953, 196 rows below the upper region. It keeps
                // the 200-row height and the 1368 by 253 target so CET_2's grid offsets still fit.
                x = 62;
                y = 953;
                width = 1110;
                height = 200;

                if (DrawRect == "Y")
                {
                    // This second debug draw works on the image the first draw returned.
                    srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat srcImage_T2 = CommonUtils.CutImage(srcImage, x, y, width, height);
                CvInvoke.Resize(srcImage_T2, srcImage_T2, new System.Drawing.Size(1368, 253), 0, 0, Inter.Linear);
                // Only this call and page 3's can change which list is returned.
                sal = CET_2.DistinguishObjective(srcImage_T2, PAPERID, XH, sal, AnswerFeature);
                srcImage_T2.Dispose();
            }

            if (PageIndex == "3")
            {
                // This rectangle is identical to CET_Main's page 3, and its bottom at y 1685 sets
                // the minimum page height for this branch.
                int x = 70;
                int y = 319;
                int width = 1101;
                int height = 1367;

                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat srcImage_T2 = CommonUtils.CutImage(srcImage, x, y, width, height);
                CvInvoke.Resize(srcImage_T2, srcImage_T2, new System.Drawing.Size(1368, 1568), 0, 0, Inter.Linear);
                sal = CET_3.DistinguishObjective(srcImage_T2, PAPERID, XH, sal, AnswerFeature);
                srcImage_T2.Dispose();
            }

            if (PageIndex == "4")
            {
                // Page 4 starts at y 50, so the region ends at row 1416. It is resized to the 876
                // by 1120 size against which CET_4's 100-row top margin is measured.
                int x = 62;
                int y = 50;
                int width = 1110;
                int height = 1367;

                if (DrawRect == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }

                Mat srcImage_T1 = CommonUtils.CutImage(srcImage, x, y, width, height);
                CvInvoke.Resize(srcImage_T1, srcImage_T1, new System.Drawing.Size(876, 1120), 0, 0, Inter.Linear);
                CET_4.Distinguish(srcImage_T1, SourceImagePath, PAPERID, XH, AnswerFeature);
                srcImage_T1.Dispose();
            }

            // sal is returned as passed unless the page 2 or page 3 branch reassigned it.
            return sal;
        }
    }
}

/*
 * Cuts the answer areas out of one half of a scanned A3 sheet and passes them to the objective and
 * subjective recognizers. Odd page numbers use the left area config and may hold an objective
 * region with a subjective region directly below it. Even page numbers use the right area config
 * and only a single full-area subjective region. Heights are fractions from AnswerFeature scaled
 * by the configured area length. Objective answers flow through sal, which is returned; a
 * recognizer exception is logged with the crop saved, and null is returned.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GaldeRo.Main.GEN
{
    public class GEN_Main_A3
    {
        public static List<StuAnswer> Process(
            Mat srcImage,
            AnswerFeature AnswerFeature,
            string SourceImagePath,
            string PageIndex,
            string XH,
            string PaperType,
            bool EveryPageHaveHeader,
            List<StuAnswer> sal,
            List<AssociateDetail> AssociateDetailList,
            string DrawRect,
            string PAPERID,
            string VersionCode,
            int y1)
        {
            // int.Parse throws on a non-numeric PageIndex; the lowest bit of the parsed number
            // picks the left or right side.
            int pageindex = int.Parse(PageIndex);


            //处理左侧数据
            if ((pageindex & 1) == 1)
            {
                int x = InitJsonConfig.model.LeftAnswerAreaConfig_A3.Answer_X;
                // The 42-pixel step applies per page: page 3 with y1 = 300 gives 300 - 29 - 2*42 =
                // 187, and page 1 gives 271.
                int y =  y1 - 29 - ((pageindex - 1) * 42);
                int width = InitJsonConfig.model.LeftAnswerAreaConfig_A3.Answer_XLength;
                int length = InitJsonConfig.model.LeftAnswerAreaConfig_A3.Answer_YLength;
                var obj = AnswerFeature.Objectives.Any(a => a.PageIndex == int.Parse(PageIndex));
                if (obj)
                {
                    Objective objective = AnswerFeature.Objectives.First(a => a.PageIndex == int.Parse(PageIndex));
                    // Unlike the A4 path, Height is used unadjusted; with length 1500 and Height
                    // 0.3, height is 450.
                    int height = (int)(length * objective.Height);

                    if (objective.PageIndex.ToString() == PageIndex)
                    {
                        if (DrawRect == "Y")
                        {
                            srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                            CvInvoke.Imshow("srcImage", srcImage);
                            // Draws onto srcImage itself, writes it to a fixed file path and
                            // blocks in WaitKey; later crops then come from the marked image.
                            CvInvoke.Imwrite("E:\\Objective.bmp", srcImage);
                            CvInvoke.WaitKey();
                        }


                        Mat matObjective = CommonUtils.CutImage(srcImage, x, y, width, height);
                        // Rescaled to 1368 wide and 1568 * Height tall, so Height 0.3 gives
                        // (int)470.4 = 470 rows.
                        CvInvoke.Resize(matObjective, matObjective, new System.Drawing.Size(1368, (int)(1568 * objective.Height)), 0, 0, Inter.Cubic);

                        try
                        {
                            sal = AS_ObjectiveQuestion.Process(matObjective, objective, sal);
                        }
                        catch (Exception e)
                        {
                            // The GUID ties the log line to the saved crop; returning null drops
                            // the whole answer list for this call.
                            string imgKey = Guid.NewGuid().ToString();
                            LogHelper.Error("页序号:" + PageIndex + ",学生作答识别区（选择题）识别异常，PaperCode:" + PAPERID + ",XH:" + XH + ",Img:" + imgKey + ",e.Message:" + e.Message + "，" + e.StackTrace + "。\r\n");
                            LogHelper.SaveImg(imgKey, matObjective);
                            matObjective.Dispose();
                            return null;
                        }
                        matObjective.Dispose();


                    }
                    // Stacks the subjective region right under the objective one; with no
                    // objective it starts at the y computed from y1.
                    y = y + height;
                }


                var sub = AnswerFeature.Subjectives.Any(a => a.PageIndex == int.Parse(PageIndex));
                if (sub)
                {
                    Subjective subjective = AnswerFeature.Subjectives.First(a => a.PageIndex == int.Parse(PageIndex));
                    // There is no PageIndex text check here, and the crop has no 10-pixel margin,
                    // unlike the right side; it is resized to 876 by 1120 * Height.
                    int height = (int)(length * subjective.Height);


                    if (DrawRect == "Y")
                    {
                        srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                        CvInvoke.Imshow("srcImage", srcImage);
                        CvInvoke.Imwrite("E:\\m1.bmp", srcImage);
                        CvInvoke.WaitKey();
                    }



                    Mat matSubjective = CommonUtils.CutImage(srcImage, x, y, width, height);

                    CvInvoke.Resize(matSubjective, matSubjective, new System.Drawing.Size(876, (int)(1120 * subjective.Height)), 0, 0, Inter.Cubic);
                    try
                    {
                        AS_SubjectiveQuestion.Process(matSubjective, subjective.Content, SourceImagePath, PAPERID, PageIndex, XH, VersionCode, PaperType);
                    }
                    catch (Exception e)
                    {
                        string imgKey = Guid.NewGuid().ToString();
                        LogHelper.Error("页序号:" + PageIndex + ",学生作答识别区（主观题）识别异常，PaperCode:" + PAPERID + ",XH:" + XH + ",Img:" + imgKey + ",e.Message:" + e.Message + "，" + e.StackTrace + "。\r\n");
                        LogHelper.SaveImg(imgKey, matSubjective);
                        matSubjective.Dispose();
                        return null;
                    }
                    matSubjective.Dispose();

                }
            }


            //处理右侧数据
            if ((pageindex & 1) != 1)
            {
                int x = InitJsonConfig.model.RightAnswerAreaConfig_A3.Answer_X;
                // Even pages ignore y1 and start at the configured Answer_Y of the right area.
                int y = InitJsonConfig.model.RightAnswerAreaConfig_A3.Answer_Y;
                int width = InitJsonConfig.model.RightAnswerAreaConfig_A3.Answer_XLength;
                int length = InitJsonConfig.model.RightAnswerAreaConfig_A3.Answer_YLength;
                var sub = AnswerFeature.Subjectives.Any(a => a.PageIndex == int.Parse(PageIndex));
                if (sub)
                {
                    Subjective subjective = AnswerFeature.Subjectives.First(a => a.PageIndex == int.Parse(PageIndex));
                    // This compares text, so a PageIndex like "02" passes the numeric filter but
                    // skips the block, leaving sal unchanged.
                    if (subjective.PageIndex.ToString() == PageIndex)
                    {
                        if (DrawRect == "Y")
                        {
                            srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, length + 10);
                            CvInvoke.Imshow("srcImage", srcImage);
                            CvInvoke.Imwrite("E:\\Subjective.bmp", srcImage);
                            CvInvoke.WaitKey();
                        }

                        Mat matSubjective = CommonUtils.CutImage(srcImage, x, y, width, length + 10);

                        // The right area is always scaled to 876 by 1320, taller than the 1120
                        // used for A4 pages.
                        CvInvoke.Resize(matSubjective, matSubjective, new System.Drawing.Size(876, 1320), 0, 0, Inter.Cubic);

                        try
                        {
                            AS_SubjectiveQuestion.Process(matSubjective, subjective.Content, SourceImagePath, PAPERID, PageIndex, XH, VersionCode, PaperType);
                        }
                        catch (Exception e)
                        {
                            string imgKey = Guid.NewGuid().ToString();
                            LogHelper.Error("页序号:" + PageIndex + ", 学生作答识别区（主观题），PaperCode:" + PAPERID + ",XH:" + XH + ",Img:" + imgKey + ",e.Message:" + e.Message + "，" + e.StackTrace + "。\r\n");
                            LogHelper.SaveImg(imgKey, matSubjective);
                            matSubjective.Dispose();
                            return null;
                        }
                        matSubjective.Dispose();
                    }
                }
            }

            return sal;
        }
    }
}

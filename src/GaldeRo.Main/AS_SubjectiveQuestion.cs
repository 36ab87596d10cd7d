/*
 * Cuts the subjective-question areas out of a processed answer-sheet image and hands each piece to
 * the image upload helper together with a score read from the sheet. A single method walks the
 * question layout row by row, keeping a horizontal cursor (toY) and a vertical cursor (wentLines)
 * that every crop reads and then moves forward. The branch taken depends on each detail's scoring
 * method, its width or height fraction (Percent) and its flags. For versions B and C it also crops
 * the appraisal bars or lines and turns them into scores. When the DRAW_RECT setting is "Y", every
 * crop is first drawn on the image and shown in a window that waits for a key.
 */
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;


namespace GaldeRo.Main
{
    /// <summary>
    /// Holds no state between calls: every cursor and size lives in locals inside Process, so each
    /// call starts again from the top-left of the sheet.
    /// </summary>
    public static class AS_SubjectiveQuestion
    {
        /// <summary>
        /// 主观题切图
        /// </summary>
        /// <param name="Answer">答题卡处理后图片的MAT</param>
        /// <param name="model">主观题信息</param>
        /// <param name="SourceImagePath">图片路径前缀</param>
        /// <param name="PaperCode">试卷编号</param>
        /// <param name="PageIndex">页码</param>
        /// <param name="XH">子题ID</param>
        /// <param name="VersionCode">问卷版本 A B C</param>
        /// <param name="PaperType">试卷类型</param>
        public static void Process(Mat Answer, Model.Input.SubjectiveContent model, string SourceImagePath, string PaperCode, string PageIndex, string XH, string VersionCode, string PaperType)
        {
            // Defaults to "N", so if reading the setting throws, the exception is swallowed and no
            // rectangles are drawn or shown.
            string DRAW_RECT = "N";
            try 
            {
                DRAW_RECT = Utils.ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception) { }

            int toX = 0; //要截取坐标X
            int toY = 0; //要截图片的起始X
            int toH = 0; //行高
            int toH2 = 0;
            // Vertical cursor. Unlike the other offsets it starts at 1% of the image width, not
            // its height, and it only grows as titles, appraisal lines and finished rows are
            // passed.
            int wentLines = 0; //已处理到的Y坐标
            int appraiseLineHeight = 0; //评价线的高度
            int appraiseLineWidth = 0;    //评价线的宽度
            int appraiseBarWidth = 0;   //评价条的宽度
            int appraiseBarHeight = 0;  //评价条的高度
            // Vertical padding added above and below each answer crop, which is why heights below
            // are written as rowHeight + 2 * toYx with y = wentLines - toYx.
            int toYx = Utils.InitJsonConfig.model.SubjectiveQuestion.AnswerArea_LargePosition;
            // toYA is the drop from the row top to the appraisal bar, and toYA2 is the shift left
            // from the cursor to the appraisal line.
            int toYA = Utils.InitJsonConfig.model.SubjectiveQuestion.Appraise_DownPosition;
            int toYA2 = Utils.InitJsonConfig.model.SubjectiveQuestion.AppraiseLineUp;
            bool isA = false;
            // Start offsets scale with the image width. For a 2000-pixel-wide image, imageToX =
            // 26, imageToY = 20 and toX = 1940.
            int imageToX = (int)(Answer.Width * 0.013);//主观题从左向右起始x坐标
            int imageToY = (int)(Answer.Width * 0.01);//主观题起始y坐标
            toX = (int)(Answer.Width * 0.97);
            // toY is the horizontal cursor despite its name. It is reset to imageToX whenever a
            // detail ends a row.
            toY = imageToX;
            wentLines = imageToY;
            toH = Utils.InitJsonConfig.model.SubjectiveQuestion.LineHeight;
            toH2 = Utils.InitJsonConfig.model.SubjectiveQuestion.TitleHeight;
            // Only versions B and C get appraisal sizes and set isA. For other versions every
            // appraisal width and height stays 0, so subtracting appraiseBarWidth or advancing by
            // it changes nothing.
            if (VersionCode == "B" || VersionCode == "C")
            {
                isA = true;
                appraiseLineHeight = Utils.InitJsonConfig.model.SubjectiveQuestion.AppraiseLineHeight;
                appraiseLineWidth = Utils.InitJsonConfig.model.SubjectiveQuestion.AppraiseLineWidth;
                appraiseBarWidth = Utils.InitJsonConfig.model.SubjectiveQuestion.AppraiseBarWidth;
                appraiseBarHeight = Utils.InitJsonConfig.model.SubjectiveQuestion.AppraiseBarHeight;
            }

            // Rows are processed in order, and each detail moves the shared cursors, so the order
            // of LineFeatures and Details must match the order on the sheet.
            foreach (var lineModel in model.LineFeatures)
            {
                // A titled row first skips the title band (TitleHeight) before any crop is taken.
                if (lineModel.WithTitle)
                {
                    wentLines += toH2;
                }
                foreach (var detailModel in lineModel.Details)
                {                    
                    ///不需要线
                    if (detailModel.ScoringMethod == 1)
                    {
                        // Method 1 uses 97% of the width as the usable row width. Later
                        // score-column details reuse whatever toX the last method 1 or 2 detail
                        // left.
                        toX = (int)(Answer.Width * 0.97);
                        int width = 0;
                        if (detailModel.Percent < 1)
                        {
                            // A partial-width answer gives up room for the appraisal bar on its
                            // right. For example, toX = 1940, Percent = 0.5 and appraiseBarWidth =
                            // 60 give width = 910.
                            width = (int)(toX * detailModel.Percent) - appraiseBarWidth;
                            if (DRAW_RECT == "Y")
                            {
                                Answer = CommonUtils.DrawRectangle(Answer, toY + 35, wentLines - toYx, width - 35, toH + 2 * toYx);
                                CvInvoke.Imshow("Answer", Answer);
                                CvInvoke.WaitKey(0);
                            }
                            // The crop starts 35 px to the right of the cursor and is 35 px
                            // narrower, so it still ends where the bar begins. In the example it
                            // runs from x = 61 over 875 px when toY = 26.
                            Mat mat = CommonUtils.CutImage(Answer, toY + 35, wentLines - toYx, width - 35, toH + 2 * toYx);
                            // After this step toY points at the bar's left edge, which is where
                            // the appraisal crop below is taken (936 in the example).
                            toY += width;
                            // -2 is passed when no appraisal is read, which covers every version
                            // other than B and C.
                            decimal score = -2;
                            if (isA)
                            {
                                if (DRAW_RECT == "Y")
                                {
                                    Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight);
                                    CvInvoke.Imshow("Answer", Answer);
                                    CvInvoke.WaitKey(0);
                                }
                                // The bar sits toYA below the row top, and Appraise_TrueOrFalse
                                // turns that small crop into the score saved with this answer.
                                score = Appraise.Appraise_TrueOrFalse(CommonUtils.CutImage(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight));
                            }
                            Utils.ImageUpload.ImageSave(mat, SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);                            
                            // An end-of-row detail moves down one line height and back to the left
                            // margin. Otherwise the cursor moves past the bar, to 996 in the
                            // example, for the next piece on the same row.
                            if (detailModel.IsEndLine)
                            {
                                wentLines += toH;
                                toY = imageToX;
                            }
                            else
                            {
                                toY += appraiseBarWidth;
                            }
                        }
                        else if (detailModel.Percent > 1)
                        {
                            // A detail taller than one line is only cut when IsCorrectQues is set.
                            // Otherwise nothing is cropped and neither cursor moves.
                            if (detailModel.IsCorrectQues)
                            {
                                decimal score = -2;
                                if (isA)
                                {
                                    if (DRAW_RECT == "Y")
                                    {
                                        Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight);
                                        CvInvoke.Imshow("Answer", Answer);
                                        CvInvoke.WaitKey(0);
                                    }
                                    // In this layout the bar is on the left: it is read at the
                                    // cursor and then skipped, so the answer crop starts just
                                    // after it.
                                    score = Appraise.Appraise_TrueOrFalse(CommonUtils.CutImage(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight));
                                    toY += appraiseBarWidth;
                                }
                                if (DRAW_RECT == "Y")
                                {
                                    Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines - toYx, toX - appraiseBarWidth, (int)(toH * detailModel.Percent) + 2 * toYx);
                                    CvInvoke.Imshow("Answer", Answer);
                                    CvInvoke.WaitKey(0);
                                }
                                // The height scales with Percent. For example, LineHeight 50 and
                                // Percent 3 give a 150 px answer plus 2 * toYx padding.
                                Mat mat = CommonUtils.CutImage(Answer, toY, wentLines - toYx, toX - appraiseBarWidth, (int)(toH * detailModel.Percent) + 2 * toYx);
                                Utils.ImageUpload.ImageSave(mat, SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);
                                if (detailModel.IsEndLine)
                                {
                                    // The vertical cursor moves down by the full multi-line height
                                    // (150 in the example), not just one line.
                                    wentLines += (int)(toH * detailModel.Percent);
                                    toY = imageToX;
                                }
                            }
                        }
                        else
                        {
                            // Reached only when Percent is exactly 1: a one-line detail spanning
                            // the row width.
                            if (detailModel.IsCorrectQues)
                            {
                                decimal score = -2;
                                if (isA)
                                {
                                    if (DRAW_RECT == "Y")
                                    {
                                        Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight);
                                        CvInvoke.Imshow("Answer", Answer);
                                        CvInvoke.WaitKey(0);
                                    }
                                    score = Appraise.Appraise_TrueOrFalse(CommonUtils.CutImage(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight));
                                    toY += appraiseBarWidth;
                                }
                                if (DRAW_RECT == "Y")
                                {
                                    // Same layout as the multi-line case, with a bar on the left,
                                    // but one line high plus 5 extra pixels at the bottom.
                                    Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines - toYx, toX - appraiseBarWidth, toH + 2 * toYx + 5);
                                    CvInvoke.Imshow("Answer", Answer);
                                    CvInvoke.WaitKey(0);
                                }
                                Mat mat = CommonUtils.CutImage(Answer, toY, wentLines - toYx, toX - appraiseBarWidth, toH + 2 * toYx + 5);
                                Utils.ImageUpload.ImageSave(mat, SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);
                                if (detailModel.IsEndLine)
                                {
                                    wentLines += toH;
                                    toY = imageToX;
                                }
                            }
                            else
                            {
                                // Without IsCorrectQues the answer comes first over the row width
                                // minus the bar, and the bar follows on its right, as in the
                                // partial-width case but without the 35 px inset.
                                width = toX - appraiseBarWidth;
                                if (DRAW_RECT == "Y")
                                {
                                    Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines - toYx, width, toH + 2 * toYx);
                                    CvInvoke.Imshow("Answer", Answer);
                                    CvInvoke.WaitKey(0);
                                }
                                Mat mat = CommonUtils.CutImage(Answer, toY, wentLines - toYx, width, toH + 2 * toYx);
                                toY += width;
                                decimal score = -2;
                                if (isA)
                                {
                                    if (DRAW_RECT == "Y")
                                    {
                                        Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight);
                                        CvInvoke.Imshow("Answer", Answer);
                                        CvInvoke.WaitKey(0);
                                    }
                                    score = Appraise.Appraise_TrueOrFalse(CommonUtils.CutImage(Answer, toY, wentLines + toYA, appraiseBarWidth, appraiseBarHeight));
                                }
                                Utils.ImageUpload.ImageSave(
                                    mat, SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);
                                if (detailModel.IsEndLine)
                                {
                                    wentLines += toH;
                                    toY = imageToX;
                                }
                                else
                                {
                                    toY += appraiseBarWidth;
                                }
                            }
                        }
                    }
                    ///需要线
                    else if (detailModel.ScoringMethod == 2)
                    {
                        // Method 2 uses 98% of the width as its row width.
                        toX = (int)(Answer.Width * 0.98);
                        decimal score = -2;
                        // Texts containing "$2" skip the appraisal line, so their score stays -2
                        // and wentLines is not advanced for it.
                        if (!detailModel.Text.Contains("$2") && isA)
                        {
                            if (DRAW_RECT == "Y")
                            {
                                Answer = CommonUtils.DrawRectangle(Answer, toY - toYA2, wentLines, appraiseLineWidth, appraiseLineHeight);
                                CvInvoke.Imshow("Answer", Answer);
                                CvInvoke.WaitKey(0);
                            }
                            // The appraisal line is cut at the row top, shifted left by toYA2 from
                            // the cursor.
                            Mat mat = CommonUtils.CutImage(Answer, toY - toYA2, wentLines, appraiseLineWidth, appraiseLineHeight);
                            // The crop is resized to a fixed 852×41 so Appraise_Score always
                            // receives the same input size, whatever the scan resolution.
                            CvInvoke.Resize(mat, mat, new Size(852, 41), 0, 0, Inter.Cubic);
                            score = Appraise.Appraise_Score(mat);
                            mat.Dispose();
                            // The answer area lies below the appraisal line, so the row top moves
                            // down by the line's height before the answer is cut.
                            wentLines += appraiseLineHeight;
                        }
                        // Percent of 1 or more means the answer is cut over the whole image width
                        // from x = 0, ignoring toY.
                        if (detailModel.Percent >= 1)
                        {
                            if (detailModel.IsCorrectQues)
                            {
                                // Versions B and C save the whole block as one image under
                                // detailModel.Text.
                                if (VersionCode == "B" || VersionCode == "C")
                                {
                                    if (DRAW_RECT == "Y")
                                    {
                                        Answer = CommonUtils.DrawRectangle(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx);
                                        CvInvoke.Imshow("Answer", Answer);
                                        CvInvoke.WaitKey(0);
                                    }
                                    Utils.ImageUpload.ImageSave(CommonUtils.CutImage(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx), SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);
                                }
                                else
                                {
                                    if (DRAW_RECT == "Y")
                                    {
                                        Answer = CommonUtils.DrawRectangle(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx);
                                        CvInvoke.Imshow("Answer", Answer);
                                        CvInvoke.WaitKey(0);
                                    }
                                    // Other versions split the full-width block into one image per
                                    // mark found in a narrow column.
                                    Mat mat = CommonUtils.CutImage(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx);
                                    Mat mat2 = new Mat();
                                    // The mark search needs one channel. A colour crop is
                                    // converted into a new Mat, and a gray one is used as it
                                    // stands.
                                    if (mat.NumberOfChannels != 1)
                                    {
                                        CvInvoke.CvtColor(mat, mat2, ColorConversion.Bgr2Gray);
                                    }
                                    else
                                    {
                                        mat2 = mat;
                                    }
                                    //根据字数截图
                                    int iToX = 730;
                                    // The searched strip is 35 px wide from x = 730 and covers the
                                    // full block height. The names iH and iH2 hold width and
                                    // height in that order.
                                    int iToY = 0;
                                    int iH = 35;
                                    int iH2 = (int)(toH * detailModel.Percent) + 2 * toYx;
                                    if (DRAW_RECT == "Y")
                                    {
                                        mat2 = CommonUtils.DrawRectangle(mat2, iToX, iToY, iH, iH2);
                                        CvInvoke.Imshow("ProcessedImage", mat2);
                                        CvInvoke.WaitKey(0);
                                    }
                                    // Only this strip is searched for marks. The final crops are
                                    // cut from the full-width mat.
                                    Mat mat3 = CommonUtils.CutImage(mat2, iToX, iToY, iH, iH2);
                                    if (mat3.NumberOfChannels != 1)
                                    {
                                        CvInvoke.CvtColor(mat3, mat3, ColorConversion.Bgr2Gray);
                                    }
                                    Mat structElement = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(5, 5), new Point(1, 1));
                                    // Black-hat with a 5×5 rectangle over 20 iterations keeps
                                    // small dark marks that stand out from a lighter background
                                    // and suppresses larger shapes.
                                    CvInvoke.MorphologyEx(mat3, mat3, MorphOp.Blackhat, structElement, new Point(1, 1), 20, BorderType.Reflect101, new MCvScalar(0.0, 0.0, 0.0));
                                    // Otsu picks the threshold automatically, and ToZero keeps
                                    // pixels above it at their value and zeroes the rest.
                                    CvInvoke.Threshold(mat3, mat3, 0.0, 255.0, ThresholdType.Otsu | ThresholdType.ToZero);
                                    Point[] gravityOfContours = CommonUtils.GetGravityOfContours(CommonUtils.GetSelectedContours_Permissive(mat3));
                                    // Sorting the centroids top to bottom makes the index j follow
                                    // the order of the marks down the page.
                                    Point[] YOrderList = gravityOfContours.OrderBy((Point o) => o.Y).ToArray();
                                    for (int j = 0; j < YOrderList.Length; j++)
                                    {
                                        // Each piece is a fixed 850×38 box starting 7 px left of
                                        // and 20 px above the mark's centroid.
                                        int iToX2 = YOrderList[j].X - 7;
                                        int iToY2 = YOrderList[j].Y - 20;
                                        int iH3 = 850;
                                        int iH4 = 38;
                                        if (DRAW_RECT == "Y")
                                        {
                                            mat2 = CommonUtils.DrawRectangle(mat, iToX2, iToY2, iH3, iH4);
                                            CvInvoke.Imshow("srcImage", mat);
                                            CvInvoke.WaitKey(0);
                                        }
                                        Mat mat4 = CommonUtils.CutImage(mat, iToX2, iToY2, iH3, iH4);
                                        // Pieces are named by numbering on from Text, so Text must
                                        // parse as an integer here or int.Parse throws. With Text
                                        // "12" and three marks, the names are 12, 13 and 14.
                                        string PointIndex = Convert.ToString(int.Parse(detailModel.Text) + j);
                                        Utils.ImageUpload.ImageSave(mat4, SourceImagePath, PointIndex, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);
                                    }
                                    mat3.Dispose();
                                    structElement.Dispose();
                                    mat2.Dispose();
                                    mat.Dispose();

                                }
                            }
                            else
                            {
                                if (DRAW_RECT == "Y")
                                {
                                    // A multi-line answer without IsCorrectQues is cut full width
                                    // with 5 extra pixels of height.
                                    Answer = CommonUtils.DrawRectangle(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx + 5);
                                    CvInvoke.Imshow("Answer", Answer);
                                    CvInvoke.WaitKey(0);
                                }
                                Mat mat = CommonUtils.CutImage(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx + 5);
                                // Only texts without "$2" get the DrawOverride mark with "TH" at
                                // (0, 20) before saving.
                                if (!detailModel.Text.Contains("$2"))
                                {
                                    mat = CommonUtils.DrawOverride(mat, 0, 20, "TH");
                                }
                                Utils.ImageUpload.ImageSave(mat, SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);
                            }
                            // The vertical cursor moves by the multi-line height. toY is not reset
                            // here because these crops started at x = 0.
                            if (detailModel.IsEndLine)
                            {
                                wentLines += (int)(toH * detailModel.Percent);
                            }
                        }
                        else if (detailModel.Percent < 1)
                        {
                            if (DRAW_RECT == "Y")
                            {
                                Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines - toYx, (int)(toX * detailModel.Percent), toH + 2 * toYx);
                                CvInvoke.Imshow("Answer", Answer);
                                CvInvoke.WaitKey(0);
                            }
                            // A partial-width line answer is toX * Percent wide. For example, 1960
                            // * 0.25 gives 490 px.
                            Mat mat = CommonUtils.CutImage(Answer, toY, wentLines - toYx, (int)(toX * detailModel.Percent), toH + 2 * toYx);
                            // Partial-width crops always get the "TH" override, whether or not the
                            // text contains "$2".
                            Utils.ImageUpload.ImageSave(CommonUtils.DrawOverride(mat, 0, 20, "TH"), SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, score, detailModel.ScoringMethod);
                            if (detailModel.IsEndLine)
                            {
                                wentLines += toH;
                                toY = imageToX;
                            }
                            else
                            {
                                // The cursor moves by exactly the crop width. No bar space is
                                // reserved in this branch.
                                toY += (int)(toX * detailModel.Percent);
                            }
                        }
                    }

                    ////分数栏
                    else
                    {
                        // Any ScoringMethod other than 1 or 2 is treated as a score column.
                        if (detailModel.Percent < 1)
                        {
                            if (DRAW_RECT == "Y")
                            {
                                Answer = CommonUtils.DrawRectangle(Answer, toY, wentLines - toYx, (int)(toX * detailModel.Percent), toH + 2 * toYx);
                                CvInvoke.Imshow("Answer", Answer);
                                CvInvoke.WaitKey(0);
                            }
                            // Uses the toX left by the last method 1 or 2 detail, or 97% of the
                            // width if there was none.
                            Mat mat = CommonUtils.CutImage(Answer, toY, wentLines - toYx, (int)(toX * detailModel.Percent), toH + 2 * toYx);
                            // Score columns are always saved with score 0 and are never appraised.
                            Utils.ImageUpload.ImageSave(mat, SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, 0, detailModel.ScoringMethod);
                            if (detailModel.IsEndLine)
                            {
                                wentLines += toH;
                                toY = imageToX;
                            }
                            else
                            {
                                toY += (int)(toX * detailModel.Percent);
                            }
                        }
                        else
                        {
                            ///分数栏要切整行
                            if (DRAW_RECT == "Y")
                            {
                                Answer = CommonUtils.DrawRectangle(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx);
                                CvInvoke.Imshow("Answer", Answer);
                                CvInvoke.WaitKey(0);
                            }
                            // A score column of full width or more is cut across the whole image
                            // row, from x = 0.
                            Mat mat = CommonUtils.CutImage(Answer, 0, wentLines - toYx, Answer.Width, (int)(toH * detailModel.Percent) + 2 * toYx);
                            Utils.ImageUpload.ImageSave(mat, SourceImagePath, detailModel.Text, PaperCode, PageIndex, XH, 0, detailModel.ScoringMethod);
                            if (detailModel.IsEndLine)
                            {
                                // The row advances by the scaled height and the horizontal cursor
                                // returns to the left margin, ready for the next row.
                                wentLines += (int)(toH * detailModel.Percent);
                                toY = imageToX;
                            }
                        }
                    }
                }
            }
        }
    }
}

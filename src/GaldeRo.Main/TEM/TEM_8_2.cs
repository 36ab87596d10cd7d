/*
 * Reads another page layout with the same pair of operations. DistinguishObjective crops the
 * region from y = 113, cleans it with two blended morphology chains, finds mark contours and reads
 * two groups of choice grids into StuAnswer entries. DistinguishSubjective saves eight horizontal
 * strips as answer images. The objective grid offsets apply to color_mat, which is built from the
 * cropped region, while the strip offsets apply to the image passed in. Both methods return the
 * caller's list sal and honour the DRAW_RECT debug switch with blocking windows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using Emgu.CV;
using Emgu.CV.Util;
using GaldeRo.Utils;
using Newtonsoft.Json.Linq;
using Emgu.CV.CvEnum;

namespace GaldeRo.Main.TEM
{
    public static class TEM_8_2
    {
        /// <summary>   
        /// 识别客观题
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="PaperCode"></param>
        /// <param name="XH"></param>
        /// <param name="sal"></param>
        /// <param name="AnswerFeature"></param>
        public static List<StuAnswer> DistinguishObjective(Mat srcImage, string PaperCode, string XH, List<StuAnswer> sal, AnswerFeature AnswerFeature)
        {
            // A config failure leaves "N"; only the exact value "Y" opens the debug windows.
            string DRAW_RECT = "N";

            try
            {
                DRAW_RECT = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }

            #region 客观题识别
            //选择题识别范围的起始位置x,y和右下角位置xr,yr
            int x = 0, y = 113, xr = srcImage.Width, yr = srcImage.Height - 123;

            //画选择题识别的范围，并显示 
            if (DRAW_RECT == "Y")
            {
                // Drawing replaces srcImage, so the rectangle becomes part of the crop taken next.
                srcImage = CommonUtils.DrawRectangle(srcImage, x, y, xr, yr);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey(0);
            }

            //图像ROI裁剪
            Mat roiImage = CommonUtils.CutImage(srcImage, x, y, xr, yr);
            // Two grayscale copies of the cropped region: one goes through a 5x5 black-hat chain,
            // the other through a 9x9 dilation and a 3x3 black-hat chain. Both black-hats run 20
            // iterations.
            Mat processedImage = new Mat(), processedImage2 = new Mat();
            CvInvoke.CvtColor(roiImage, processedImage, Emgu.CV.CvEnum.ColorConversion.Bgr2Gray);
            CvInvoke.CvtColor(roiImage, processedImage2, Emgu.CV.CvEnum.ColorConversion.Bgr2Gray);


            //形态学运算Mat，3*3的腐蚀，5*5的膨胀和开运算
            Mat kernel_erode = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new System.Drawing.Size(3, 3), new System.Drawing.Point(1, 1));
            Mat kernel_open = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new System.Drawing.Size(5, 5), new System.Drawing.Point(1, 1));
            Mat kernel_dilate = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new System.Drawing.Size(9, 9), new System.Drawing.Point(1, 1));

            //对processedImage 先进行形态学的黑帽运算，再进行自适应二值化
            CvInvoke.MorphologyEx(processedImage, processedImage, Emgu.CV.CvEnum.MorphOp.Blackhat, kernel_open, new System.Drawing.Point(1, 1), 20, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));

            // The 9x9 dilation lightens dark details smaller than the kernel, so the following 3x3
            // black-hat responds only to the dark marks that remain.
            CvInvoke.Dilate(processedImage2, processedImage2, kernel_dilate, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));
            CvInvoke.MorphologyEx(processedImage2, processedImage2, Emgu.CV.CvEnum.MorphOp.Blackhat, kernel_erode, new Point(1, 1), 20, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));


            // Otsu picks the threshold itself. ToZero keeps the above-threshold values and zeroes
            // the rest, so this copy stays graded while the second copy is binary.
            CvInvoke.Threshold(processedImage, processedImage, 0, 255, Emgu.CV.CvEnum.ThresholdType.Otsu | Emgu.CV.CvEnum.ThresholdType.ToZero);//自适应二值化

            CvInvoke.Erode(processedImage, processedImage, kernel_open, new System.Drawing.Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));

            // Binary Otsu: every pixel of the second copy becomes 0 or 255.
            CvInvoke.Threshold(processedImage2, processedImage2, 0, 255, Emgu.CV.CvEnum.ThresholdType.Otsu);

            // The 3x3 erosion drops specks, and the 5x5 dilation on the next line regrows the
            // surviving marks slightly larger.
            CvInvoke.Erode(processedImage2, processedImage2, kernel_erode, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));
            CvInvoke.Dilate(processedImage2, processedImage2, kernel_open, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));

            double alpha = 0.6;
            double beta = 1 - alpha;

            // The weights 0.6 and 0.4 add up to 1. A pixel at 255 in both copies stays 255, and
            // one at 255 only in the binary copy becomes 102.
            CvInvoke.AddWeighted(processedImage, alpha, processedImage2, beta, 0.0, processedImage, Emgu.CV.CvEnum.DepthType.Default);


            // Merges fragments of a mark before contour selection.
            CvInvoke.Dilate(processedImage, processedImage, kernel_open, new Point(1, 1), 1, Emgu.CV.CvEnum.BorderType.Default, new Emgu.CV.Structure.MCvScalar(0));


            // Contours are extracted before the intermediate images and kernels are released; only
            // the contours and roiImage are used afterwards.
            VectorOfVectorOfPoint contours = CommonUtils.GetSelectedContours(processedImage);
            processedImage.Dispose();
            processedImage2.Dispose();
            kernel_erode.Dispose();
            kernel_open.Dispose();
            kernel_dilate.Dispose();
            // The grid reads below draw onto color_mat, which is the cropped colour region with
            // the contours drawn on it.
            Mat color_mat = CommonUtils.DrawContours(roiImage, contours);

            // Needs at least two objectives, each with a first LineFeature whose Texts list holds
            // pipe-separated question blocks.
            List<Objective> ObjectiveList = AnswerFeature.Objectives;

            #region 选择题

            //选择题的多级式答案配置
            //序列号，水平的位置,题数，选择题的侧边跨度间隔,左边的跨度间隔
            List<string> answerarray = ObjectiveList[0].Content.LineFeatures[0].Texts;

            // Cells are 50 by 43 pixels. xcolumn and xcolspace are also used by the second group.
            int first_x = 380, xwidop = 50, ywidop = 43,
               first_y = 20,
               xcolumn = 4, xcolspace = 5;

            // Blocks move 338 pixels to the right, so the first three would start at x = 380, 718
            // and 1056.
            foreach (string answer in answerarray)
            {
                // values is matched to the indices by position and must have at least as many
                // entries as the block has indices.
                List<string> values = CommonUtils.GetValueAndDrawGrid_Horizontal(color_mat, contours, first_x, xwidop, xcolumn, first_y, ywidop, xcolspace);
                string[] indexs = answer.Split('|');
                for (int i = 0; i < indexs.Length; i++)
                {
                    // Index and SortIndex both hold the question index, and the scoring method is
                    // always ObjectiveCompletelyCorrect.
                    StuAnswer sa = new StuAnswer { Index = indexs[i], SortIndex = indexs[i], Answer = values[i], ScoringMethod = ScoringMethods.ObjectiveCompletelyCorrect };
                    sal.Add(sa);
                }
                first_x += 338;
            }


            // The second group reuses the first group's cell size, column count and spacing; only
            // its start row differs, at y = 380.
            List<string> answerarray2 = ObjectiveList[1].Content.LineFeatures[0].Texts;
            //序列号，水平的位置,题数，选择题的侧边跨度间隔,左边的跨度间隔
            int first_x2 = 380, first_y2 = 380;
            foreach (string answer in answerarray2)
            {
                List<string> values = CommonUtils.GetValueAndDrawGrid_Horizontal(color_mat, contours, first_x2, xwidop, xcolumn, first_y2, ywidop, xcolspace);
                string[] indexs = answer.Split('|');
                for (int i = 0; i < indexs.Length; i++)
                {
                    StuAnswer sa = new StuAnswer { Index = indexs[i], SortIndex = indexs[i], Answer = values[i], ScoringMethod = ScoringMethods.ObjectiveCompletelyCorrect };
                    sal.Add(sa);
                }
                // Same 338-pixel step as the first group.
                first_x2 += 338;
            }

            // Shows every contour and grid drawn for both groups.
            if (DRAW_RECT == "Y")
            {
                CvInvoke.Imshow("color_mat", color_mat);
                CvInvoke.WaitKey(0);
            } 
            #endregion
            #endregion

            // Releases the region and drawing images; sal is the caller's list, appended in place.
            roiImage.Dispose();
            color_mat.Dispose();
            return sal;
        }

        /// <summary>
        /// 识别主观题
        /// </summary>
        /// <param name="srcImage">图像</param>
        /// <param name="SourceImagePath">图像保存位置</param>
        /// <param name="PaperCode">试卷编码</param>
        /// <param name="XH">考生编号</param>
        /// <param name="sal">答案列表</param>
        /// <param name="AnswerFeature">多级式特征数据</param>
        public static List<StuAnswer> DistinguishSubjective(Mat srcImage, string SourceImagePath, string PaperCode, string XH, List<StuAnswer> sal, AnswerFeature AnswerFeature)
        {
            string DRAW_RECT = "N";

            try
            {
                DRAW_RECT = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }

            #region 主观题识别

            // Every strip uses the same x1 and xr1; only y1 moves between strips.
            int x1 = 15, y1 = 0, xr1 = srcImage.Width - 20, yr1 = 55;

            // Subjectives[1] needs at least eight Details in its first LineFeature, one for each
            // strip in order.
            Subjective subjective = AnswerFeature.Subjectives[1];
            // Eight strips are saved. y1 is 0 for the first one and is then set to i*47, giving
            // 47, 94, and so on up to 329 for the eighth.
            for (int i = 1; i < 9; i++)
            {
                string questionIndex = subjective.Content.LineFeatures[0].Details[i - 1].Text;
                if (DRAW_RECT == "Y")
                {
                    srcImage=CommonUtils.DrawRectangle(srcImage, x1, y1, xr1, yr1);
                    CvInvoke.Imshow("srcImage", srcImage);
                    CvInvoke.WaitKey(0);
                }
                Mat roiImage = CommonUtils.CutImage(srcImage, x1, y1, xr1, yr1);

                // Each strip is saved as soon as it is cut; nothing is added to sal.
                ImageUpload.ImageSave(roiImage, SourceImagePath, questionIndex, PaperCode, "2", XH, -2m, 2);//保存图片，与保存PaperCode的值相同
                y1 = i * 47;
            }

            #endregion
            return sal;
        }
    }
}

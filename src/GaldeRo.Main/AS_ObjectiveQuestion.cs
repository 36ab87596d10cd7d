/*
 * Reads one block of objective (choice) questions from an answer-sheet image and appends one
 * StuAnswer per labelled answer to the caller's list. The layout is walked twice with the same
 * cursor arithmetic. The first walk hands each group's position to the GetValueAndDrawGrid_*_1
 * helpers. Between the walks, the image is turned into a cleaned mask of filled marks. The second
 * walk reads values from the selected contours at the same positions and pairs them with the
 * labels in each line feature. Layout comes from model.Content (line count, sublines, labels) plus
 * the InitJsonConfig offsets for the vertical or horizontal mode.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;

namespace GaldeRo.Main
{
  /// <summary>
  /// 选择题处理
  /// </summary>
  public static class AS_ObjectiveQuestion
  {
    /// <summary>
    /// 选择题处理
    /// 解决线性问题（水平无断裂无填涂、垂直有断裂无填涂）
    /// </summary>
    /// <returns></returns>
    public static List<StuAnswer> Process(Mat Answer, Objective model, List<StuAnswer> sal)
    {
      // Debug display flag. If the DRAW_RECT setting cannot be read, the exception is swallowed
      // and the default "N" keeps the window at the end of the method closed.
      string drawRect = "N";
      try
      {
        drawRect = ConfigHelper.ValueItem("DRAW_RECT");
      }
      catch (System.Exception)
      {
      }

      // This walk and the matching reading walk below use identical stepping formulas. A change to
      // one must be mirrored in the other, or the reading pass samples different cells.
      if (model.IsVertical)
      {
        #region 垂直做题

        int length = model.Content.LineCount; //有几题
        int startX = InitJsonConfig.model.ObjectiveQuestion_Vertical.StartX; //起始点x 
        int startY = InitJsonConfig.model.ObjectiveQuestion_Vertical.StartY; //起始点y 
        int barX = InitJsonConfig.model.ObjectiveQuestion_Vertical.BarX; //标志框宽度
        int barY = InitJsonConfig.model.ObjectiveQuestion_Vertical.BarY; //标志框高度
        int eachColumn = InitJsonConfig.model.ObjectiveQuestion_Vertical.EachColumn; //列间距
        int eachGroupNum = InitJsonConfig.model.ObjectiveQuestion_Vertical.EachGroupNum; //组线数
        int lineSpace = InitJsonConfig.model.ObjectiveQuestion_Vertical.LineSpace; //行间距

        for (int Line = 1; Line < length + 1; Line++)
        {
          // First throws if LineFeatures has no entry for a line number from 1 to LineCount, so
          // line numbers must run contiguously from 1.
          ObjectiveLineFeature item = model.Content.LineFeatures.First(o => o.Line == Line);

          //绘制线条
          for (int i = 0; i < item.Texts.Count; i++)
          {
            //画几组表格线
            CommonUtils.GetValueAndDrawGrid_Vertical_1(Answer, startX + barY * 5 * i + eachColumn * i, barY, eachGroupNum,
                startY, barX, item.Sublines, 1);
          }
          // Each line block moves down by barX per subline plus lineSpace; e.g. barX 10, Sublines
          // 4, lineSpace 12 moves startY by 52. Column i starts at startX + (5·barY +
          // eachColumn)·i, e.g. barY 20, eachColumn 15, i 2 gives startX + 230.
          startY += barX * item.Sublines + lineSpace;
        }
        #endregion
      }
      else
      {
        #region 水平做题

        int lengthH = model.Content.LineCount; //有几行
        int startXH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.StartX; //起始点x 
        int startYH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.StartY; //起始点y
        int curX = InitJsonConfig.model.ObjectiveQuestion_Horizontal.CurX; //记录x
        int curY = InitJsonConfig.model.ObjectiveQuestion_Horizontal.CurY; //记录y
        int barXH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.BarX; //标志框宽度
        int barYH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.BarY; //标志框高度
        int eachColumnH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.EachColumn; //列间距
        int eachGroupNumH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.EachGroupNum; //组线数
        int lineSpaceH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.LineSpace; //行间距

        curX = startXH;
        curY = startYH;

        for (int Line = 1; Line < lengthH + 1; Line++)
        {
          List<ObjectiveLineFeature> lines_list =
              model.Content.LineFeatures.Where(o => o.Line == Line).ToList();

          // Columns run from 1 to the largest Column in this line. Max throws when the line has no
          // features, and First throws when any column number in that range is missing.
          for (int Column = 1; Column < lines_list.Max(o => o.Column) + 1; Column++)
          {
            ObjectiveLineFeature item = lines_list.First(o => o.Line == Line && o.Column == Column);

            //绘制线条
            CommonUtils.GetValueAndDrawGrid_Horizontal_1(Answer, curX, barXH, item.Sublines, curY, barYH,
                eachGroupNumH);
            // With Sublines 4, barXH 25 and eachColumnH 30, curX moves right by 130. After the
            // last column, curX returns to startXH and curY drops by five bar heights plus
            // lineSpaceH.
            curX += item.Sublines * barXH + eachColumnH;
          }
          curX = startXH;
          curY += barYH * 5 + lineSpaceH;
        }
        #endregion
      }

      #region 去除表格线保留填涂

      Mat gray = new Mat(); //
      Mat AnswerCopy = new Mat(); //
      // Two grayscale copies are filtered separately; only AnswerCopy goes on to thresholding and
      // contour selection.
      CvInvoke.CvtColor(Answer, gray, ColorConversion.Bgr2Gray);
      CvInvoke.CvtColor(Answer, AnswerCopy, ColorConversion.Bgr2Gray);

      Mat element = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(3, 3), new Point(1, 1));

      // Black-hat yields closing minus the image, so dark marks become bright regions on a dark
      // background. Twenty iterations widen the closing so whole filled blocks are captured.
      Mat element5x5 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(5, 5), new Point(1, 1));
      //对灰度图像进行黑帽运算去除表格线
      CvInvoke.MorphologyEx(AnswerCopy, AnswerCopy, MorphOp.Blackhat, element5x5, new Point(1, 1), 20, BorderType.Default,
          new MCvScalar(0, 0, 0));

      //对另一份灰度图像进行黑帽运算
      CvInvoke.MorphologyEx(gray, gray, MorphOp.Blackhat, element, new Point(1, 1), 50, BorderType.Default, new MCvScalar(0, 0, 0));

      //自适应阈值
      CvInvoke.Threshold(AnswerCopy, AnswerCopy, 0, 255, ThresholdType.Otsu | ThresholdType.ToZero);

      //用腐蚀去掉没有和表格线连通的噪点(达到去除表格线，噪音的效果)
      CvInvoke.Erode(AnswerCopy, AnswerCopy, element5x5, new Point(1, 1), 1, BorderType.Default, new MCvScalar(0, 0, 0));
      //用膨胀恢复各个题目的填涂块的形状
      CvInvoke.Dilate(AnswerCopy, AnswerCopy, element5x5, new Point(1, 1), 1, BorderType.Default, new MCvScalar(0, 0, 0));

      // The selected contours come from the cleaned mask, while the overlay is built from Answer.
      // The same selected_contours and color_mat feed both reading branches below.
      VectorOfVectorOfPoint selected_contours = CommonUtils.GetSelectedContours(AnswerCopy);
      //画轮廓
      Mat color_mat = CommonUtils.DrawContours(Answer, selected_contours);

      #endregion

      #region 垂直

      if (model.IsVertical)
      {
        #region 去除表格线保留填涂-垂直

        int length = model.Content.LineCount; //有几题
        int startX = InitJsonConfig.model.ObjectiveQuestion_Vertical.StartX; //起始点x 
        int startY = InitJsonConfig.model.ObjectiveQuestion_Vertical.StartY; //起始点y 
        int barX = InitJsonConfig.model.ObjectiveQuestion_Vertical.BarX; //标志框宽度
        int barY = InitJsonConfig.model.ObjectiveQuestion_Vertical.BarY; //标志框高度
        int eachColumn = InitJsonConfig.model.ObjectiveQuestion_Vertical.EachColumn; //列间距
        int eachGroupNum = InitJsonConfig.model.ObjectiveQuestion_Vertical.EachGroupNum; //组线数
        int lineSpace = InitJsonConfig.model.ObjectiveQuestion_Vertical.LineSpace; //行间距

        for (int Line = 1; Line < length + 1; Line++)
        {
          ObjectiveLineFeature item = model.Content.LineFeatures.First(o => o.Line == Line);

          //绘制线条
          for (int i = 0; i < item.Texts.Count; i++)
          {
            //画几组表格线
            List<string> sa = CommonUtils.GetValueAndDrawGrid_Vertical(color_mat, selected_contours,
             startX + barY * 5 * i + eachColumn * i, barY, eachGroupNum, startY, barX, item.Sublines, 1);


            // Texts[i] holds '|'-separated labels, one per position in sa. Empty labels are
            // skipped but still use up a position, which keeps labels aligned with sa. sa needs at
            // least as many entries as there are labels, or sa[ind] throws.
            string[] indexes = item.Texts[i].Split('|');
            for (int ind = 0; ind < indexes.Length; ind++)
            {
              if (!string.IsNullOrEmpty(indexes[ind]))
              {
                // Index is the text before the first '(' and SortIndex is the whole label; e.g.
                // "7(2)" gives Index "7". A label with no '(' keeps its whole text as Index.
                StuAnswer stuAnswer = new StuAnswer
                {
                  Index = indexes[ind].Split('(')[0],
                  SortIndex = indexes[ind],
                  Answer = sa[ind]
                };
                sal.Add(stuAnswer);
              }
            }
          }
          startY += barX * item.Sublines + lineSpace;
        }

        #endregion
      }

      #endregion

      #region 水平

      else
      {
        #region 去除表格线保留填涂-水平

        int lengthH = model.Content.LineCount; //有几行
        int startXH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.StartX; //起始点x 
        int startYH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.StartY; //起始点y
        int curX = InitJsonConfig.model.ObjectiveQuestion_Horizontal.CurX; //记录x
        int curY = InitJsonConfig.model.ObjectiveQuestion_Horizontal.CurY; //记录y
        int barXH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.BarX; //标志框宽度
        int barYH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.BarY; //标志框高度
        int eachColumnH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.EachColumn; //列间距
        int eachGroupNumH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.EachGroupNum; //组线数
        int lineSpaceH = InitJsonConfig.model.ObjectiveQuestion_Horizontal.LineSpace; //行间距

        curX = startXH;
        curY = startYH;

        for (int Line = 1; Line < lengthH + 1; Line++)
        {
          List<ObjectiveLineFeature> lines_list =
              model.Content.LineFeatures.Where(o => o.Line == Line).ToList();

          for (int Column = 1; Column < lines_list.Max(o => o.Column) + 1; Column++)
          {
            ObjectiveLineFeature item = lines_list.First(o => o.Line == Line && o.Column == Column);

            //精确绘制线条
            List<string> sa = CommonUtils.GetValueAndDrawGrid_Horizontal(color_mat, selected_contours,
             curX, barXH, item.Sublines, curY, barYH, eachGroupNumH);

            // Horizontal features use only Texts[0], one label string per column block. The
            // vertical branch instead reads one Texts entry per column.
            string[] indexes = item.Texts[0].Split('|');
            for (int ind = 0; ind < indexes.Length; ind++)
            {
              if (!string.IsNullOrEmpty(indexes[ind]))
              {
                // Unlike the vertical branch, horizontal answers set ScoringMethod explicitly to
                // 0.
                StuAnswer stuAnswer = new StuAnswer
                {
                  Index = indexes[ind].Split('(')[0],
                  SortIndex = indexes[ind],
                  Answer = sa[ind],
                  ScoringMethod = 0
                };
                sal.Add(stuAnswer);
              }
            }

            curX += item.Sublines * barXH + eachColumnH;
          }
          curX = startXH;
          curY += barYH * 5 + lineSpaceH;
        }

        #endregion
      }

      #endregion

      // WaitKey(0) blocks until a key is pressed, so "Y" is usable only with someone at the
      // screen.
      if (drawRect == "Y")
      {
        CvInvoke.Imshow("color_mat", color_mat);
        CvInvoke.WaitKey(0);
      }

      // sal is the caller's own list, with this block's answers appended in line, column and label
      // order.
      return sal;
    }
  }
}

/*
 * Loads the answer-sheet layout from LayoutConfig.json beside the executable into a static model
 * the first time the class is used. Unlike ConfigHelper, the values stay cached until Init_New
 * reloads them. LayoutConfig groups integer positions and sizes for the page-index marks, the QR
 * code, the student-ID area, answer-bubble grids, contour filters, the A4 answer area and the A3
 * left and right halves, and subjective cropping.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 答题卡版面配置：程序目录下的 LayoutConfig.json
    /// </summary>
    public static class InitJsonConfig
    {
        /// <summary>
        /// Runs in the static initializer. A missing or malformed file there surfaces as
        /// TypeInitializationException, and every later access to the class fails the same way for
        /// the rest of the process.
        /// </summary>
        public static LayoutConfig model = Load();

        /// <summary>
        /// 重新读取版面配置
        /// </summary>
        public static void Init_New()
        {
            // Swaps the reference; code that copied the old model keeps the old values. Sections
            // absent from the JSON come back null.
            model = Load();
        }

        private static LayoutConfig Load()
        {
            // Read from the executable's directory, not the current directory.
            return JsonConvert.DeserializeObject<LayoutConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "LayoutConfig.json")));
        }
    }

    /// <summary>
    /// 版面配置
    /// </summary>
    public class LayoutConfig
    {
        public PageIndexAreaConfig PageIndexAreaConfig { get; set; }
        public QRCodeAreaConfig QRCodeAreaConfig { get; set; }
        /// <summary>
        /// Only an A4 variant exists for the student-ID area, while the QR code and answer area
        /// have both A4 and A3 settings.
        /// </summary>
        public StuIDAreaConfig StuIDAreaConfig_A4 { get; set; }
        public GridConfig StudentIDConfig { get; set; }
        public ContourConfig FourCornerConfig { get; set; }
        public ContourConfig SelectedItemConfig { get; set; }
        public AnswerAreaConfig AnswerAreaConfig_A4 { get; set; }
        /// <summary>
        /// A3 sheets are described as two answer areas, a left one and a right one.
        /// </summary>
        public AnswerAreaConfig LeftAnswerAreaConfig_A3 { get; set; }
        public AnswerAreaConfig RightAnswerAreaConfig_A3 { get; set; }
        public GridConfig ObjectiveQuestion_Vertical { get; set; }
        public GridConfig ObjectiveQuestion_Horizontal { get; set; }
        public SubjectiveQuestionConfig SubjectiveQuestion { get; set; }
    }

    /// <summary>
    /// 页序号标记列
    /// </summary>
    public class PageIndexAreaConfig
    {
        public int PageIndex_X { get; set; }
        public int PageIndex_Y { get; set; }
        public int PageIndex_BarX { get; set; }
        public int PageIndex_BarY { get; set; }
    }

    /// <summary>
    /// 二维码区域
    /// </summary>
    public class QRCodeAreaConfig
    {
        public int QRCode_X_A4 { get; set; }
        public int QRCode_Y_A4 { get; set; }
        public int QRCode_X_A3 { get; set; }
        public int QRCode_Y_A3 { get; set; }
        /// <summary>
        /// These lengths are shared by the A4 and A3 QR positions above.
        /// </summary>
        public int QRCode_XLength { get; set; }
        public int QRCode_YLength { get; set; }
    }

    /// <summary>
    /// 准考证号区域
    /// </summary>
    public class StuIDAreaConfig
    {
        public int Stu_X { get; set; }
        public int Stu_XLength { get; set; }
        public int Stu_YLength { get; set; }
    }

    /// <summary>
    /// 填涂网格
    /// </summary>
    public class GridConfig
    {
        /// <summary>
        /// The same grid shape serves the student-ID grid and both objective orientations.
        /// </summary>
        public int StartX { get; set; }
        public int StartY { get; set; }
        public int CurX { get; set; }
        public int CurY { get; set; }
        public int BarX { get; set; }
        public int BarY { get; set; }
        public int EachColumn { get; set; }
        public int EachGroupNum { get; set; }
        public int LineSpace { get; set; }
    }

    /// <summary>
    /// 轮廓筛选条件
    /// </summary>
    public class ContourConfig
    {
        /// <summary>
        /// Paired lower and upper bounds; nothing here checks that Min does not exceed Max.
        /// </summary>
        public double AreaMin { get; set; }
        public double AreaMax { get; set; }
        public double RatioMin { get; set; }
        public double RatioMax { get; set; }
        public int RectWidthMax { get; set; }
        public int RectHeightMax { get; set; }
    }

    /// <summary>
    /// 作答区域
    /// </summary>
    public class AnswerAreaConfig
    {
        public int Answer_X { get; set; }
        public int Answer_Y { get; set; }
        public int Answer_XLength { get; set; }
        public int Answer_YLength { get; set; }
    }

    /// <summary>
    /// 主观题切图
    /// </summary>
    public class SubjectiveQuestionConfig
    {
        /// <summary>
        /// Plain integers read from JSON; this class does no conversion or checking.
        /// </summary>
        public int AnswerArea_LargePosition { get; set; }
        public int Appraise_DownPosition { get; set; }
        public int AppraiseLineUp { get; set; }
        public int LineHeight { get; set; }
        public int TitleHeight { get; set; }
        public int AppraiseLineHeight { get; set; }
        public int AppraiseLineWidth { get; set; }
        public int AppraiseBarWidth { get; set; }
        public int AppraiseBarHeight { get; set; }
    }
}

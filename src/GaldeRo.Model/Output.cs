/*
 * Output shapes: one ResultData per scanned sheet holding its StuAnswer list, integer
 * scoring-method constants, and the callback reply types. Objective answers go in Answer, while
 * subjective ones point to an image path with a score. ScoringMethods.ObjectiveCompletelyCorrect
 * is defined as ScoringMethod.Objective, so both equal 0 and cannot be told apart by value.
 */
using System.Collections.Generic;

namespace GaldeRo.Model.Output
{
    /// <summary>
    /// 一张答题卡的识别结果
    /// </summary>
    public class ResultData
    {
        /// <summary>
        /// 源文件路径
        /// </summary>
        public string File { get; set; }
        public string PaperCode { get; set; }
        public string PaperID { get; set; }
        public string SetID { get; set; }
        public string Layer { get; set; }
        public string SchoolID { get; set; }
        public bool IsOffLineEval { get; set; }
        public string StuID { get; set; }
        public string PaperIndex { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Starts empty, so a sheet with no recognized answers serializes as [] rather than null.
        /// </summary>
        public List<StuAnswer> StuAnswer { get; set; } = new List<StuAnswer>();
    }

    /// <summary>
    /// 学生作答
    /// </summary>
    public class StuAnswer
    {
        public string Index { get; set; }
        public string SortIndex { get; set; }
        public string ShowIndex { get; set; }
        /// <summary>
        /// 客观题答案
        /// </summary>
        public string Answer { get; set; }
        /// <summary>
        /// 主观题图片路径
        /// </summary>
        public string ImagePath { get; set; }
        /// <summary>
        /// 手写识别结果
        /// </summary>
        public string DistinguishResult { get; set; }
        public decimal Score { get; set; }
        /// <summary>
        /// Compared against the constants below. 0 is the objective value.
        /// </summary>
        public int ScoringMethod { get; set; }
    }

    /// <summary>
    /// 评分方式
    /// </summary>
    public static class ScoringMethod
    {
        /// <summary>
        /// 客观题
        /// </summary>
        public const int Objective = 0;
    }

    /// <summary>
    /// 评分方式
    /// </summary>
    public static class ScoringMethods
    {
        /// <summary>
        /// 客观题完全正确得分
        /// </summary>
        public const int ObjectiveCompletelyCorrect = ScoringMethod.Objective;
    }

    /// <summary>
    /// 回调接口返回
    /// </summary>
    public class TranModel
    {
        public string Code { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// 回调接口对每个文件的反馈
    /// </summary>
    public class FeedBack
    {
        public string Path { get; set; }
        public string Result { get; set; }
    }
}

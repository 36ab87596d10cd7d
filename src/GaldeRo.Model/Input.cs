/*
 * Shape of the paper-feature JSON the platform returns for a QR code, deserialized into
 * AnswerFeature. Base info identifies the set, paper, school and version. Objective and Subjective
 * entries each carry their own int PageIndex and a height share of the answer area. The list
 * properties start empty, so a JSON that omits them still yields lists that can be enumerated.
 */
using System.Collections.Generic;

namespace GaldeRo.Model.Input
{
    /// <summary>
    /// 试卷特征（平台按二维码返回）
    /// </summary>
    public class AnswerFeature
    {
        public AnswerSheetBaseInfo AnswerSheetBaseInfo { get; set; }
        public List<Objective> Objectives { get; set; } = new List<Objective>();
        public List<Subjective> Subjectives { get; set; } = new List<Subjective>();
    }

    /// <summary>
    /// 答题卡基本信息
    /// </summary>
    public class AnswerSheetBaseInfo
    {
        public string SetID { get; set; }
        public string PaperID { get; set; }
        public string Layer { get; set; }
        public string SchoolID { get; set; }
        /// <summary>
        /// 问卷版本 A B C
        /// </summary>
        public string VersionCode { get; set; }
        public string CallBackUrl { get; set; }
        public bool EveryPageHaveHeader { get; set; }
    }

    /// <summary>
    /// 客观题（一页一个）
    /// </summary>
    public class Objective
    {
        /// <summary>
        /// An int here, while BaseInfoModel.PageIndex is a string, so matching the two needs a
        /// conversion.
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 占作答区高度的比例
        /// </summary>
        public decimal Height { get; set; }
        public bool IsVertical { get; set; }
        public ObjectiveContent Content { get; set; }
    }

    /// <summary>
    /// 客观题内容
    /// </summary>
    public class ObjectiveContent
    {
        /// <summary>
        /// Nothing here checks LineCount against LineFeatures.Count.
        /// </summary>
        public int LineCount { get; set; }
        public List<ObjectiveLineFeature> LineFeatures { get; set; } = new List<ObjectiveLineFeature>();
    }

    /// <summary>
    /// 客观题行特征：每组题号以“|”分隔
    /// </summary>
    public class ObjectiveLineFeature
    {
        public int Line { get; set; }
        public int Column { get; set; }
        /// <summary>
        /// 选项个数
        /// </summary>
        public int Sublines { get; set; }
        public List<string> Texts { get; set; } = new List<string>();
    }

    /// <summary>
    /// 主观题（一页一个）
    /// </summary>
    public class Subjective
    {
        public int PageIndex { get; set; }
        public decimal Height { get; set; }
        public SubjectiveContent Content { get; set; }
    }

    /// <summary>
    /// 主观题内容
    /// </summary>
    public class SubjectiveContent
    {
        public List<SubjectiveLineFeature> LineFeatures { get; set; } = new List<SubjectiveLineFeature>();
    }

    /// <summary>
    /// 主观题行特征
    /// </summary>
    public class SubjectiveLineFeature
    {
        public bool WithTitle { get; set; }
        public List<SubjectiveDetails> Details { get; set; } = new List<SubjectiveDetails>();
    }

    /// <summary>
    /// 主观题小题
    /// </summary>
    public class SubjectiveDetails
    {
        /// <summary>
        /// 题号，“$1/$2”为拆分题，“!D1/!D2”为跨页题
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// 1 是非题，2 评分题，其他为分数栏
        /// </summary>
        public int ScoringMethod { get; set; }
        /// <summary>
        /// 占行宽（小于1）或行数（大于等于1）
        /// </summary>
        public decimal Percent { get; set; }
        public bool IsEndLine { get; set; }
        public bool IsCorrectQues { get; set; }
    }

    /// <summary>
    /// 题号关联
    /// </summary>
    public class AssociateDetail
    {
        /// <summary>
        /// Both are strings that pair a statistical question number with its sort order. The list
        /// comes from QRCodeHelper.GetQuesNumberAssociate.
        /// </summary>
        public string StatisticalIndex { get; set; }
        public string SortIndex { get; set; }
    }
}

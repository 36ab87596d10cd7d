/*
 * Data carriers passed between recognition steps, with no behaviour of their own. They cover a
 * sheet's base info with the paper features fetched from the platform, temp-file records, the
 * student-number check request, response and outcome, subjective crops with scores, and points or
 * contours paired with an int X. CheckXHDto and CheckXHResponseModel start their student-ID lists
 * empty, so callers can enumerate or add without a null check.
 */
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Util;
using GaldeRo.Model.Input;
using Newtonsoft.Json.Linq;

namespace GaldeRo.Model.Dto
{
    /// <summary>
    /// 答题卡基本信息识别结果
    /// </summary>
    public class BaseInfoModel
    {
        public string PageIndex { get; set; }
        public string PaperType { get; set; }
        /// <summary>
        /// Student number as read from the sheet; it is the key that corrections and image folders
        /// use.
        /// </summary>
        public string XH { get; set; }
        /// <summary>
        /// 页序号标记中心的Y坐标
        /// </summary>
        public int y1 { get; set; }
        public AnswerFeature AnswerFeature { get; set; }
        /// <summary>
        /// Filled from the platform's question-number associations for the paper.
        /// </summary>
        public List<AssociateDetail> AssociateDetailList { get; set; }
        public bool FLAG_CET { get; set; }
        public bool FLAG_TEM_4 { get; set; }
        public bool FLAG_TEM_8 { get; set; }
    }

    /// <summary>
    /// 临时文件记录
    /// </summary>
    public class TempFile
    {
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
    }

    /// <summary>
    /// 学号有误的学生
    /// </summary>
    public class ErrorStudent
    {
        public string ErrorXH { get; set; }
        /// <summary>
        /// Set by the caller after the check; Program copies ErrorXH here when no correction is
        /// supplied.
        /// </summary>
        public string RightXH { get; set; }
        public string SrcImgPath { get; set; }
        public string StuIDImgPath { get; set; }
        public string NameImgPath { get; set; }
        public string ClassImgPath { get; set; }
    }

    /// <summary>
    /// 学号检查结果
    /// </summary>
    public class CheckXHDto
    {
        /// <summary>
        /// Starts empty, so the loop in Program runs zero times when no student is flagged.
        /// </summary>
        public List<ErrorStudent> ErrorStudents { get; set; } = new List<ErrorStudent>();
        /// <summary>
        /// 平台返回的班级学生名单
        /// </summary>
        public JArray CourseClassStudents { get; set; } = new JArray();
    }

    /// <summary>
    /// 学号检查请求
    /// </summary>
    public class CheckXHModel
    {
        public string BasicPlatformUrl { get; set; }
        public string SchoolID { get; set; }
        public List<string> StudentIDs { get; set; }
    }

    /// <summary>
    /// 学号检查返回
    /// </summary>
    public class CheckXHResponseModel
    {
        public List<string> ErrorStudentIds { get; set; } = new List<string>();
        /// <summary>
        /// Unlike CheckXHDto, there is no initializer, so this stays null unless it is set or
        /// deserialized.
        /// </summary>
        public JArray CourseClassStudents { get; set; }
    }

    /// <summary>
    /// 主观题切图及其分数
    /// </summary>
    public class StuAnswerImgScoreModel
    {
        /// <summary>
        /// Holds the same Mat object given to ImageUpload.ImageSave, so disposing it elsewhere
        /// affects this record.
        /// </summary>
        public Mat Image { get; set; }
        public string PaperCode { get; set; }
        public string PageIndex { get; set; }
        public string SourceImagePath { get; set; }
        public string QuestionIndex { get; set; }
        public decimal Score { get; set; }
        public int ScoringMethod { get; set; }
        /// <summary>
        /// 本地临时保存路径
        /// </summary>
        public string TempStorePath { get; set; }
        public string XH { get; set; }
    }

    /// <summary>
    /// 定位点
    /// </summary>
    public class PointVo
    {
        /// <summary>
        /// X is stored apart from Point, so the two can differ.
        /// </summary>
        public int X { get; set; }
        public Point Point { get; set; }
    }

    /// <summary>
    /// 定位轮廓
    /// </summary>
    public class VectorOfPointVo
    {
        public int X { get; set; }
        public VectorOfPoint VectorOfPoint { get; set; }
    }
}

/*
 * Corrects misread XH values, then turns the per-question answer crops held in
 * ImageUpload.QuestionScore into StuAnswer entries on each page's ResultData. For each
 * ErrorStudent, its temp image folder is copied under the right XH and the page's StuID is
 * replaced. The matching crops also get the right XH and a path in the renamed folder. Next,
 * questions split into '$1' and '$2' halves are merged into one entry, with both crops stitched
 * when both halves exist. Last, each resulting entry is attached to the ResultData whose File
 * equals its source image, and the same rdl list is returned.
 */
using Emgu.CV;
using GaldeRo.Model;
using GaldeRo.Model.Dto;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GaldeRo.Main
{
    /// <summary>
    /// 主观题处理
    /// </summary>
    public class SubjectiveQuestionProcess
    {
        /// <summary>
        /// 复制历史记录
        /// </summary>
        public static ConcurrentDictionary<string, string> CopyHistory = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 主观题处理
        /// </summary>
        public static List<ResultData> Process(List<ResultData> rdl, List<ErrorStudent> esl, List<AssociateDetail> AssociateDetailList)
        {
            // Folder paths are built by appending the XH straight onto this value, with no
            // separator inserted.
            string tempimgfolder = ConfigHelper.ValueItem("TEMPIMG_FOLDER");
            var preSubjectiveList = ImageUpload.QuestionScore;
            var preSubjectiveList2 = new List<StuAnswerImgScoreModel>();
            bool hasOnlyOneBigSubjective = true;//是否是只有一道主观题
            foreach (var errorStudent in esl)
            {
                // CopyHistory is static and keyed by the error folder path, so each error folder
                // is copied at most once for the life of the process, even across calls.
                if (!CopyHistory.ContainsKey(tempimgfolder + errorStudent.ErrorXH))
                {
                    FileHelper.CopyDirectory(tempimgfolder + errorStudent.ErrorXH, tempimgfolder + errorStudent.RightXH, true);
                    CopyHistory.TryAdd(tempimgfolder + errorStudent.ErrorXH, tempimgfolder + errorStudent.RightXH);
                }
                if (rdl.Any(o => o.File == errorStudent.SrcImgPath))
                {
                    // Only the first page whose File matches gets the corrected StuID.
                    rdl.First(o => o.File == errorStudent.SrcImgPath).StuID = errorStudent.RightXH;
                }
                if (preSubjectiveList.Any(o => o.SourceImagePath == errorStudent.SrcImgPath))
                {
                    foreach (var preSubjective in preSubjectiveList.Where(o => o.SourceImagePath == errorStudent.SrcImgPath).ToList())
                    {
                        if (preSubjective.XH == errorStudent.ErrorXH)
                        {
                            preSubjective.XH = errorStudent.RightXH;
                            // The XH is replaced only as a whole path segment between separators,
                            // so a name that merely contains the error XH is left alone; e.g.
                            // tmp/1001/q3.jpg becomes tmp/1002/q3.jpg when 1001 is corrected to
                            // 1002.
                            preSubjective.TempStorePath = preSubjective.TempStorePath.Replace(System.IO.Path.DirectorySeparatorChar + errorStudent.ErrorXH + System.IO.Path.DirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar + errorStudent.RightXH + System.IO.Path.DirectorySeparatorChar);
                        }
                    }
                }
            }

            // This runs after the corrections above because halves are matched on XH and stitched
            // from TempStorePath. Entries marked '$1' or '$2' are never copied into the new list
            // themselves; only their merged entry is.
            foreach (var model in preSubjectiveList)
            {
                if (model.QuestionIndex.Contains("$1"))
                {
                    string NewQuestionIndex = model.QuestionIndex.Replace("$1", "");
                    string AnotherQuestionIndex = model.QuestionIndex.Replace("$1", "$2");
                    var NewTempStorePath = model.TempStorePath.Replace("$1", "");
                    // The merge is skipped when an entry with the merged index already exists for
                    // this paper and XH in either list. Whichever half comes first builds the
                    // merged entry, and its partner is then passed over.
                    if (!preSubjectiveList.Any(o => o.QuestionIndex == NewQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH) && !preSubjectiveList2.Any(o => o.QuestionIndex == NewQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH))
                    {
                        if (preSubjectiveList.Any(o => o.QuestionIndex == AnotherQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH))
                        {
                            var second = preSubjectiveList.First(o => o.QuestionIndex == AnotherQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH);
                            var firstPath = model.TempStorePath;
                            var secondPath = second.TempStorePath;
                            // The '$1' crop goes first in the stitched image; e.g. '3-2$1' and
                            // '3-2$2' become one image under index '3-2', saved at the path with
                            // '$1' removed.
                            var img = ImageStitcher.StitchImage(firstPath, secondPath);
                            CvInvoke.Imwrite(NewTempStorePath, img);
                            var preSubjective2 = new StuAnswerImgScoreModel
                            {
                                Image = img,
                                PaperCode = model.PaperCode,
                                PageIndex = model.PageIndex,
                                SourceImagePath = model.SourceImagePath,
                                QuestionIndex = NewQuestionIndex,
                                Score = model.Score,
                                ScoringMethod = model.ScoringMethod,
                                TempStorePath = NewTempStorePath,
                                XH = model.XH
                            };
                            preSubjectiveList2.Add(preSubjective2);
                        }
                        else
                        {
                            // With no partner half, the single crop is written again under the
                            // merged index and path.
                            CvInvoke.Imwrite(NewTempStorePath, model.Image);
                            var preSubjective2 = new StuAnswerImgScoreModel
                            {
                                Image = model.Image,
                                PaperCode = model.PaperCode,
                                PageIndex = model.PageIndex,
                                SourceImagePath = model.SourceImagePath,
                                QuestionIndex = NewQuestionIndex,
                                Score = model.Score,
                                ScoringMethod = model.ScoringMethod,
                                TempStorePath = NewTempStorePath,
                                XH = model.XH
                            };
                            preSubjectiveList2.Add(preSubjective2);
                        }
                    }
                }
                else if (model.QuestionIndex.Contains("$2"))
                {
                    string NewQuestionIndex = model.QuestionIndex.Replace("$2", "");
                    string AnotherQuestionIndex = model.QuestionIndex.Replace("$2", "$1");
                    var NewTempStorePath = model.TempStorePath.Replace("$2", "");
                    if (!preSubjectiveList.Any(o => o.QuestionIndex == NewQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH) && !preSubjectiveList2.Any(o => o.QuestionIndex == NewQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH))
                    {
                        if (preSubjectiveList.Any(o => o.QuestionIndex == AnotherQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH))
                        {
                            var second = preSubjectiveList.First(o => o.QuestionIndex == AnotherQuestionIndex && o.PaperCode == model.PaperCode && o.XH == model.XH);
                            // The order is swapped here so the '$1' partner's crop still goes
                            // first; score, scoring method and paper code are also taken from that
                            // partner.
                            var firstPath = second.TempStorePath;
                            var secondPath = model.TempStorePath;
                            var img = ImageStitcher.StitchImage(firstPath, secondPath);
                            CvInvoke.Imwrite(NewTempStorePath, img);
                            var preSubjective2 = new StuAnswerImgScoreModel
                            {
                                Image = img,
                                PaperCode = second.PaperCode,
                                PageIndex = model.PageIndex,
                                SourceImagePath = model.SourceImagePath,
                                QuestionIndex = NewQuestionIndex,
                                Score = second.Score,
                                ScoringMethod = second.ScoringMethod,
                                TempStorePath = NewTempStorePath,
                                XH = model.XH
                            };
                            preSubjectiveList2.Add(preSubjective2);
                        }
                        else
                        {
                            CvInvoke.Imwrite(NewTempStorePath, model.Image);
                            var preSubjective2 = new StuAnswerImgScoreModel
                            {
                                Image = model.Image,
                                PaperCode = model.PaperCode,
                                PageIndex = model.PageIndex,
                                SourceImagePath = model.SourceImagePath,
                                QuestionIndex = NewQuestionIndex,
                                Score = model.Score,
                                ScoringMethod = model.ScoringMethod,
                                TempStorePath = NewTempStorePath,
                                XH = model.XH
                            };
                            preSubjectiveList2.Add(preSubjective2);
                        }
                    }
                }
                else
                {
                    preSubjectiveList2.Add(model);
                }
            }
            // Any associate detail carrying a StatisticalIndex switches ShowIndex to the mapped
            // SortIndex below.
            if (AssociateDetailList.Any(o => !string.IsNullOrEmpty(o.StatisticalIndex)))
            {
                hasOnlyOneBigSubjective = false;
            }
            foreach (var model in preSubjectiveList2)
            {
                // Index keeps the text before the first '-', and SortIndex the text before the
                // first '$'; after merging, '5-3' gives Index '5' and SortIndex '5-3'. When
                // mapping is on, First throws if no associate detail has a StatisticalIndex equal
                // to Index.
                var sa = new StuAnswer()
                {
                    ImagePath = model.TempStorePath,
                    Index = model.QuestionIndex.Split('-')[0],
                    SortIndex = model.QuestionIndex.Split('$')[0],
                    Score = model.Score,
                    ScoringMethod = model.ScoringMethod,
                    ShowIndex = hasOnlyOneBigSubjective ? model.QuestionIndex.Split('-')[0] : AssociateDetailList.First(o => o.StatisticalIndex == model.QuestionIndex.Split('-')[0]).SortIndex
                };
                // First throws if no ResultData has a File equal to the entry's source image.
                rdl.First(o => o.File == model.SourceImagePath).StuAnswer.Add(sa);
            }
            // The list passed in is returned, now changed in place.
            return rdl;
        }
    }
}

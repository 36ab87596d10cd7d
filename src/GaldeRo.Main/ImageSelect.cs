/*
 * Runs an answer-sheet recognition job in two phases that share static state. Upload clears the
 * temp folders, then for each named image it normalises, straightens and measures the scan,
 * splitting landscape sheets into two pages, and passes each page to the recognition step. Pages
 * that come back as "2" are collected in WaitPush, and every file's status goes into dic.
 * AfterCheck must run afterwards: it joins subjective answers, runs handwriting OCR, stitches
 * split answer images and uploads them, then either marks files done or calls PushToBK. PushToBK
 * posts the compressed results to CallBackUrl and copies the per-file feedback into dic.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using GaldeRo.Model.Dto;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using GaldeRo.Zlib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace GaldeRo.Main
{
    /// <summary>
    /// 图像选择类，
    /// </summary>
    public class ImageSelect
    {
        /// <summary>
        /// 一共处理的百分比
        /// </summary>
        public double Percent = 0;

        /// <summary>
        /// 判定耗时系数，值越小判定越快
        /// </summary>
        public int Minute = 0;

        /// <summary>
        /// 客观题评卷标记。评卷标记为1时只识别客观题,否则全部识别
        /// </summary>
        public int AppraiseFlag;

        /// <summary>
        /// 回调地址
        /// </summary>
        public string CallBackUrl = "";

        /// <summary>
        /// 待推送的识别结果
        /// </summary>
        public static List<ResultData> WaitPush = new List<ResultData>();

        /// <summary>
        /// 文件识别状态
        /// </summary>
        public static ConcurrentDictionary<string, string> dic = new ConcurrentDictionary<string, string>();

        public static object Lock = new object();

        /// <summary>
        /// 入口方法
        /// </summary>
        /// <param name="Path">路径</param>
        /// <param name="FileNames">传入的图片名称</param>
        /// <param name="AppraiseFlag">客观题评卷标记。评卷标记为1时只识别客观题,否则全部识别</param>
        public CheckXHDto Upload(string Path, string FileNames, int AppraiseFlag)
        {
            // Resets the job state first, so a new call never carries over progress, pending
            // results or file statuses from the previous batch held in the static fields.
            Percent = 0;
            FileHelper.DeleteDirectory(ConfigHelper.ValueItem("TEMP_FOLDER"));
            FileHelper.DeleteDirectory(ConfigHelper.ValueItem("TEMPIMG_FOLDER"));
            WaitPush = new List<ResultData>();
            dic.Clear();
            ImageUpload.Init();
            AS_BaseInfo.Init();
            this.AppraiseFlag = AppraiseFlag;
            // Makes sure Path ends with a separator, so that Path + FileName below forms a valid
            // file path.
            if (Path.EndsWith(System.IO.Path.DirectorySeparatorChar) == false)
            {
                Path += System.IO.Path.DirectorySeparatorChar;
            }
            if (!string.IsNullOrEmpty(FileNames))
            {
                // File names arrive as one string separated by ';'. An empty string skips the
                // whole loop and goes straight to the checks below with an empty WaitPush.
                string[] FileNameArray = FileNames.Split(';');

                // This loop accounts for 20% of overall progress, split evenly by file count; with
                // 4 files each one adds 5.
                double PercentEach = (double)20 / FileNameArray.Length;

                // Sets the timing factor from batch size: more than 50 files gives 3, 20 to 50
                // gives 2, fewer than 20 gives 1. AfterCheck lowers it again later.
                if (FileNameArray.Length > 50)
                {
                    Minute = 3;
                }
                else if (FileNameArray.Length <= 50 && FileNameArray.Length >= 20)
                {
                    Minute = 2;
                }
                else
                {
                    Minute = 1;
                }

                foreach (string FileName in FileNameArray)
                {
                    string FilePath = Path + FileName;

                    // An empty destination means the file has no temp copy yet, so it is copied
                    // into TEMP_FOLDER. Otherwise the existing copy is reused.
                    if (AS_TempFile.GetDestinationPath(FilePath) == "")
                    {
                        FilePath = AS_TempFile.CopyFile(FilePath, ConfigHelper.ValueItem("TEMP_FOLDER"), true);
                    }
                    else
                    {
                        FilePath = AS_TempFile.GetDestinationPath(FilePath);
                    }

                    ResultData rd = new ResultData();
                    string result = "";

                    AS_Main asMain = new AS_Main();
                    AS_BaseInfo BaseInfo = new AS_BaseInfo();
                    try
                    {
                        // Loads the same image three times. Source is the one that gets warped and
                        // recognised, while the other two copies are processed destructively for
                        // contour and corner detection.
                        Mat Source = CvInvoke.Imread(FilePath, Emgu.CV.CvEnum.LoadImageType.Unchanged);
                        Mat OriginSource = CvInvoke.Imread(FilePath, Emgu.CV.CvEnum.LoadImageType.Unchanged);
                        Mat NewImageSource = CvInvoke.Imread(FilePath, Emgu.CV.CvEnum.LoadImageType.Unchanged);
                        // Single-channel scans are expanded to BGR so all three copies share one
                        // channel layout for the rotation and resizing steps that follow.
                        if (Source.NumberOfChannels == 1)
                        {
                            CvInvoke.CvtColor(Source, Source, ColorConversion.Gray2Bgr);
                            CvInvoke.CvtColor(OriginSource, OriginSource, ColorConversion.Gray2Bgr);
                            CvInvoke.CvtColor(NewImageSource, NewImageSource, ColorConversion.Gray2Bgr);
                        }
                        string PaperType = "";

                        //对图像进行旋转
                        string RotateFlag = "N";

                        // If ROTATE_FLAG cannot be read, the exception is swallowed and RotateFlag
                        // stays "N", so no rotation is done.
                        try
                        {
                            RotateFlag = ConfigHelper.ValueItem("ROTATE_FLAG");
                        }
                        catch (Exception)
                        {
                        }
                        if (RotateFlag == "Y")
                        {
                            SourceImageRotate.Rotate(Source, OriginSource, NewImageSource, out Source, out OriginSource, out NewImageSource);
                        }

                        // Width / Height is integer division, so any image at least as wide as it
                        // is tall counts as A3. For example, 3000/2000 gives 1 and becomes A3,
                        // while 2000/3000 gives 0 and becomes A4.
                        if (Source.Width / Source.Height >= 1)
                        {
                            PaperType = "A3";
                            // A3 sheets are scaled to a fixed 2400x1700 and A4 sheets to
                            // 1200x1700, so later steps work in fixed pixel coordinates whatever
                            // the scan resolution.
                            CvInvoke.Resize(Source, Source, new Size(2400, 1700), 0, 0, Inter.Cubic);
                            CvInvoke.Resize(OriginSource, OriginSource, new Size(2400, 1700), 0, 0, Inter.Cubic);
                        }
                        else
                        {
                            PaperType = "A4";
                            CvInvoke.Resize(Source, Source, new Size(1200, 1700), 0, 0, Inter.Cubic);
                            CvInvoke.Resize(OriginSource, OriginSource, new Size(1200, 1700), 0, 0, Inter.Cubic);
                        }

                        // Grayscale is required before Otsu thresholding. Otsu picks the threshold
                        // itself, which is why 0 is passed as the threshold value.
                        if (OriginSource.NumberOfChannels != 1)
                        {
                            CvInvoke.CvtColor(OriginSource, OriginSource, ColorConversion.Bgr2Gray);
                        }
                        CvInvoke.Threshold(OriginSource, OriginSource, 0, 255, ThresholdType.Otsu);
                        VectorOfVectorOfPoint InitialContours = CommonUtils.GetUsefulContours(OriginSource);

                        CommonUtils.DrawContours(OriginSource, InitialContours);

                        if (PaperType == "A3")
                        {
                            // This copy is resized to the same target size as Source, so that the
                            // corner points found on it are valid coordinates in Source.
                            CvInvoke.Resize(NewImageSource, NewImageSource, new Size(2400, 1700), 0, 0, Inter.Cubic);
                        }
                        else
                        {
                            CvInvoke.Resize(NewImageSource, NewImageSource, new Size(1200, 1700), 0, 0, Inter.Cubic);
                        }

                        if (NewImageSource.NumberOfChannels != 1)
                        {
                            CvInvoke.CvtColor(NewImageSource, NewImageSource, ColorConversion.Bgr2Gray);
                        }

                        // A black-hat operation with a 7x7 rectangle, repeated 10 times, brings
                        // out dark marks that are smaller than the element against the light
                        // paper. Otsu then binarises the result before the four corner points are
                        // located.
                        Mat element1 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(7, 7), new Point(1, 1));
                        CvInvoke.MorphologyEx(NewImageSource, NewImageSource, MorphOp.Blackhat, element1, new Point(1, 1), 10, BorderType.Reflect101, new MCvScalar(0, 0, 0));
                        element1.Dispose();
                        CvInvoke.Threshold(NewImageSource, NewImageSource, 0, 255, ThresholdType.Otsu);
                        CvInvoke.WaitKey();
                        Point[] CornerPoints = CommonUtils.GetFourCornerPoint(NewImageSource);
                        // Both helper copies are no longer needed once the corner points are
                        // known.
                        OriginSource.Dispose();
                        NewImageSource.Dispose();
                        // The using block disposes the pre-warp Source after MyWarpPerspective
                        // returns the straightened image, which replaces it.
                        using (Mat Loaded = Source)
                        {
                            Source = CommonUtils.MyWarpPerspective(Loaded, CornerPoints);
                        }

                        if (PaperType == "A3")
                        {
                            // The warped image is resized back to the A3 size so the cut into two
                            // halves gets consistent dimensions.
                            CvInvoke.Resize(Source, Source, new Size(2400, 1700), 0, 0, Inter.Cubic);

                            CutA3.Cut(Source, out Mat LeftPage, out Mat RightPage);

                            // The base information is read only from the left page and then used
                            // for both pages of the sheet.
                            BaseInfoModel baseInfo1 = BaseInfo.Process(LeftPage, PaperType);

                            // Maps the temp-copy path back to the source path, so statuses in dic
                            // are keyed by the original file location.
                            FilePath = AS_TempFile.GetSourcePath(FilePath);
                            result = asMain.MainStep(LeftPage, FilePath, baseInfo1, out rd, AppraiseFlag);

                            //这里需要加一个判断，如果返回值是2，就是证明没有解析到二维码
                            //出现这种情况时也要保存学生作答区
                            if (result == "2")
                            {
                                // A result for a file that is already pending is merged into the
                                // existing entry's StuAnswer list rather than added a second time.
                                if (!WaitPush.Any(o => o.File == rd.File))
                                {
                                    WaitPush.Add(rd);
                                }
                                else
                                {
                                    WaitPush.First(o => o.File == rd.File).StuAnswer.AddRange(rd.StuAnswer);
                                }
                                // Each branch stores the status under the source path, and TryAdd
                                // keeps whatever value is already stored for that key.
                                dic.TryAdd(FilePath, result);
                            }
                            else if (result == "8888")
                            {
                                dic.TryAdd(FilePath, result);
                            }
                            else
                            {
                                dic.TryAdd(FilePath, result);
                            }

                            result = asMain.MainStep(RightPage, FilePath, baseInfo1, out rd, AppraiseFlag);

                            //这里需要加一个判断，如果返回值是2，就是证明没有解析到二维码
                            //出现这种情况时也要保存学生作答区
                            if (result == "2")
                            {
                                if (!WaitPush.Any(o => o.File == rd.File))
                                {
                                    WaitPush.Add(rd);
                                }
                                else
                                {
                                    WaitPush.First(o => o.File == rd.File).StuAnswer.AddRange(rd.StuAnswer);
                                }
                                dic.TryAdd(FilePath, result);
                            }
                            else if (result == "8888")
                            {
                                dic.TryAdd(FilePath, result);
                            }
                            else
                            {
                                dic.TryAdd(FilePath, result);
                            }
                            // The callback address comes from the base information of the sheet
                            // being processed, so after the loop it holds the value from the last
                            // sheet that reached this point.
                            CallBackUrl = baseInfo1.AnswerFeature.AnswerSheetBaseInfo.CallBackUrl;
                            // The two page Mats created by CutA3 are released here.
                            LeftPage.Dispose();
                            RightPage.Dispose();
                        }
                        else
                        {
                            // A4 pages go through the same base-info and recognition steps as A3
                            // pages, but as one page without a cut.
                            CvInvoke.Resize(Source, Source, new Size(1200, 1700), 0, 0, Inter.Cubic);

                            BaseInfoModel baseInfo2 = BaseInfo.Process(Source, PaperType);

                            FilePath = AS_TempFile.GetSourcePath(FilePath);
                            result = asMain.MainStep(Source, FilePath, baseInfo2, out rd, AppraiseFlag);

                            CallBackUrl = baseInfo2.AnswerFeature.AnswerSheetBaseInfo.CallBackUrl;
                            //这里需要加一个判断，如果返回值是2，就是证明没有解析到二维码
                            //出现这种情况时也要保存学生作答区
                            if (result == "2")
                            {
                                if (!WaitPush.Any(o => o.File == rd.File))
                                {
                                    WaitPush.Add(rd);
                                }
                                else
                                {
                                    WaitPush.First(o => o.File == rd.File).StuAnswer.AddRange(rd.StuAnswer);
                                }
                                // Here the status is keyed by rd.File, while the other two
                                // branches use FilePath.
                                dic.TryAdd(rd.File, result);
                            }
                            else if (result == "8888")
                            {
                                dic.TryAdd(FilePath, result);
                            }
                            else
                            {
                                dic.TryAdd(FilePath, result);
                            }
                        }
                        Source.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // On any failure the status is "-2" by default. Exception messages that
                        // start with the two QR-related prefixes are turned into readable status
                        // texts instead.
                        LogHelper.Error(Path + FileName + "识别异常，堆栈信息为：\\n" + ex.StackTrace);
                        result = "-2";
                        if (ex.Message.StartsWith("二维码"))
                        {
                            result = "二维码识别异常";
                        }
                        if (ex.Message.StartsWith("接口查询二维码"))
                        {
                            result = "二维码查询异常";
                        }
                        // The indexer is used here, so this value replaces any status already
                        // stored for this key. The key is the path as given, not the temp path.
                        dic[Path + FileName] = result;
                    }

                    //完成20%

                    Percent += PercentEach;
                }
            }


            //完成20%
            Percent = 20;

            //这段代码是因为如果一个试卷包里面的学生试卷分布在两类不同的卡片上面导致解析后的试卷ID不一致
            //无法组装学生试卷直接报错
            if (WaitPush.Count > 0)
            {
                // A batch whose pending results carry more than one PaperID stops here and returns
                // an empty CheckXHDto.
                if (WaitPush.Select(o => o.PaperID).ToList().Distinct().Count() > 1)
                {
                    return new CheckXHDto();
                }
            }
            //处理二维码重复现象
            RepeatProcess.Process(AS_BaseInfo.RepeatedList, WaitPush, ImageUpload.QuestionScore);

            // The student-number check only runs when CHECK_XH is "Y". A missing setting leaves
            // the flag "N", and an empty CheckXHDto is returned.
            string CheckXHFlag = "N";

            CheckXHDto xh = new CheckXHDto();
            try
            {
                CheckXHFlag = ConfigHelper.ValueItem("CHECK_XH");
            }
            catch (Exception)
            {
            }
            if (CheckXHFlag == "Y")
            {
                xh = CheckXH.Check(WaitPush);
            }
            return xh;
        }

        /// <summary>
        /// 一检一报，处理没有完全识别到的二维码
        /// </summary>
        /// <returns></returns>
        public ConcurrentDictionary<string, string> AfterCheck(List<ErrorStudent> esl)
        {
            // The same mixed-PaperID check as in Upload. Here it also marks pending files with an
            // error message; TryUpdate changes only entries whose status is still "2".
            if (WaitPush.Count > 0)
            {
                if (WaitPush.Select(o => o.PaperID).ToList().Distinct().Count() > 1)
                {
                    foreach (var x in WaitPush)
                    {
                        dic.TryUpdate(x.File, "试卷包中存在多份不同试卷，请检查", "2");
                    }
                    return dic;
                }
            }

            //拼接主观题
            WaitPush = SubjectiveQuestionProcess.Process(WaitPush, esl, AS_Main.AssociateDetailList);

            // Lowers the timing factor by one for batches that were rated 2 or 3, since the slower
            // OCR phase is next.
            if (Minute >= 2)
            {
                Minute = Minute - 1;
            }

            // Handwriting OCR runs only when AppraiseFlag is 0. Any other value skips straight to
            // 80% progress.
            if (AppraiseFlag == 0)
            {
                //客观题评卷 处理完缓存图片之后 再做手写汉字识别的操作
                //判断是否达到识别客观题条件
                foreach (var x in WaitPush)
                {
                    // The OCR phase adds up to 60% of progress spread over the pending results,
                    // taking the total from 20 to 80.
                    double PercentEach = (double)60 / WaitPush.Count;
                    // The answer images are stitched outside the try block. An empty path means
                    // there is nothing to recognise, and the existing answers are kept.
                    string path = Hanvon_OCR.StitchImage_Hanvon(x.StuAnswer, x.StuID);


                    try
                    {
                        if (!string.IsNullOrEmpty(path))
                        {
                            List<Model.Output.StuAnswer> stuAnswers = Hanvon_OCR.Do(path, x.StuAnswer);

                            x.StuAnswer = stuAnswers;
                        }
                    }
                    catch (Exception ex)
                    {
                        // OCR failures are logged locally and uploaded, and the loop carries on
                        // with the original answers for that student.
                        LogHelper.Error(ex.Message + "。" + ex.StackTrace);
                        LogHelper.UploadErrorLog(ex.Message + "。\n" + ex.StackTrace);
                    }

                    //完成98%
                    Percent += PercentEach;
                }
            }

            //完成
            Percent = 80;
            // Resets the timing factor to its lowest value for the upload phase.
            Minute = 1;

            //合并逻辑：
            //判断这份试卷里面有没有！D2标记的主观题
            //如果有
            //遍历！D2标记的主观题集合：List<StuAnswer>
            //1、得到改集合的第一个
            //  取得这个stuanswer对象的ImagePath字段
            //2、在下一级遍历WaitPush：List<ResultData>
            //  对WaitPush中的每一个ResultData对象再调用一次Where拿到符合条件的StuAnswer
            //  检查是否存在ImagePath字段包含！D1的情况
            //  如果存在，则【取得这个StuAnswer对象的ImagePath字段】，检查是否与1中的字段相同
            //  如果相同，则证明这两张主观题图片是同一道题的，需要拼接
            //3、进行拼接。拼接方法如下：
            //将符合条件的StuAnswer对象调出来
            //将第二步符合条件的往第一步符合条件的拼接，然后拼接完成的文件覆盖第一步中的文件
            //拼接完成后在当前StuAnswer对象的
            //  识别结果：拼接DistinguishResult字段
            //  Index索引字段：替换掉Index中的!D1，替换成空字符串
            //  ShowIndex展示Index索引字段：替换掉ShowIndex中的!D1，替换成空字符串
            //  SortIndex排序Index索引字段：替换掉SortIndex中的!D1，替换成空字符串
            //  ImagePath图片路径字段：替换掉ImagePath中的!D1，替换成空字符串
            //4、循环WaitPush，从WaitPush的ResultData对象的StuAnswer集合中找到应删除的StuAnswer对象，将该对象删除
            //5、循环到下一个带有！D2的StuAnswer对象，重复第一步

            //处理合并图片
            List<StuAnswer> NeedMerge = new List<StuAnswer>();
            // Gathers every answer whose image path contains the "!D2" marker across all pending
            // results. These are the second parts of split answers.
            if (WaitPush.Any(wp => wp.StuAnswer.Any(o => !string.IsNullOrEmpty(o.ImagePath) && o.ImagePath.Contains("!D2"))))
            {
                foreach (var x in WaitPush.Select(wp => wp.StuAnswer.Where(o => !string.IsNullOrEmpty(o.ImagePath) && o.ImagePath.Contains("!D2")).ToList()).ToList())
                {
                    NeedMerge.AddRange(x);
                }
            }
            // For each second part, the matching first part is found by swapping "!D2" for "!D1"
            // in its path. For example, a path ending "q5!D2.jpg" looks for "q5!D1.jpg".
            foreach (StuAnswer x in NeedMerge)
            {

                string FirstImagePath = x.ImagePath.Replace("!D2", "!D1");
                string SecondImagePath = x.ImagePath;
                foreach (ResultData wp in WaitPush)
                {
                    if (wp.StuAnswer.Any(o => !string.IsNullOrEmpty(o.ImagePath) && o.ImagePath.Contains(FirstImagePath)))
                    {
                        StuAnswer End = wp.StuAnswer.First(o => !string.IsNullOrEmpty(o.ImagePath) && o.ImagePath.Contains(FirstImagePath));
                        // The recognised texts are joined with U+2063, an invisible separator
                        // character, so both parts stay apart in one string.
                        End.DistinguishResult = End.DistinguishResult + "\u2063" + x.DistinguishResult;
                        End.Index = End.Index.Replace("!D1", "");
                        End.ShowIndex = End.ShowIndex.Replace("!D1", "");
                        End.SortIndex = End.SortIndex.Replace("!D1", "");
                        End.ImagePath = End.ImagePath.Replace("!D1", "");
                        // The stitched image is written to the first part's path with the marker
                        // removed, which becomes the merged answer's new image path.
                        Mat mat = ImageStitcher.StitchImage(FirstImagePath, SecondImagePath);
                        CvInvoke.Imwrite(End.ImagePath, mat);
                        mat.Dispose();
                    }
                }

                // Drops the second-part entry, matched by its exact image path, so only the merged
                // answer remains in each result.
                foreach (ResultData wp in WaitPush)
                {
                    for (int i = 0; i < wp.StuAnswer.Count; i++) 
                    {
                        if (wp.StuAnswer[i].ImagePath == x.ImagePath)
                        {
                            wp.StuAnswer.Remove(wp.StuAnswer[i]);
                        }
                    }
                }
            }

            // Uploading answer images makes up the last 20% of progress. Every non-empty ImagePath
            // is replaced with the name that ImageUpload.Upload returns.
            for (int i = 0; i < WaitPush.Count; i++)
            {
                double PercentEach = (double)20 / WaitPush.Count;
                List<StuAnswer> lsa = WaitPush[i].StuAnswer;
                for (int j = 0; j < lsa.Count; j++)
                {
                    if (!string.IsNullOrEmpty(lsa[j].ImagePath))
                    {
                        string NewFileName = ImageUpload.Upload(lsa[j].ImagePath, WaitPush[i].SchoolID, WaitPush[i].PaperID, WaitPush[i].StuID);
                        lsa[j].ImagePath = NewFileName;
                    }

                    //图片传输
                }
                //完成100%
                Percent += PercentEach;
            }

            Percent = 100;

            // Without a callback address, each pending file still at status "2" is marked "1" and
            // dic is returned directly.
            if (string.IsNullOrEmpty(CallBackUrl))
            {
                if (WaitPush.Count > 0)
                {
                    foreach (var x in WaitPush)
                    {
                        dic.TryUpdate(x.File, "1", "2");
                    }
                }
                return dic;
            }
            else
            {
                return PushToBK();
            }
        }

        /// <summary>
        /// 调用回调地址回传识别后的结果
        /// </summary>
        /// <returns></returns>
        public ConcurrentDictionary<string, string> PushToBK()
        {

            // With nothing pending, no request is sent and dic is returned as it is.
            if (WaitPush.Count > 0)
            {
                string PushJson = Newtonsoft.Json.JsonConvert.SerializeObject(WaitPush);

                string url = CallBackUrl;

                // The result JSON is zlib-compressed and wrapped in an object with a single Data
                // property, which is the body that gets posted.
                string CompressedJson = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    Data = ZlibCompress.CompressString(PushJson)
                });

                LogHelper.UploadInfoLog("明文：" + PushJson + "\n密文：" + CompressedJson);

                string result = "";
                // An empty URL leaves result empty, so the response handling below is skipped.
                if (!string.IsNullOrEmpty(url))
                {
                    result = new HttpClientHelper().Post(url, new StringContent(CompressedJson, Encoding.UTF8, "application/json"), null);
                }

                if (!string.IsNullOrEmpty(result))
                {
                    if (ConfigHelper.ValueItem("SHOW_LOG") == "Y")
                    {
                        LogHelper.Msg("推送JSON:" + PushJson + "\nUrl:" + url + "\nFinalJson:" + CompressedJson + "\nResponse:" + result + "\n");
                    }

                    // The reply is expected to be a TranModel. Only Code "1" leads on to decoding;
                    // any other code returns dic unchanged.
                    Model.Output.TranModel tm = Newtonsoft.Json.JsonConvert.DeserializeObject<Model.Output.TranModel>(result);

                    string Data = "";
                    string DecodeData = "";

                    if (tm.Code == "1")
                    {
                        Data = tm.Data;

                        // The reply's Data field is compressed the same way as the request, so it
                        // is decompressed before being parsed into a feedback list.
                        DecodeData = ZlibCompress.DecompressString(Data);
                    }
                    else
                    {
                        return dic;
                    }

                    if (ConfigHelper.ValueItem("SHOW_LOG") == "Y")
                    {
                        LogHelper.Msg("接收Data:" + Data + "\n解密后为：" + DecodeData);
                    }

                    var r = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Model.Output.FeedBack>>(DecodeData);

                    foreach (var x in r)
                    {
                        string FilePath = x.Path;
                        // Feedback "1" and "-106" both count as success and set status "1". Any
                        // other code is stored as it is. Each update only applies to files whose
                        // status is still "2".
                        if (x.Result == "1")
                        {
                            dic.TryUpdate(FilePath, "1", "2");
                        }
                        else if (x.Result == "-106")
                        {
                            dic.TryUpdate(FilePath, "1", "2");
                        }
                        else
                        {
                            dic.TryUpdate(FilePath, x.Result, "2");
                        }
                    }
                }
            }
            return dic;
        }
    }

    /// <summary>
    /// For every sheet in ModelList, gives the pending result and the score entry that share its
    /// paper ID, XH and page index a new ID of the form "Repeated-" plus 32 hex digits. Only the
    /// first match in each list is renamed. The sheet's temp image folder named after XH is copied
    /// to a folder named after the new ID, so the images can be found under it.
    /// </summary>
    public class RepeatProcess
    {
        /// <summary>
        /// 处理重复
        /// </summary>
        /// <param name="ModelList"></param>
        /// <param name="WaitPush"></param>
        /// <param name="QuestionScore"></param>
        public static void Process(List<BaseInfoModel> ModelList, List<ResultData> WaitPush, List<StuAnswerImgScoreModel> QuestionScore)
        {
            // TEMPIMG_FOLDER is joined straight to the ID, so this value has to end with a path
            // separator for the folder names to resolve.
            string FolderPath = ConfigHelper.ValueItem("TEMPIMG_FOLDER");
            if (ModelList.Count > 0)
            {
                foreach (var model in ModelList)
                {
                    string PaperID = model.AnswerFeature.AnswerSheetBaseInfo.PaperID;
                    // A fresh GUID is made for each repeated sheet, so two repeats of the same
                    // student end up with different IDs.
                    string NewStuID = "Repeated-" + Guid.NewGuid().ToString("N");
                    if (WaitPush.Any(o => o.PaperID == PaperID && o.StuID == model.XH && o.PaperIndex == model.PageIndex))
                    {
                        WaitPush.First(o => o.PaperID == PaperID && o.StuID == model.XH && o.PaperIndex == model.PageIndex)
                            .StuID = NewStuID;
                    }
                    if (QuestionScore.Any(o => o.PaperCode == PaperID && o.XH == model.XH && o.PageIndex == model.PageIndex))
                    {
                        QuestionScore.First(o => o.PaperCode == PaperID && o.XH == model.XH && o.PageIndex == model.PageIndex)
                            .XH = NewStuID;
                    }
                    // The copy happens even when no pending result or score entry matched.
                    FileHelper.CopyDirectory(FolderPath + model.XH, FolderPath + NewStuID, true);
                }
            }
        }
    }
}

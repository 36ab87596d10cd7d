/*
 * Reads the header of one scanned answer-sheet page. It reads the page index from a mark column,
 * and only on odd pages or any A4 page it goes on to decode the QR code and fetch the sheet
 * definition from that code. On those pages it also finds a vertical anchor, reads the student ID
 * from a region placed relative to it, and saves crops of the ID, name and class areas. Every call
 * returns a BaseInfoModel and appends it to the static ModelList. That list is searched for an
 * earlier scan with the same paper, ID and page, and such duplicates are copied into RepeatedList.
 * Init empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using GaldeRo.Utils;
using System.Drawing;
using Emgu.CV.CvEnum;
using GaldeRo.Model.Dto;
using Newtonsoft.Json;
using GaldeRo.Model.Output;
using GaldeRo.Model.Input;

namespace GaldeRo.Main
{
    public class AS_BaseInfo
    {
        //最终的二维码内容
        public static string FinalQRCodeContext = "";

        /// <summary>
        /// Grows by one entry on every Process call, even-page A3 results included. It is the pool
        /// searched for duplicate scans.
        /// </summary>
        public static List<BaseInfoModel> ModelList = new List<BaseInfoModel>();
        /// <summary>
        /// Receives the earlier ModelList entry that a new scan duplicates, not the new model.
        /// </summary>
        public static List<BaseInfoModel> RepeatedList = new List<BaseInfoModel>();

        /// <summary>
        /// On an even A3 page the returned model has only PageIndex and PaperType set, with an
        /// empty XH. On a header page, each stage that fails logs the error and throws a new
        /// Exception whose message names the stage: QR decode, interface query or student ID.
        /// </summary>
        public BaseInfoModel Process(Mat srcImage, string PaperType)
        {
            string XH;
            // Falls back to "N" if the config lookup throws. With "Y", every region is drawn,
            // shown, and WaitKey(0) blocks until a key is pressed.
            string DRAW_RECT = "N";
            try
            {
                DRAW_RECT = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {

            }
            // Source image width, used below to scale the name and class boxes.
            int width = srcImage.Width;
            BaseInfoModel returnModel = new BaseInfoModel()
            {
                PageIndex = "",
                PaperType = PaperType,
                AnswerFeature = new AnswerFeature(),
                AssociateDetailList = new List<AssociateDetail>(),
                FLAG_CET = false,
                FLAG_TEM_4 = false,
                FLAG_TEM_8 = false
            };

            // Starts empty, so the page-index branch below always runs.
            string PageIndex = "";
            returnModel.XH = "";

            //初始化页序号
            if (PageIndex == "")
            {
                returnModel.PageIndex = AS_PageIndex.GetPageIndex(srcImage, InitJsonConfig.model.PageIndexAreaConfig.PageIndex_X, InitJsonConfig.model.PageIndexAreaConfig.PageIndex_Y, InitJsonConfig.model.PageIndexAreaConfig.PageIndex_BarX, InitJsonConfig.model.PageIndexAreaConfig.PageIndex_BarY);
                PageIndex = returnModel.PageIndex;
            }
            // GetPageIndex returns a one-based number, so pages 1, 3, 5 carry the header on A3
            // sheets. For example, A3 page 2 skips straight to ModelList.Add.
            if ((int.Parse(PageIndex) & 1) == 1 || PaperType == "A4")
            {
                string QRCodeString = "";
                string SubQRCodeString = "";

                Mat QRCode = new Emgu.CV.Mat();
                int qrX, qrY, qrWidth, qrHeight;

                // The A4 and A3 layouts differ only in the QR box origin; width and height are
                // shared.
                if (PaperType == "A4")
                {
                    qrX = InitJsonConfig.model.QRCodeAreaConfig.QRCode_X_A4;
                    qrY = InitJsonConfig.model.QRCodeAreaConfig.QRCode_Y_A4;
                    qrWidth = InitJsonConfig.model.QRCodeAreaConfig.QRCode_XLength;
                    qrHeight = InitJsonConfig.model.QRCodeAreaConfig.QRCode_YLength;
                    if (DRAW_RECT == "Y")
                    {
                        // srcImage is replaced by the drawn result, so later crops are cut from
                        // the returned image.
                        srcImage = CommonUtils.DrawRectangle(srcImage, qrX, qrY, qrWidth, qrHeight);
                        CvInvoke.Imshow("srcImage", srcImage);

                        CvInvoke.WaitKey(0);
                    }

                    QRCode = CommonUtils.CutImage(srcImage, qrX, qrY, qrWidth, qrHeight);
                }
                else
                {
                    qrX = InitJsonConfig.model.QRCodeAreaConfig.QRCode_X_A3;
                    qrY = InitJsonConfig.model.QRCodeAreaConfig.QRCode_Y_A3;
                    qrWidth = InitJsonConfig.model.QRCodeAreaConfig.QRCode_XLength;
                    qrHeight = InitJsonConfig.model.QRCodeAreaConfig.QRCode_YLength;
                    if (DRAW_RECT == "Y")
                    {
                        srcImage = CommonUtils.DrawRectangle(srcImage, qrX, qrY, qrWidth, qrHeight);
                        CvInvoke.Imshow("srcImage", srcImage);

                        CvInvoke.WaitKey(0);
                    }
                    QRCode = CommonUtils.CutImage(srcImage, qrX, qrY, qrWidth, qrHeight);
                }

                // Scales the crop to a fixed 200x200 with cubic interpolation before decoding,
                // whatever the configured box size.
                CvInvoke.Resize(QRCode, QRCode, new Size(200, 200), 0, 0, Inter.Cubic);
                try
                {
                    QRCodeString = QRCodeHelper.Process(QRCode);
                    if (!string.IsNullOrEmpty(QRCodeString))
                    {
                        FinalQRCodeContext = QRCodeString;
                    }
                    // Throws only if no QR content has been decoded since startup, because an
                    // earlier page's text is still held in FinalQRCodeContext.
                    if (string.IsNullOrEmpty(FinalQRCodeContext))
                    {
                        throw new Exception("二维码异常");
                    }
                    // A "$1" marker reloads the configuration through Init_New and drops
                    // everything from the first '$'. For example, "P123#3$1" becomes "P123#3". The
                    // stored text is overwritten, so pages that reuse it do not trigger the reload
                    // again.
                    if (FinalQRCodeContext.Contains("$1"))
                    {
                        InitJsonConfig.Init_New();
                        FinalQRCodeContext = FinalQRCodeContext.Split('$')[0];
                    }
                    if (FinalQRCodeContext.Contains("#"))
                    {
                        // Uses the text between the first and second '#'. Codes 1 and 2 both set
                        // FLAG_CET, 3 sets FLAG_TEM_4 and 4 sets FLAG_TEM_8. Any other code leaves
                        // all flags false, and AS_Main then uses the general processor.
                        switch (FinalQRCodeContext.Split('#')[1])
                        {
                            case "1":
                                returnModel.FLAG_CET = true;
                                break;
                            case "2":
                                returnModel.FLAG_CET = true;
                                break;
                            case "3":
                                returnModel.FLAG_TEM_4 = true;
                                break;
                            case "4":
                                returnModel.FLAG_TEM_8 = true;
                                break;
                        }
                    }
                    // Query key is the part before the first '#' and '$'. For example, "P123#3"
                    // gives "P123".
                    SubQRCodeString = FinalQRCodeContext.Split('#')[0].Split('$')[0];
                }
                catch (Exception ex)
                {
                    // A fresh GUID names the saved crop so the log line can be matched to the
                    // image. The original exception survives only in the log.
                    string imgKey = Guid.NewGuid().ToString();
                    LogHelper.Error("页序号:" + PageIndex + ",二维码识别区异常，识别结果：" + SubQRCodeString + "，e.Message:" + ex.Message +
                        "，" + ex.StackTrace + "。\r\n");

                    LogHelper.SaveImg(imgKey, QRCode);
                    throw new Exception("二维码异常");
                }
                QRCode.Dispose();
                try

                {


                    // The query result is JSON deserialized into AnswerFeature. Its PaperID then
                    // selects the question-number associations. A failure in any of the three
                    // steps, including a null AnswerSheetBaseInfo, lands in the catch.
                    string result = QRCodeHelper.QueryQRCodeInfo(SubQRCodeString);
                    returnModel.AnswerFeature = JsonConvert.DeserializeObject<AnswerFeature>(result);
                    returnModel.AssociateDetailList = QRCodeHelper.GetQuesNumberAssociate(returnModel.AnswerFeature.AnswerSheetBaseInfo.PaperID);
                }
                catch (Exception ex)
                {
                    LogHelper.Error("通过二维码编号：" + SubQRCodeString + "，获取试卷基本信息异常：" + ex.Message + "，" + ex.StackTrace);
                    throw new Exception("接口查询二维码异常");
                }
                // Reset to empty, so the student-ID block below always runs.
                XH = "";
                int PageIndex_i = int.Parse(PageIndex);

                if (string.IsNullOrEmpty(XH))
                {
                    // A 40x1000 strip at x=10 down the left edge, where the anchor marks are
                    // searched.
                    int stripX = 10;
                    int stripY = 0;
                    int stripWidth = 40;
                    int stripHeight = 1000;
                    Mat strip = CommonUtils.CutImage(srcImage, stripX, stripY, stripWidth, stripHeight);
                    if (strip.NumberOfChannels != 1)
                    {
                        Emgu.CV.CvInvoke.CvtColor(strip, strip, ColorConversion.Bgr2Gray);
                    }
                    Mat kernel1 = CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(5, 5), new Point(1, 1));
                    // A blackhat with a 5x5 kernel over 20 iterations brings out dark marks, then
                    // Otsu turns them white on black for contour search.
                    CvInvoke.MorphologyEx(strip, strip, MorphOp.Blackhat, kernel1, new Point(1, 1), 20, BorderType.Reflect101, new MCvScalar(0, 0, 0));
                    CvInvoke.Threshold(strip, strip, 0, 255, ThresholdType.Otsu);
                    // Contour centroids are sorted top to bottom and the second one is taken as
                    // the anchor. Fewer than two contours makes the indexer throw.
                    Point p = CommonUtils.GetGravityOfContours(CommonUtils.GetSelectedContours(strip)).OrderBy(o => o.Y).ToArray()[1];
                    strip.Dispose();
                    kernel1.Dispose();
                    int y = p.Y;
                    // The anchor Y is stored as y1 and later passed by AS_Main to the general
                    // processors.
                    returnModel.y1 = y;
                    int stuIDAreaConfig_A4_x = InitJsonConfig.model.StuIDAreaConfig_A4.Stu_X;
                    // The ID box sits 285 pixels above the anchor and moves up 42 more per page
                    // step. For example, with y=400, page 1 gives 115 and page 3 gives
                    // 400-285-84=31.
                    int stuIDAreaConfig_A4_y = y - 285 - (PageIndex_i - 1) * 42;
                    int stuIDAreaConfig_A4_xlength = InitJsonConfig.model.StuIDAreaConfig_A4.Stu_XLength;
                    int stuIDAreaConfig_A4_ylength = InitJsonConfig.model.StuIDAreaConfig_A4.Stu_YLength;
                    if (DRAW_RECT == "Y")
                    {

                        srcImage = CommonUtils.DrawRectangle(srcImage, stuIDAreaConfig_A4_x, stuIDAreaConfig_A4_y, stuIDAreaConfig_A4_xlength, stuIDAreaConfig_A4_ylength);

                        CvInvoke.Imshow("srcImage", srcImage);

                        CvInvoke.WaitKey(0);
                    }

                    // Two crops of the same area are cut because Resize works in place. One is
                    // scaled to 463x266 for recognition, the other to 356x155 for saving.
                    Mat StudentIDImg = CommonUtils.CutImage(srcImage, stuIDAreaConfig_A4_x, stuIDAreaConfig_A4_y, stuIDAreaConfig_A4_xlength, stuIDAreaConfig_A4_ylength);
                    Mat StudentIDImg1 = CommonUtils.CutImage(srcImage, stuIDAreaConfig_A4_x, stuIDAreaConfig_A4_y, stuIDAreaConfig_A4_xlength, stuIDAreaConfig_A4_ylength);
                    try
                    {
                        CvInvoke.Resize(StudentIDImg, StudentIDImg, new Size(463, 266), 0, 0, Inter.Cubic);


                        XH = AS_StudentID.GetStudentID(StudentIDImg);


                        if (string.IsNullOrEmpty(XH))
                        {
                            // An unreadable ID becomes a 32-character hex GUID, so saved images
                            // and records still get a unique key.
                            string XHEmpty = Guid.NewGuid().ToString("N");
                            returnModel.XH = XHEmpty;
                            XH = XHEmpty;
                        }
                        else if (AS_BaseInfo.ModelList.Any(o => o.AnswerFeature.AnswerSheetBaseInfo.PaperID == returnModel.AnswerFeature.AnswerSheetBaseInfo.PaperID && o.XH == XH && o.PageIndex == PageIndex))
                        {
                            // A match on PaperID, student ID and page index means this page was
                            // already scanned. The earlier model goes to RepeatedList, and this
                            // one gets a "Repeated-" GUID key so the two do not overwrite each
                            // other.
                            BaseInfoModel repeatedModel = AS_BaseInfo.ModelList.First(o => o.AnswerFeature.AnswerSheetBaseInfo.PaperID == returnModel.AnswerFeature.AnswerSheetBaseInfo.PaperID && o.XH == XH && o.PageIndex == PageIndex);
                            RepeatedList.Add(repeatedModel);

                            //返回值
                            string XHRepeated = "Repeated-" + Guid.NewGuid().ToString("N");
                            returnModel.XH = XHRepeated;
                            XH = XHRepeated;
                        }
                        else
                        {
                            //返回值
                            returnModel.XH = XH;
                        }



                        CvInvoke.Resize(StudentIDImg1, StudentIDImg1, new Size(356, 155), 0, 0, Inter.Cubic);
                        // Saved under the XH key, for example "1-StuID.jpg" for page 1.
                        SaveImageToLocal.SaveImage(StudentIDImg1, XH, PageIndex + "-StuID.jpg");
                    }
                    catch (Exception ex)
                    {
                        string imgKey = Guid.NewGuid().ToString();
                        // The log line carries page, paper, ID and image key. The crop saved here
                        // is the resized recognition image.
                        LogHelper.Error("页序号:" + PageIndex + ",准考证号识别区，PaperCode:" + returnModel.AnswerFeature.AnswerSheetBaseInfo.PaperID + ",XH:" + XH + ",Img:" + imgKey + ",e.Message:" + ex.Message + "，" + ex.StackTrace + "。\r\n");

                        LogHelper.SaveImg(imgKey, StudentIDImg);
                        throw new Exception("准考证号识别区异常");
                    }
                    StudentIDImg.Dispose();
                    StudentIDImg1.Dispose();
                }
                //姓名、班级

                int nameX = (int)(width * 0.53);
                // The name box is derived entirely from the image width, Y included. For example,
                // a width of 2000 gives x=1060, y=70, 380x90.
                int nameY = (int)(width * 0.035);
                int nameLength = (int)(width * 0.19);
                int nameHeight = (int)(width * 0.045);
                if (DRAW_RECT == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, nameX, nameY, nameLength, nameHeight);
                    CvInvoke.Imshow("srcImage", srcImage);

                    CvInvoke.WaitKey(0);
                }
                Mat NameImg = CommonUtils.CutImage(srcImage, nameX, nameY, nameLength, nameHeight);
                // Saved at crop size, before the resize below.
                SaveImageToLocal.SaveImage(NameImg, XH, PageIndex + "-Name.jpg");
                CvInvoke.Resize(NameImg, NameImg, new Size(228, 54), 0, 0, Inter.Cubic);

                //班级
                int ClassX = (int)(width * 0.750);
                // The class box has the same size and Y as the name box, starting at 0.75 of the
                // width. For example, a width of 2000 gives x=1500.
                int ClassY = (int)(width * 0.035);
                int ClassLength = (int)(width * 0.19);
                int ClassHeight = (int)(width * 0.045);
                if (DRAW_RECT == "Y")
                {
                    srcImage = CommonUtils.DrawRectangle(srcImage, ClassX, ClassY, ClassLength, ClassHeight);
                    CvInvoke.Imshow("srcImage", srcImage);

                    CvInvoke.WaitKey(0);
                }
                Mat ClassIdImg = CommonUtils.CutImage(srcImage, ClassX, ClassY, ClassLength, ClassHeight);
                SaveImageToLocal.SaveImage(ClassIdImg, XH, PageIndex + "-Class.jpg");
                CvInvoke.Resize(ClassIdImg, ClassIdImg, new Size(228, 54), 0, 0, Inter.Cubic);
                NameImg.Dispose();
                ClassIdImg.Dispose();
            }

            // Added on every path that reaches here, including even A3 pages with an empty XH.
            ModelList.Add(returnModel);

            return returnModel;
        }


        /// <summary>
        /// Starts a new duplicate-detection scope. FinalQRCodeContext is left untouched.
        /// </summary>
        public static void Init()
        {
            ModelList = new List<BaseInfoModel>();
            RepeatedList = new List<BaseInfoModel>();
        }
    }
}

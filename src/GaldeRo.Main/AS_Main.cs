/*
 * Turns one scanned page and the BaseInfoModel read from its header into answer results. It copies
 * the sheet identity into instance fields and reads the page index again. It then sends the page
 * to a CET, TEM-4, TEM-8 or general processor chosen by paper size, per-page header setting and
 * exam flags. Results are packed into ResultData. The return code is "2" on success and "8888" for
 * the unsupported combination of A4 without per-page headers.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using GaldeRo.Main.CET;
using GaldeRo.Main.GEN;
using GaldeRo.Model.Dto;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace GaldeRo.Main
{
    public class AS_Main
    {
        /// <summary>
        /// Overwritten from the model on each MainStep call; these defaults hold only before the
        /// first call.
        /// </summary>
        public bool FLAG_CET;
        public bool FLAG_TEM_4;
        public bool FLAG_TEM_8;
        public string SETID = "";
        public string PAPERID = "";
        public string LAYER = "";
        public string SCHOOLID = "";
        public string VERSIONCODE = "";
        public string CallbackUrl = "";
        public bool EVERY_PAGE_HAVE_HEADER = true;
        private AnswerFeature AnswerFeature = new AnswerFeature();
        /// <summary>
        /// Static, so every instance shares it and each MainStep call replaces it.
        /// </summary>
        public static List<AssociateDetail> AssociateDetailList = new List<AssociateDetail>();

        /// <summary>
        /// Requires model.AnswerFeature.AnswerSheetBaseInfo to be non-null, since its fields are
        /// read directly. AppraiseFlag equal to 1 marks the result as offline evaluation.
        /// </summary>
        public string MainStep(Mat srcImage, string Path, BaseInfoModel model, out ResultData outResultData, int AppraiseFlag)
        {
            // The temp image folder is created if missing before any processor runs.
            string TempImgFolderPath = ConfigHelper.ValueItem("TEMPIMG_FOLDER");

            AnswerFeature = model.AnswerFeature;
            AssociateDetailList = model.AssociateDetailList;
            string PaperType = model.PaperType;
            string XH = model.XH;
            FLAG_CET = model.FLAG_CET;
            FLAG_TEM_4 = model.FLAG_TEM_4;
            FLAG_TEM_8 = model.FLAG_TEM_8;
            SETID = AnswerFeature.AnswerSheetBaseInfo.SetID;
            PAPERID = AnswerFeature.AnswerSheetBaseInfo.PaperID;
            LAYER = AnswerFeature.AnswerSheetBaseInfo.Layer;
            SCHOOLID = AnswerFeature.AnswerSheetBaseInfo.SchoolID;

            // A missing version code defaults to "C". Only the general processors receive it.
            VERSIONCODE = string.IsNullOrEmpty(AnswerFeature.AnswerSheetBaseInfo.VersionCode) ? "C" : AnswerFeature.AnswerSheetBaseInfo.VersionCode;
            CallbackUrl = AnswerFeature.AnswerSheetBaseInfo.CallBackUrl;
            EVERY_PAGE_HAVE_HEADER = AnswerFeature.AnswerSheetBaseInfo.EveryPageHaveHeader;

            if (!Directory.Exists(TempImgFolderPath))
            {
                FileHelper.CreateDirectory(TempImgFolderPath);
            }

            string DRAW_RECT = "N";
            try
            {
                DRAW_RECT = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {

            }

            // Assigned up front so the out parameter is set even on the "8888" return.
            outResultData = new ResultData();
            List<StuAnswer> stuAnswers = new List<StuAnswer>();

            string PageIndex = "";

            // Always runs. The page index is read again from this image rather than taken from the
            // model.
            if (PageIndex == "")
            {
                int px = InitJsonConfig.model.PageIndexAreaConfig.PageIndex_X;
                int py = InitJsonConfig.model.PageIndexAreaConfig.PageIndex_Y;
                int pblx = InitJsonConfig.model.PageIndexAreaConfig.PageIndex_BarX;
                int pbly = InitJsonConfig.model.PageIndexAreaConfig.PageIndex_BarY;
                PageIndex = AS_PageIndex.GetPageIndex(srcImage, px, py, pblx, pbly);
            }
            // Flags are checked in order CET, TEM-4, TEM-8, so the first true one wins. A4 is
            // accepted only with a header on every page. A3 with per-page headers uses the same
            // processors as A4, while A3 without them uses the _A3 variants. Only the general
            // processors get the anchor y1.
            if (PaperType == "A4" && EVERY_PAGE_HAVE_HEADER)
            {
                if (FLAG_CET)
                {
                    stuAnswers = CET_Main.Process(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else if (FLAG_TEM_4)
                {
                    stuAnswers = TEM.TEM_Main.Process_TEM_4(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else if (FLAG_TEM_8)
                {
                    stuAnswers = TEM.TEM_Main.Process_TEM_8(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else
                {
                    stuAnswers = GEN_Main.Process(srcImage, AnswerFeature, Path, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID, VERSIONCODE,model.y1);
                }
            }
            else if (PaperType == "A3" && !EVERY_PAGE_HAVE_HEADER)
            {
                if (FLAG_CET)
                {
                    stuAnswers = CET.CET_Main_A3.Process(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else if (FLAG_TEM_4)
                {
                    stuAnswers = TEM.TEM_Main_A3.Process_TEM_4(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else if (FLAG_TEM_8)
                {
                    stuAnswers = TEM.TEM_Main_A3.Process_TEM_8(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else
                {
                    stuAnswers = GEN.GEN_Main_A3.Process(srcImage, AnswerFeature, Path, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID, VERSIONCODE,model.y1);
                }
            }
            else if (PaperType == "A3" && EVERY_PAGE_HAVE_HEADER)
            {
                if (FLAG_CET)
                {
                    stuAnswers = CET.CET_Main.Process(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else if (FLAG_TEM_4)
                {
                    stuAnswers = TEM.TEM_Main.Process_TEM_4(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else if (FLAG_TEM_8)
                {
                    stuAnswers = TEM.TEM_Main.Process_TEM_8(srcImage, Path, AnswerFeature, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID);
                }
                else
                {
                    stuAnswers = GEN_Main.Process(srcImage, AnswerFeature, Path, PageIndex, XH, PaperType, EVERY_PAGE_HAVE_HEADER, stuAnswers, AssociateDetailList, DRAW_RECT, PAPERID, VERSIONCODE,model.y1);
                }
            }
            else
            {
                // Reached for A4 without per-page headers, or any paper type other than A4 or A3.
                // outResultData stays empty.
                return "8888";
            }

            // An even A3 page reports the preceding odd index, so page 4 becomes 3 and both sides
            // of one A3 sheet share an index.
            if (PaperType == "A3" && (int.Parse(PageIndex) & 1) == 0)
            {
                PageIndex = (int.Parse(PageIndex) - 1).ToString();
            }

            // PaperCode and PaperID both carry PAPERID, and Version is fixed at "V2.0".
            outResultData = new ResultData()
            {
                File = Path,
                PaperCode = PAPERID,
                PaperID = PAPERID,
                SetID = SETID,
                Layer = LAYER,
                SchoolID = SCHOOLID,
                IsOffLineEval = AppraiseFlag == 1,
                StuID = XH,
                PaperIndex = PageIndex,
                Version = "V2.0",
                StuAnswer = stuAnswers
            };

            return "2";
        }
    }
}

/*
 * Saves page four's answer area as an image and returns nothing. It takes the first subjective
 * feature whose PageIndex is 4, cuts a band from the page, and passes the band to
 * ImageUpload.ImageSave together with that feature's first detail text.
 */
using Emgu.CV;
using System;
using System.Collections.Generic;
using System.Linq;
using GaldeRo.Model.Input;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using GaldeRo.Utils;

namespace GaldeRo.Main.CET
{
    public static class CET_4
    {
        
        #region "切图识别简答题"
        /// <summary>
        /// 切图识别简答题
        /// </summary>
        public static void Distinguish(Mat srcImage, string SourceImagePath, string PaperCode, string XH, AnswerFeature AnswerFeature)
        {

            string DrawRect = "N";

            try
            {
                DrawRect = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }

            // First() throws InvalidOperationException when no subjective has PageIndex 4, and
            // stdr[0] below needs at least one detail.
            List<SubjectiveDetails> stdr = (from s in AnswerFeature.Subjectives where s.PageIndex == 4 select s).First().Content.LineFeatures[0].Details.ToList();
            int x = 0;
            // For the 1120-row image that CET_Main passes, the band spans rows 100 to 1076 (height
            // 977) across the full width.
            int y = 100;
            int width = srcImage.Width;
            int height = srcImage.Height - 143;
            
            if (DrawRect == "Y")
            {
                srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey(0);
            }

            ImageUpload.ImageSave(CommonUtils.CutImage(srcImage, x, y, width, height), SourceImagePath, stdr[0].Text, PaperCode, "4", XH, -2, 2);
        }
        #endregion

        
    }
}

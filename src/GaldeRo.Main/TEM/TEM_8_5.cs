/*
 * Saves the subjective-answer image for page 5 of a TEM-8 paper. It takes the already cut and
 * resized image from Process_TEM_8, can draw it and wait for a key, and then takes the entire
 * image as the region. It passes that region to ImageUpload.ImageSave under the first detail text
 * of the page-5 subjective line feature and returns the answer list unchanged.
 */
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldeRo.Main.TEM
{
    /// <summary>
    /// TEM-8-5
    /// </summary>
    public static class TEM_8_5
    {
        /// <summary>
        /// C2
        /// </summary>
        /// <param name="srcImage"></param>
        /// <param name="SourceImagePath"></param>
        /// <param name="PaperCode"></param>
        /// <param name="XH"></param>
        /// <param name="sal"></param>
        /// <param name="AnswerFeature"></param>
        /// <returns></returns>
        public static List<StuAnswer> DistinguishSubjective(Mat srcImage, string SourceImagePath, string PaperCode, string XH, List<StuAnswer> sal, AnswerFeature AnswerFeature)
        {


            string DrawRect = "N";
            // A failed DRAW_RECT lookup is ignored, so the default "N" keeps the preview window
            // from opening.
            try
            {
                DrawRect = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }
            // LINQ First throws when no subjective has PageIndex 5. The LineFeatures[0] and
            // details[0] lookups need at least one entry each.
            var lineFeature = AnswerFeature.Subjectives.First(o => o.PageIndex == 5).Content.LineFeatures[0];
            var details = lineFeature.Details.ToList();
            int X0 = 0;//截取的起始点
            int Y0 = 0; //截取的起始点
            int Width = srcImage.Width;
            int Height = srcImage.Height;
            if (DrawRect == "Y")
            {
                srcImage = CommonUtils.DrawRectangle(srcImage, X0, Y0, Width, Height);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey(0);
            }
            // With origin (0,0) and the image's own size, the region is the whole input, for
            // example all 876x1120 pixels.
            Mat roiImage = CommonUtils.CutImage(srcImage, X0, Y0, Width, Height);
            #region A1
            ImageUpload.ImageSave(roiImage, SourceImagePath, details[0].Text, PaperCode, "5", XH, -2m, 2);
            #endregion

            return sal;
        }

    }
}

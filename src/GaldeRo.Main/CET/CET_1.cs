/*
 * Crops one fixed region, 876 by 900 pixels starting 100 pixels down at the left edge, out of a
 * page-1 scan and passes it to ImageUpload.ImageSave, keyed by the text of the first detail of the
 * page-1 subjective entry.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GaldeRo.Model.Input;
using GaldeRo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldeRo.Main.CET
{
    public static class CET_1
    {
        public static void Distinguish(Mat srcImage, string SourceImagePath, string PaperCode, string XH, AnswerFeature AnswerFeature)
        {
            string DrawRect = "N";
            try
            {
                // If reading DRAW_RECT fails for any reason, the value stays "N", so the debug
                // window only opens when the setting is exactly "Y".
                DrawRect = ConfigHelper.ValueItem("DRAW_RECT");
            }
            catch (Exception)
            {
            }
            // First throws when no subjective has PageIndex 1, and sd[0] throws when that line has
            // no details.
            List<SubjectiveDetails> sd = AnswerFeature.Subjectives.First(o => o.PageIndex == 1).Content.LineFeatures[0].Details.ToList();
            int x = 0;                                          //起始坐标点 X
            int y = 100;                                        //起始坐标点 Y
            int width = 876;                                    //主观题图片宽度
            int height = 900;                                   //主观题图片高度
  
            if (DrawRect == "Y")
            {
                // srcImage is replaced by the marked copy, so the crop below comes from it, and
                // WaitKey blocks until a key is pressed.
                srcImage = CommonUtils.DrawRectangle(srcImage, x, y, width, height);
                CvInvoke.Imshow("srcImage", srcImage);
                CvInvoke.WaitKey();
            }
            GaldeRo.Utils.ImageUpload.ImageSave(CommonUtils.CutImage(srcImage, x, y, width, height), SourceImagePath, sd[0].Text, PaperCode, "1", XH, -2, 2);
        }
    }
}

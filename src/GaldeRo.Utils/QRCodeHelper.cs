/*
 * Decodes QR codes from images with ZXing and queries the platform by POSTing JSON to its base
 * URL. QueryQRCodeInfo returns the raw AnswerFeature JSON text, while GetQuesNumberAssociate
 * deserializes the association list.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Emgu.CV;
using Emgu.CV.CvEnum;
using GaldeRo.Model.Input;
using Newtonsoft.Json;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 二维码识别与试卷查询
    /// </summary>
    public static class QRCodeHelper
    {
        /// <summary>
        /// 识别二维码，没有时返回空字符串
        /// </summary>
        public static string Process(Mat img)
        {
            Mat gray = new Mat();
            // A single-channel image is used as-is; otherwise it is converted from BGR to gray
            // into the new Mat.
            if (img.NumberOfChannels == 1)
            {
                gray = img;
            }
            else
            {
                CvInvoke.CvtColor(img, gray, ColorConversion.Bgr2Gray);
            }
            // Gray8 reads one byte per pixel, width times height bytes in all.
            var source = new RGBLuminanceSource(gray.Bytes, gray.Width, gray.Height, RGBLuminanceSource.BitmapFormat.Gray8);
            // TRY_HARDER makes decoding slower but more thorough.
            var hints = new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } };
            // HybridBinarizer thresholds each region locally, which helps with uneven scan
            // lighting. Only QR codes are read.
            Result result = new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source)), hints);
            return result == null ? "" : result.Text;
        }

        /// <summary>
        /// 按二维码编号查询试卷特征（AnswerFeature 的 JSON）
        /// </summary>
        public static string QueryQRCodeInfo(string code)
        {
            // The anonymous object serializes as {"Code":"..."}.
            return Post("/api/Paper/QRCode", new { Code = code });
        }

        /// <summary>
        /// 查询试卷的题号关联
        /// </summary>
        public static List<AssociateDetail> GetQuesNumberAssociate(string paperId)
        {
            // A response body of null deserializes to a null list.
            return JsonConvert.DeserializeObject<List<AssociateDetail>>(Post("/api/Paper/Associates", new { PaperID = paperId }));
        }

        private static string Post(string api, object body)
        {
            // The body is sent as UTF-8 JSON; a non-success status throws from
            // HttpClientHelper.Post.
            return new HttpClientHelper().Post(BasePlat.GetServerAddr() + api,
                new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"), null);
        }
    }
}

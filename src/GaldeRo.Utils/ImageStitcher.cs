/*
 * Stacks colour images vertically into a new three-channel 8-bit Mat. Images are left-aligned and
 * padded with white on the right wherever one is narrower than the widest. StitchImage is a
 * two-file wrapper over Stitch.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace GaldeRo.Utils
{
    /// <summary>
    /// 图片拼接
    /// </summary>
    public static class ImageStitcher
    {
        /// <summary>
        /// 上下拼接两张图片，第一张在上
        /// </summary>
        public static Mat StitchImage(string path1, string path2)
        {
            using (Mat first = CvInvoke.Imread(path1, LoadImageType.Color))
            using (Mat second = CvInvoke.Imread(path2, LoadImageType.Color))
            {
                // Stitch copies the pixels into its own Mat, so disposing both inputs here leaves
                // the result intact.
                return Stitch(new List<Mat> { first, second });
            }
        }

        /// <summary>
        /// 自上而下拼接，白色补齐宽度
        /// </summary>
        public static Mat Stitch(List<Mat> images)
        {
            // Images 400×100 and 300×150 (width×height) give a canvas 400 wide and 250 high. An
            // empty list makes Max throw.
            Mat result = new Mat(images.Sum(o => o.Height), images.Max(o => o.Width), DepthType.Cv8U, 3);
            result.SetTo(new MCvScalar(255, 255, 255));
            int y = 0;
            foreach (Mat img in images)
            {
                // The ROI is a view on result's pixels, so CopyTo writes into result. OpenCV
                // reallocates the destination when the types differ, so img must be three-channel
                // 8-bit, as Color loading gives.
                using (Mat roi = new Mat(result, new Rectangle(0, y, img.Width, img.Height)))
                {
                    img.CopyTo(roi);
                }
                // Moving y down by each height puts the next image directly below the previous
                // one.
                y += img.Height;
            }
            return result;
        }
    }
}

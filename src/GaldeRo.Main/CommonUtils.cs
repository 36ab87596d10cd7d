/*
 * Static helpers for reading marked answer sheets with Emgu CV. They find outer contours from
 * Canny edges, straighten a four-cornered region with a perspective warp, keep the contours whose
 * area and shape fit a filled mark, and map each mark's centroid onto a grid of cells to pick the
 * chosen option. The outputs line up so each stage can feed the next. A boundary finder's contour
 * vector can go into MyWarpPerspective. The warped image can go through MyDilate and a contour
 * filter into a GetTargetValues method, whose cell indices GetStringOfIntArray turns into digits
 * or letters. The class holds no fields. Some thresholds are read from InitJsonConfig.model.
 * Several methods convert or draw into the Mat they are given rather than a copy.
 */
using System;
using System.Collections.Generic;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System.Drawing;
using GaldeRo.Model.Dto;
using System.Linq;
using GaldeRo.Utils;

namespace GaldeRo.Main
{
    /// <summary>
    /// Stateless collection of static methods. Callers must note which ones modify their input Mat
    /// in place: the boundary finders and the contour overload of MyWarpPerspective convert it to
    /// gray, and the drawing methods draw on a colour input directly.
    /// </summary>
    public class CommonUtils
    {
        #region 基本操作
        /// <summary>
        /// 获取图中所有外框
        /// </summary>
        /// <param name="src">原图</param>
        /// <returns></returns>
        public static VectorOfVectorOfPoint GetAllBoundaryOfPic(Mat src)
        {
            // Receives the Canny edge map. FindContours then traces outlines on this map, not on
            // the gray image.
            Mat threshold_output = new Mat();

            // Converts src to gray in place, so the caller's Mat is changed. Any exception is
            // swallowed and Canny then runs on src as it was.
            try
            {
                CvInvoke.CvtColor(src, src, ColorConversion.Bgr2Gray);
            }
            catch (Exception e)
            {
            }

            // Hysteresis thresholds 120 and 180: gradients above 180 start an edge and pixels
            // above 120 may extend one.
            CvInvoke.Canny(src, threshold_output, 120, 180);
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();

            // External retrieval returns only outermost outlines, so marks nested inside a drawn
            // frame are not listed separately.
            CvInvoke.FindContours(threshold_output, contours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);
            VectorOfVectorOfPoint selected_contours = new VectorOfVectorOfPoint();
            int num = contours.Size;
            for (int i = 0; i < num; i++)
            {
                double area = CvInvoke.ContourArea(contours[i], false);
                // Keeps only small outlines whose area lies strictly between 20 and 100 square
                // pixels. A 9×9 square (area 81) passes, while a 5×4 one (20) does not.
                if (area < 100 && area > 20)
                { selected_contours.Push(contours[i]); }
            }
            return selected_contours;
        }

        /// <summary>
        /// 获取图中最大外框
        /// </summary>
        /// <param name="src">原图</param>
        /// <returns></returns>
        public static VectorOfVectorOfPoint GetBoundaryOfPic(Mat src)
        {
            Mat threshold_output = new Mat();

            try
            {
                // Same in-place gray conversion as in GetAllBoundaryOfPic; a failure is ignored.
                CvInvoke.CvtColor(src, src, ColorConversion.Bgr2Gray);
            }
            catch (Exception e)
            {
            }

            CvInvoke.Canny(src, threshold_output, 120, 180);
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();

            CvInvoke.FindContours(threshold_output, contours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);
            VectorOfVectorOfPoint selected_contours = new VectorOfVectorOfPoint();
            int num = contours.Size;
            // With exactly one contour, the vector from FindContours is returned itself and no
            // area comparison is done.
            if (num == 1)
            {
                selected_contours = contours;
            }
            else
            {
                // Starting at -1 makes the first contour always win, even with area 0, so max_pos
                // points at a real index whenever num is at least one.
                double max_area = -1;
                int max_pos = -1;
                for (int i = 0; i < num; i++)
                {
                    double area = CvInvoke.ContourArea(contours[i], false);
                    // Strict comparison keeps the earliest contour when two have the same largest
                    // area.
                    if (area > max_area)
                    {
                        max_area = area;
                        max_pos = i;
                    }
                }
                selected_contours.Push(contours[max_pos]);
            }
            return selected_contours;
        }

        /// <summary>
        /// 获取图中所有外框-获取第二大外框
        /// </summary>
        /// <param name="src">原图</param>
        /// <returns></returns>
        public static VectorOfVectorOfPoint GetSecondaryBoundaryOfPic(Mat src)
        {
            Mat threshold_output = new Mat();

            try
            {
                CvInvoke.CvtColor(src, src, ColorConversion.Bgr2Gray);
            }
            catch (Exception e)
            {
            }

            CvInvoke.Canny(src, threshold_output, 120, 180);
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();

            CvInvoke.FindContours(threshold_output, contours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);
            VectorOfVectorOfPoint selected_contours = new VectorOfVectorOfPoint();
            int num = contours.Size;
            // With a single contour there is no second largest, so that one contour is returned as
            // it is.
            if (num == 1)
            {
                selected_contours = contours;
            }
            else
            {
                // First pass finds the index of the largest area, exactly as in GetBoundaryOfPic.
                double max_area = -1;
                int max_pos = -1;
                for (int i = 0; i < num; i++)
                {
                    double area = CvInvoke.ContourArea(contours[i], false);
                    if (area > max_area)
                    {
                        max_area = area;
                        max_pos = i;
                    }
                }

                // Second pass repeats the search while skipping max_pos. For areas [50, 300, 120],
                // max_pos is 1 and sec_max_pos becomes 2.
                max_area = -1;
                int sec_max_pos = -1;
                for (int i = 0; i < num; i++)
                {
                    if (i != max_pos)
                    {
                        double area = CvInvoke.ContourArea(contours[i], false);
                        if (area > max_area)
                        {
                            max_area = area;
                            sec_max_pos = i;
                        }
                    }
                }
                selected_contours.Push(contours[sec_max_pos]);
            }
            return selected_contours;
        }

        /// <summary>
        /// 获取图中所有外框-获取第三大外框
        /// </summary>
        /// <param name="src">原图</param>
        /// <returns></returns>
        public static VectorOfVectorOfPoint GetThirdBoundaryOfPic(Mat src)
        {
            Mat threshold_output = new Mat();

            try
            {
                CvInvoke.CvtColor(src, src, ColorConversion.Bgr2Gray);
            }
            catch (Exception e)
            {
            }


            CvInvoke.Canny(src, threshold_output, 120, 180);
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();

            CvInvoke.FindContours(threshold_output, contours, null, RetrType.External, ChainApproxMethod.ChainApproxSimple);
            VectorOfVectorOfPoint selected_contours = new VectorOfVectorOfPoint();
            int num = contours.Size;
            // A lone contour is returned unchanged, as in the other boundary finders.
            if (num == 1)
            {
                selected_contours = contours;
            }
            else
            {
                double max_area = -1;
                int max_pos = -1;
                for (int i = 0; i < num; i++)
                {
                    double area = CvInvoke.ContourArea(contours[i], false);
                    if (area > max_area)
                    {
                        max_area = area;
                        max_pos = i;
                    }
                }

                max_area = -1;
                int sec_max_pos = -1;
                for (int i = 0; i < num; i++)
                {
                    if (i != max_pos)
                    {
                        double area = CvInvoke.ContourArea(contours[i], false);
                        if (area > max_area)
                        {
                            max_area = area;
                            sec_max_pos = i;
                        }
                    }
                }

                // Third pass skips both earlier winners. For areas [50, 300, 120, 80], the passes
                // yield indices 1, 2 and then 3.
                max_area = -1;
                int third_max_pos = -1;
                for (int i = 0; i < num; i++)
                {
                    if (i != max_pos && i != sec_max_pos)
                    {
                        double area = CvInvoke.ContourArea(contours[i], false);
                        if (area > max_area)
                        {
                            max_area = area;
                            third_max_pos = i;
                        }
                    }
                }
                selected_contours.Push(contours[third_max_pos]);
            }
            return selected_contours;
        }
        #endregion
        #region 透视变换
        /// <summary>
        /// 透视变换
        /// </summary>
        /// <param name="src">原始图像</param>
        /// <param name="CnPts">四个顶点</param>
        /// <returns></returns>
        public static Mat MyWarpPerspective(Mat src, Point[] CnPts)
        {
            // Point to PointF is needed because GetPerspectiveTransform takes floating-point
            // corners.
            PointF[] pts_src = Array.ConvertAll<Point, PointF>(CnPts, new Converter<Point, PointF>(PointToPointF));
            pts_src = SortPointsByClockwise(pts_src);//对初始的四个顶点进行排序-左上角点开始,顺时针方向  
            // Output size uses the longer of each pair of opposite sides, so a skewed
            // quadrilateral is not shrunk in the warp.
            Size sz_rect = CalSizeOfRect(pts_src);

            int rect_width = sz_rect.Width;
            int rect_height = sz_rect.Height;

            // Destination corners follow the same top-left, top-right, bottom-right, bottom-left
            // order as the sorted source points. Using w-1 and h-1 keeps them inside a w×h image.
            PointF[] pts_dst = new PointF[] {
                new PointF(0, 0),
                new PointF(rect_width - 1, 0),
                new PointF(rect_width - 1, rect_height - 1),
                new PointF(0,rect_height-1)
             };

            // Builds the 3×3 homography that sends each sorted source corner to the matching
            // destination corner.
            Mat perspectiveMat = CvInvoke.GetPerspectiveTransform(pts_src, pts_dst);
            Mat warp_dstImage = new Mat();
            // Pixels mapped from outside src are filled with the constant border value, which is
            // black from the default MCvScalar.
            CvInvoke.WarpPerspective(src,
                warp_dstImage, perspectiveMat,
                new Size(rect_width, rect_height),
                Inter.Linear, Warp.Default, BorderType.Constant, new MCvScalar());

            return warp_dstImage;
        }
        /// <summary>
        /// 透视变换
        /// </summary>
        /// <param name="src">原始图像</param>
        /// <param name="max_contour">外框轮廓</param>
        /// <returns></returns>
        public static Mat MyWarpPerspective(Mat src, VectorOfVectorOfPoint max_contour)
        {
            VectorOfPoint pts0_selected = new VectorOfPoint();
            // Only the first contour of the vector is used, such as the single contour returned by
            // the boundary finders.
            VectorOfPoint mSquareVector0 = max_contour[0];
            double arc = CvInvoke.ArcLength(mSquareVector0, true);
            // Simplifies the outline with a tolerance of 1% of its closed perimeter. A 2000-pixel
            // perimeter gives a 20-pixel tolerance, which usually leaves one vertex per corner.
            CvInvoke.ApproxPolyDP(mSquareVector0, pts0_selected, arc * 0.01, true);
            Point[] pts;
            // If the simplified polygon has not exactly four vertices, GetUsefulPoints reduces the
            // vertex list to four. It may throw when the shape is too slanted.
            if (pts0_selected.Size != 4)
            {
                pts = GetUsefulPoints(pts0_selected.ToArray(), 5).ToArray();
            }
            else
            {
                pts = pts0_selected.ToArray();
            }
            PointF[] pts_src = Array.ConvertAll<Point, PointF>(pts, new Converter<Point, PointF>(PointToPointF));
            // Orders the four corners starting at top left and going clockwise, so they match
            // pts_dst below.
            pts_src = SortPointsByClockwise(pts_src);//对初始的四个顶点进行排序-左上角点开始,顺时针方向  
            Size sz_rect = CalSizeOfRect(pts_src);

            int rect_width = sz_rect.Width;
            int rect_height = sz_rect.Height;

            PointF[] pts_dst = new PointF[] {
                new PointF(0, 0),
                new PointF(rect_width - 1, 0),
                new PointF(rect_width - 1, rect_height - 1),
                new PointF(0,rect_height-1)
             };

            Mat perspectiveMat = CvInvoke.GetPerspectiveTransform(pts_src, pts_dst);
            Mat warp_dstImage = new Mat();
            // The gray conversion comes after the transform is computed and writes into src, so
            // the warped result is single-channel when the conversion succeeds.
            try
            {
                CvInvoke.CvtColor(src, src, ColorConversion.Bgr2Gray);
            }
            catch (Exception e)
            {
            }

            CvInvoke.WarpPerspective(src,
                warp_dstImage, perspectiveMat,
                new Size(rect_width, rect_height),
                Inter.Linear, Warp.Default, BorderType.Constant, new MCvScalar());

            return warp_dstImage;
        }
        /// <summary>
        /// 找A答题卡的四个点
        /// </summary>
        /// <param name="mat"></param>
        /// <returns></returns>
        public static Point[] GetFourCornerPoint(Mat mat)
        {
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            // List retrieval returns every outline, nested ones included, so round reference marks
            // inside other shapes are also found.
            CvInvoke.FindContours(mat, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);

            List<PointVo> points = new List<PointVo>();

            for (int i = 0; i < contours.Size; i++)
            {
                Rectangle rect = CvInvoke.BoundingRectangle(contours[i]);
                double area = CvInvoke.ContourArea(contours[i], false);
                // Width-to-height ratio of the bounding box. A 40×50 box gives 0.8, which passes
                // the 0.5 to 1.5 range.
                double rate = (double)rect.Width / rect.Height;
                if (area > 400 && rate >= 0.5 && rate <= 1.5
                    && rect.Width <= 80 && rect.Height <= 80//参照圆
                )
                {
                    // Records the top-left corner of each candidate's bounding box, with X kept
                    // separately for sorting.
                    points.Add(new PointVo { X = rect.X, Point = new Point(rect.X, rect.Y) });
                }
            }
            // Sorts candidates by X from right to left. The two rightmost and the two leftmost are
            // then taken, in the order rightmost, second rightmost, leftmost, second leftmost.
            var desList = points.OrderByDescending(r => r.X).ToList();
            // At least two candidates must pass the filter for the fixed indices to exist. With
            // exactly two, each point appears twice.
            List<Point> p = new List<Point>
            {
                desList[0].Point,
                desList[1].Point,
                desList.LastOrDefault().Point,
                desList[points.Count-2].Point
            };

            return p.ToArray();
        }
        /// <summary>
        /// Picks four corner points out of an approximated polygon. It takes two vertices near the
        /// largest X and two near the smallest X, each within floatX pixels. It widens floatX by 5
        /// and starts over whenever a side has fewer than two.
        /// </summary>
        public static List<Point> GetUsefulPoints(Point[] pts, int floatX)
        {
            // Works on a copy of the input, so the caller's array is left as it was.
            Point[] dst_pts = pts.ToArray();
            List<int> Xs = new List<int>();
            foreach (var item in dst_pts)
            {
                Xs.Add(item.X);
            }

            var Xes = Xs.ToArray();
            var cont = Xes.Length - 1;
            var temp = 0;
            // Bubble sort of the X values in ascending order. Only the first and last entries are
            // used afterwards, as MaxX and MinX.
            while (cont > 0)
            {
                for (var i = 0; i < cont; i++)
                {
                    if (Xes[i] > Xes[i + 1])
                    {
                        temp = Xes[i];
                        Xes[i] = Xes[i + 1];
                        Xes[i + 1] = temp;
                    }
                }
                cont--;
            }
            int MaxX = Xes[dst_pts.Length - 1];
            int MinX = Xes[0];

            List<Point> UPs = new List<Point>();
            // Vertices whose X lies in [MaxX - floatX, MaxX]. With MaxX 300 and floatX 5, X values
            // 295 to 300 qualify.
            var leftIds = dst_pts.Where(p => p.X <= MaxX && p.X >= MaxX - floatX).ToArray();
            if (leftIds.Length == 2)
            {
                UPs.AddRange(leftIds.ToList());

            }
            else if (leftIds.Length < 2)
            {
                // Retries with floatX 5, 10, 15 and finally 20. A call made with 20 that still
                // finds fewer than two points throws.
                if (floatX <= 15)
                {
                    return GetUsefulPoints(pts, floatX + 5);
                }
                else {
                    throw new Exception("图片过于倾斜");
                }
                
            }
            else
            {
                // With more than two candidates, keeps the one with the largest Y and the one with
                // the smallest Y. The starting bounds 0 and 20000 mean that a Y outside that range
                // never replaces them, and index 0 stays selected.
                int MaxY = 0;
                int MinY = 20000;
                int MaxYIndex = 0;
                int MinYIndex = 0;
                for (int i = 0; i < leftIds.Length; i++)
                {
                    if (leftIds[i].Y > MaxY)
                    {
                        MaxY = leftIds[i].Y;
                        MaxYIndex = i;
                    }
                    if (leftIds[i].Y < MinY)
                    {
                        MinY = leftIds[i].Y;
                        MinYIndex = i;
                    }
                }
                UPs.Add(leftIds[MaxYIndex]);
                UPs.Add(leftIds[MinYIndex]);
            }

            // Same selection on the vertices within floatX of the smallest X. A retry from here
            // recomputes both sides from scratch with the wider tolerance.
            var rightIds = dst_pts.Where(p => p.X >= MinX && p.X <= MinX + floatX).ToArray();
            if (rightIds.Length == 2)
            {
                UPs.AddRange(rightIds.ToList());
            }
            else if (rightIds.Length < 2)
            {
                if (floatX <= 15)
                {
                    return GetUsefulPoints(pts, floatX + 5);
                }
                else
                {
                    throw new Exception("图片过于倾斜");
                }
                
            }
            else
            {
                int MaxY = 0;
                int MinY = 20000;
                int MaxYIndex = 0;
                int MinYIndex = 0;
                for (int i = 0; i < rightIds.Length; i++)
                {
                    if (rightIds[i].Y > MaxY)
                    {
                        MaxY = rightIds[i].Y;
                        MaxYIndex = i;
                    }
                    if (rightIds[i].Y < MinY)
                    {
                        MinY = rightIds[i].Y;
                        MinYIndex = i;
                    }
                }
                UPs.Add(rightIds[MaxYIndex]);
                UPs.Add(rightIds[MinYIndex]);
            }

            // On success the list holds exactly four points: two from the large-X side followed by
            // two from the small-X side, in no fixed corner order.
            return UPs;

        }
        /// <summary>
        /// Classifies each of four points by which quadrant around their mean it falls in, and
        /// places it in a fixed slot: 0 top left, 1 top right, 2 bottom right, 3 bottom left. Any
        /// other count returns null.
        /// </summary>
        public static PointF[] SortPointsByClockwise(PointF[] pts_src)
        {
            if (pts_src.Length != 4)
            {
                return null;
            }
            /*
            顶点初始化
            */
            float sum_x = 0, sum_y = 0; //定义变量，初始化每个顶点的数值相加总和都为0
            float center_x = 0, center_y = 0;//定义变量，设置中心点为0
            for (int i = 0; i < 4; i++)
            {
                sum_x += pts_src[i].X;
                sum_y += pts_src[i].Y;
            }

            // For corners (0,0), (100,0), (100,50) and (0,50), the centre is (50,25), and each
            // point falls in a different quadrant.
            center_x = sum_x / 4; //sum_x除以4为求顶点那四个点的中心点x
            center_y = sum_y / 4; //sum_y除以4为求顶点那四个点的中心点y
            PointF center_point = new PointF(center_x, center_y);
            //从未知矩形的四个点求得最左上方的点，然后顺时针输出顶点
            PointF[] pts_clockwise = new PointF[4];
            for (int i = 0; i < 4; i++)
            {
                // A point whose X or Y equals the centre's exactly matches no branch, and its slot
                // keeps the default (0,0). Two points in the same quadrant leave the later one in
                // that slot.
                if (pts_src[i].X < center_point.X && pts_src[i].Y < center_point.Y) //求得左上角的点
                {
                    pts_clockwise[0] = pts_src[i];
                }
                else if (pts_src[i].X > center_point.X && pts_src[i].Y < center_point.Y) //求得右上角的点
                {
                    pts_clockwise[1] = pts_src[i];
                }
                else if (pts_src[i].X > center_point.X && pts_src[i].Y > center_point.Y) //求得右下角的点
                {
                    pts_clockwise[2] = pts_src[i];
                }
                else if (pts_src[i].X < center_point.X && pts_src[i].Y > center_point.Y) //求得左下角的点
                {
                    pts_clockwise[3] = pts_src[i];
                }
            }
            return pts_clockwise;
        }

        /// <summary>
        /// Returns the output size of a rectified quadrilateral. Width is the longer of the top and
        /// bottom sides, height the longer of the left and right sides. Both are truncated to whole
        /// pixels.
        /// </summary>
        public static Size CalSizeOfRect(PointF[] pts_src)
        {
            if (pts_src.Length != 4) return new Size(0, 0);
            // Sorting again makes the method correct for unordered input. It also makes
            // pts_src[0..3] mean top left, top right, bottom right and bottom left.
            pts_src = SortPointsByClockwise(pts_src);

            int sz_width, sz_height;
            // Squared lengths are compared first and only the winner is square-rooted. For the top
            // side 100 and bottom side 98, the width becomes 100.
            double len1 = Math.Pow((pts_src[0].X - pts_src[1].X), 2) + Math.Pow((pts_src[0].Y - pts_src[1].Y), 2);
            double len2 = Math.Pow((pts_src[2].X - pts_src[3].X), 2) + Math.Pow((pts_src[2].Y - pts_src[3].Y), 2);
            sz_width = (len1 > len2) ? (int)Math.Sqrt(len1) : (int)Math.Sqrt(len2);

            double len3 = Math.Pow((pts_src[0].X - pts_src[3].X), 2) + Math.Pow((pts_src[0].Y - pts_src[3].Y), 2);
            double len4 = Math.Pow((pts_src[1].X - pts_src[2].X), 2) + Math.Pow((pts_src[1].Y - pts_src[2].Y), 2);
            sz_height = (len3 > len4) ? (int)Math.Sqrt(len3) : (int)Math.Sqrt(len4);

            return new Size(sz_width, sz_height);
        }

        public static PointF PointToPointF(Point p)
        {
            return new PointF(p.X, p.Y);
        }
        #endregion
        #region 取答案点
        //膨胀
        public static Mat MyDilate(Mat mat)
        {
            // A 3×3 cross kernel grows regions by one pixel up, down, left and right, but not
            // diagonally.
            Mat kernel = CvInvoke.GetStructuringElement(ElementShape.Cross, new Size(3, 3), new Point(-1, -1));
            Mat mat2 = new Mat();
            // One dilation pass with the anchor at the kernel centre. Reflect101 borders mirror
            // the edge pixels, so the frame of the image is not treated as foreground.
            CvInvoke.MorphologyEx(mat, mat2, MorphOp.Dilate, kernel, new Point(-1, -1), 1, BorderType.Reflect101, new MCvScalar(0, 0, 0));

            return mat2;
        }
        //获取筛选后的轮廓
        public static VectorOfVectorOfPoint GetUsefulContours(Mat mat)
        {
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            VectorOfVectorOfPoint contours1 = new VectorOfVectorOfPoint();
            // Same candidate search as GetFourCornerPoint, but the limits come from
            // FourCornerConfig and whole contours are returned instead of corner points.
            CvInvoke.FindContours(mat, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);

            List<VectorOfPointVo> points = new List<VectorOfPointVo>();

            for (int i = 0; i < contours.Size; i++)
            {
                Rectangle rect = CvInvoke.BoundingRectangle(contours[i]);
                double area = CvInvoke.ContourArea(contours[i], false);
                double rate = (double)rect.Width / rect.Height;
                // All five limits must hold: area above AreaMin, aspect ratio inside [RatioMin,
                // RatioMax], and bounding box no larger than RectWidthMax by RectHeightMax.
                if (area > InitJsonConfig.model.FourCornerConfig.AreaMin &&
                    rate >= InitJsonConfig.model.FourCornerConfig.RatioMin &&
                    rate <= InitJsonConfig.model.FourCornerConfig.RatioMax
                    && rect.Width <= InitJsonConfig.model.FourCornerConfig.RectWidthMax &&
                    rect.Height <= InitJsonConfig.model.FourCornerConfig.RectHeightMax//参照圆
                )
                {
                    points.Add(new VectorOfPointVo { X = rect.X, VectorOfPoint = contours[i] });
                }
            }
            // Rightmost, second rightmost, leftmost and second leftmost contours, in that order.
            // At least two must pass the filter.
            var desList = points.OrderByDescending(r => r.X).ToList();
            contours1.Push(desList[0].VectorOfPoint);
            contours1.Push(desList[1].VectorOfPoint);
            contours1.Push(desList.LastOrDefault().VectorOfPoint);
            contours1.Push(desList[points.Count - 2].VectorOfPoint);
            return contours1;

        }
        //获取筛选后的轮廓
        public static VectorOfVectorOfPoint GetSelectedContours_Marks(Mat mat)
        {
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            VectorOfVectorOfPoint selected_contours = new VectorOfVectorOfPoint();
            CvInvoke.FindContours(mat, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);

            for (int i = 0; i < contours.Size; i++)
            {
                Rectangle rect = CvInvoke.BoundingRectangle(contours[i]);
                double area = CvInvoke.ContourArea(contours[i], false);
                double rate = (double)rect.Width / rect.Height;
                // Fixed limits: area above 400, strictly between 0.5 and 1.5 in aspect ratio, and
                // at most 100 pixels on each side. These pick out roughly round or square blobs.
                if (area > 400 && rate < 1.5 && rate > 0.5
                    && rect.Width <= 100 && rect.Height <= 100//参照圆
                )
                {
                    selected_contours.Push(contours[i]);
                }
            }

            return selected_contours;
        }
        //获取筛选后的轮廓_permissive
        public static VectorOfVectorOfPoint GetSelectedContours_Permissive(Mat mat)
        {
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            VectorOfVectorOfPoint selected_contours = new VectorOfVectorOfPoint();
            CvInvoke.FindContours(mat, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);

            for (int i = 0; i < contours.Size; i++)
            {
                Rectangle rect = CvInvoke.BoundingRectangle(contours[i]);
                double area = CvInvoke.ContourArea(contours[i], false);
                double rate = (double)rect.Width / rect.Height;
                // Only the area is tested, so any outline larger than 100 square pixels is kept,
                // whatever its shape.
                if (area > 100//参照圆
                )
                {
                    selected_contours.Push(contours[i]);
                }
            }

            return selected_contours;
        }
        public static VectorOfVectorOfPoint GetSelectedContours(Mat mat)
        {
            VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
            VectorOfVectorOfPoint selected_contours = new VectorOfVectorOfPoint();
            CvInvoke.FindContours(mat, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);

            for (int i = 0; i < contours.Size; i++)
            {
                Rectangle rect = CvInvoke.BoundingRectangle(contours[i]);
                double area = CvInvoke.ContourArea(contours[i], false);
                double rate = (double)rect.Width / rect.Height;
                // Every bound is strict and comes from SelectedItemConfig. A contour whose area
                // equals AreaMin or AreaMax is rejected.
                bool judge = area > InitJsonConfig.model.SelectedItemConfig.AreaMin && area < InitJsonConfig.model.SelectedItemConfig.AreaMax
                    && rate < InitJsonConfig.model.SelectedItemConfig.RatioMax && rate > InitJsonConfig.model.SelectedItemConfig.RatioMin
                    && rect.Width < InitJsonConfig.model.SelectedItemConfig.RectWidthMax && rect.Height < InitJsonConfig.model.SelectedItemConfig.RectHeightMax;
                if (judge)
                {
                    selected_contours.Push(contours[i]);
                }
            }

            return selected_contours;
        }
        #endregion
        #region 取答案矩阵
        //取答案-垂直方向-最不完整筛选
        /***************前五张正方向取值***************/
        public static int[] GetTargetValues_Vertical(VectorOfVectorOfPoint contours, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            // One answer per column. -1 means no mark was found in that column, and
            // GetStringOfIntArray skips or blanks it.
            int[] result = new int[x_num];
            double[] result_num = new double[x_num];
            for (int i = 0; i < x_num; i++)
            {
                result[i] = -1;
                result_num[i] = -1;
            }
            // The grid spans x_num columns and y_num rows. With x_begin 100, x_interval 20 and
            // x_num 5, centroids with X from 100 to 199 are inside.
            int x_end = x_begin + x_interval * x_num;
            int y_end = y_begin + y_interval * y_num;
            Point[] gravitys = GetGravityOfContours(contours);
            for (int i = 0; i < contours.Size; i++)
            {
                double area = CvInvoke.ContourArea(contours[i], false);
                if (gravitys[i].X >= x_begin && gravitys[i].X < x_end &&
                    gravitys[i].Y >= y_begin && gravitys[i].Y < y_end)
                {
                    // Column and row from the centroid. X 145 gives floor(45/20) = 2. With y_begin
                    // 50 and y_interval 30, Y 115 gives floor(65/30) = 2.
                    int x_pos = (int)Math.Floor((double)(gravitys[i].X - x_begin) / x_interval);
                    int y_pos = (int)Math.Floor((double)(gravitys[i].Y - y_begin) / y_interval);
                    // When several marks share a column, the one with the largest contour area
                    // wins and its row becomes that column's answer.
                    if (area > result_num[x_pos])
                    {
                        result_num[x_pos] = area;
                        result[x_pos] = y_pos;
                    }
                }
            }
            return result;
        }
        //取答案-垂直方向-创建第六张图的取值模板
        public static int[] GetTargetValues_Horizontal(VectorOfVectorOfPoint contours, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            // Transposed form of GetTargetValues_Vertical: one answer per row of the grid, and the
            // value is the column index.
            int[] result = new int[y_num];
            double[] result_num = new double[y_num];
            for (int i = 0; i < y_num; i++)
            {
                result[i] = -1;
                result_num[i] = -1;
            }
            int x_end = x_begin + x_interval * x_num;
            int y_end = y_begin + y_interval * y_num;
            Point[] gravitys = GetGravityOfContours(contours);
            for (int i = 0; i < contours.Size; i++)
            {
                double area = CvInvoke.ContourArea(contours[i], false);
                // Bounds here are strict on every side, so a centroid lying exactly on x_begin or
                // y_begin is ignored, unlike the vertical version.
                if (gravitys[i].X > x_begin && gravitys[i].X < x_end &&
                    gravitys[i].Y > y_begin && gravitys[i].Y < y_end)
                {
                    // x_pos is the row and y_pos the column, so result[row] = column for the
                    // largest mark in that row.
                    int x_pos = (int)Math.Floor((double)(gravitys[i].Y - y_begin) / y_interval);
                    int y_pos = (int)Math.Floor((double)(gravitys[i].X - x_begin) / x_interval);
                    if (area > result_num[x_pos])
                    {
                        result_num[x_pos] = area;
                        result[x_pos] = y_pos;
                    }
                }
            }
            return result;
        }
        //取答案-垂直方向-创建评分作文模板
        public static int[] GetTargetValues_Appraise(VectorOfVectorOfPoint contours, int x_begin, int x_width, int x_num, int y_begin, int y_height)
        {
            // Collects every column of a single-row strip that holds at least one centroid.
            // Duplicates are dropped and the order follows the order of the contours, not the
            // columns.
            List<int> TargetValue = new List<int>();
            int x_end = x_begin + x_width * x_num;
            // The bottom bound uses <= so a centroid exactly on y_begin + y_height still counts.
            int y_end = y_begin + y_height;
            Point[] gravitys = GetGravityOfContours(contours);
            for (int i = 0; i < contours.Size; i++)
            {
                double area = CvInvoke.ContourArea(contours[i], false);
                if (gravitys[i].X >= x_begin && gravitys[i].X < x_end &&
                    gravitys[i].Y >= y_begin && gravitys[i].Y <= y_end)
                {
                    int x_pos = (int)Math.Floor((double)(gravitys[i].X - x_begin) / x_width);
                    if (!TargetValue.Contains(x_pos))
                    {
                        TargetValue.Add(x_pos);
                    }
                }
            }
            return TargetValue.ToArray();
        }
        public static List<string> GetValueAndDrawGrid_Vertical(Mat img, VectorOfVectorOfPoint contours, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num, int Type = 0)
        {
            // The grid is drawn first; the values come from the contours alone, so drawing does
            // not affect them.
            DrawGridByXY_Vertical(img, x_begin, x_interval, x_num, y_begin, y_interval, y_num);
            int[] target_values = GetTargetValues_Vertical(contours, x_begin, x_interval, x_num, y_begin, y_interval, y_num);//处理
            List<string> targets = new List<string>();
            // Type 0 yields one string of digits, for example [1,-1,3] gives "13". Any other Type
            // yields one letter per column, for example ["B","","D"].
            if (Type == 0)
            {
                targets.Add(GetStringOfIntArray(target_values));
            }
            else
            {
                targets.AddRange(GetStringOfIntArray(target_values, "ABCDEFGHIJKLMNOPQRSTUVWXYZ"));
            }

            return targets;
        }
        public static List<string> GetValueAndDrawGrid_Vertical_1(Mat img, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num, int Type = 0)
        {
            // Draws the grid in white with 2-pixel lines and returns an empty list, without
            // reading any marks.
            DrawGridByXY_Vertical_1(img, x_begin, x_interval, x_num, y_begin, y_interval, y_num);
            return new List<string>();
        }
        public static List<string> GetValueAndDrawGrid_Horizontal(Mat img, VectorOfVectorOfPoint contours, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            DrawGridByXY_Horizontal(img, x_begin, x_interval, x_num, y_begin, y_interval, y_num);
            int[] target_values = GetTargetValues_Horizontal(contours, x_begin, x_interval, x_num, y_begin, y_interval, y_num);//处理
            List<string> targets = new List<string>();
            // Always uses letters, one per row. A row with no mark gives an empty string.
            targets.AddRange(GetStringOfIntArray(target_values, "ABCDEFGHIJKLMNOPQRSTUVWXYZ"));

            return targets;
        }
        public static List<string> GetValueAndDrawGrid_Horizontal_1(Mat img, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            // White grid with 3-pixel lines. No values are read and the list is always empty.
            DrawGridByXY_Horizontal_1(img, x_begin, x_interval, x_num, y_begin, y_interval, y_num);
            return new List<string>();
        }
        /// <summary>
        /// 根据图像的高度绘制网格
        /// </summary>
        /// <param name="img"></param>
        /// <param name="x_begin">x方向开始的位置</param>
        /// <param name="x_interval">x方向的...</param>
        /// <param name="x_num">x方向的个数...</param>
        /// <param name="y_begin"></param>
        /// <param name="y_interval"></param>
        /// <param name="y_num"></param>
        /// <returns></returns>
        public static Mat DrawGridByXY_Vertical(Mat img, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            Mat res_img = new Mat();
            // A gray image is copied into a three-channel Mat so the red lines can show. A colour
            // image is drawn on directly and returned itself.
            if (img.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(img, res_img, ColorConversion.Gray2Bgr);
            }
            else
            {
                res_img = img;
            }

            // x_num + 1 vertical lines mark the column borders. With x_num 5 and x_interval 20
            // from x 100, lines fall at 100, 120, … 200.
            for (int i = 0; i <= x_num; i++)
            {
                Point p1 = new Point(x_begin + x_interval * i, y_begin);
                Point p2 = new Point(x_begin + x_interval * i, y_begin + y_interval * y_num);
                // Scalar (0,0,255) is red in OpenCV's blue-green-red channel order, drawn one
                // pixel thick.
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(0, 0, 255), 1);
            }
            for (int i = 0; i <= y_num; i++)
            {
                Point p1 = new Point(x_begin, y_begin + y_interval * i);
                Point p2 = new Point(x_begin + x_interval * x_num, y_begin + y_interval * i);
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(0, 0, 255), 1);
            }
            return res_img;
        }
        public static Mat DrawGridByXY_Vertical_1(Mat img, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            Mat res_img = new Mat();
            if (img.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(img, res_img, ColorConversion.Gray2Bgr);
            }
            else
            {
                res_img = img;
            }

            for (int i = 0; i <= x_num; i++)
            {
                Point p1 = new Point(x_begin + x_interval * i, y_begin);
                Point p2 = new Point(x_begin + x_interval * i, y_begin + y_interval * y_num);
                // Same layout as DrawGridByXY_Vertical, but in white at 2 pixels thick.
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(255, 255, 255), 2);
            }
            for (int i = 0; i <= y_num; i++)
            {
                Point p1 = new Point(x_begin, y_begin + y_interval * i);
                Point p2 = new Point(x_begin + x_interval * x_num, y_begin + y_interval * i);
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(255, 255, 255), 2);
            }
            return res_img;
        }
        public static Mat DrawGridByXY_Horizontal(Mat img, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            Mat res_img = new Mat();
            if (img.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(img, res_img, ColorConversion.Gray2Bgr);
            }
            else
            {
                res_img = img;
            }

            // Horizontal lines first, then vertical. The resulting grid is the same as in the
            // vertical version.
            for (int i = 0; i <= y_num; i++)
            {
                Point p1 = new Point(x_begin, y_begin + y_interval * i);
                Point p2 = new Point(x_begin + x_interval * x_num, y_begin + y_interval * i);
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(0, 0, 255), 1);
            }
            for (int i = 0; i <= x_num; i++)
            {
                Point p1 = new Point(x_begin + x_interval * i, y_begin);
                Point p2 = new Point(x_begin + x_interval * i, y_begin + y_interval * y_num);
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(0, 0, 255), 1);
            }
            return res_img;
        }
        public static Mat DrawGridByXY_Horizontal_1(Mat img, int x_begin, int x_interval, int x_num, int y_begin, int y_interval, int y_num)
        {
            Mat res_img = new Mat();
            if (img.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(img, res_img, ColorConversion.Gray2Bgr);
            }
            else
            {
                res_img = img;
            }

            for (int i = 0; i <= y_num; i++)
            {
                Point p1 = new Point(x_begin, y_begin + y_interval * i);
                Point p2 = new Point(x_begin + x_interval * x_num, y_begin + y_interval * i);
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(255, 255, 255), 3);
            }
            for (int i = 0; i <= x_num; i++)
            {
                Point p1 = new Point(x_begin + x_interval * i, y_begin);
                Point p2 = new Point(x_begin + x_interval * i, y_begin + y_interval * y_num);
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(255, 255, 255), 3);
            }
            return res_img;
        }
        public static Mat DrawGridByXY_Appraise(Mat img, int x_begin, int x_width, int x_num, int y_begin, int y_height)
        {
            Mat res_img = new Mat();
            if (img.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(img, res_img, ColorConversion.Gray2Bgr);
            }
            else
            {
                res_img = img;
            }
            // One vertical line per column border, then only the top and bottom edges, since the
            // strip has a single row of height y_height.
            for (int i = 0; i <= x_num; i++)
            {
                Point p1 = new Point(x_begin + x_width * i, y_begin);
                Point p2 = new Point(x_begin + x_width * i, y_begin + y_height);
                CvInvoke.Line(res_img, p1, p2, new MCvScalar(0, 0, 255), 1);
            }
            Point p3 = new Point(x_begin, y_begin);
            Point p4 = new Point(x_begin + x_width * x_num, y_begin);
            CvInvoke.Line(res_img, p3, p4, new MCvScalar(0, 0, 255), 1);
            Point p5 = new Point(x_begin, y_begin + y_height);
            Point p6 = new Point(x_begin + x_width * x_num, y_begin + y_height);
            CvInvoke.Line(res_img, p5, p6, new MCvScalar(0, 0, 255), 1);
            return res_img;
        }
        #endregion
        #region 绘图
        public static Mat DrawRectangle(Mat img, int BeginX, int BeginY, int XLength, int YLength)
        {
            // Same gray-to-colour handling as the grid methods. The four sides are drawn as
            // separate lines from (BeginX, BeginY) to (BeginX+XLength, BeginY+YLength).
            Mat src_image = img;
            Mat src_image_color = new Mat();
            if (src_image.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(src_image, src_image_color, ColorConversion.Gray2Bgr);
            }
            else
            {
                src_image_color = src_image;
            }
            CvInvoke.Line(src_image_color, new Point(BeginX, BeginY), new Point(BeginX, BeginY + YLength), new MCvScalar(0, 0, 255), 1);
            CvInvoke.Line(src_image_color, new Point(BeginX + XLength, BeginY), new Point(BeginX + XLength, BeginY + YLength), new MCvScalar(0, 0, 255), 1);
            CvInvoke.Line(src_image_color, new Point(BeginX, BeginY), new Point(BeginX + XLength, BeginY), new MCvScalar(0, 0, 255), 1);
            CvInvoke.Line(src_image_color, new Point(BeginX, BeginY + YLength), new Point(BeginX + XLength, BeginY + YLength), new MCvScalar(0, 0, 255), 1);
            return src_image_color;
        }
        public static Mat DrawOverride(Mat srcMat, int BeginX, int BeginY, string Type)
        {
            // Each known Type loads its mask picture from the working directory and pastes it at
            // (BeginX, BeginY). Any other Type throws.
            if (Type == "TH")
            {
                Mat mask1 = CvInvoke.Imread("mask_TH.jpg", LoadImageType.Color);
                // This Mat is a view into srcMat, so copying into it changes srcMat itself. The
                // rectangle must lie inside srcMat.
                Mat regionOfImage1 = new Mat(srcMat, new Rectangle(BeginX, BeginY, mask1.Width, mask1.Height));
                Mat mask_gray1 = CvInvoke.Imread("mask_TH.jpg", LoadImageType.Grayscale);
                // Copies the colour mask only where the grayscale copy of the same file is
                // nonzero, so black pixels in the mask leave the original image visible.
                mask1.CopyTo(regionOfImage1, mask_gray1);
                return srcMat;
            }
            if (Type=="TEM4")
            {
                Mat mask2 = CvInvoke.Imread("mask_TEM4.jpg", LoadImageType.Color);
                Mat regionOfImage2 = new Mat(srcMat, new Rectangle(BeginX, BeginY, mask2.Width, mask2.Height));
                Mat mask_gray2 = CvInvoke.Imread("mask_TEM4.jpg", LoadImageType.Grayscale);
                mask2.CopyTo(regionOfImage2, mask_gray2);
                return srcMat;
            }
            if (Type=="TEM8")
            {
                Mat mask3 = CvInvoke.Imread("mask_TEM8.jpg", LoadImageType.Color);
                Mat regionOfImage3 = new Mat(srcMat, new Rectangle(BeginX, BeginY, mask3.Width, mask3.Height));
                Mat mask_gray3 = CvInvoke.Imread("mask_TEM8.jpg", LoadImageType.Grayscale);
                mask3.CopyTo(regionOfImage3, mask_gray3);
                return srcMat;
            }
            throw new Exception("作文头部遮盖异常：非四六级专四专八图片。");
        }
        public static Mat DrawCircle(Mat img, Point center, int radius)
        {
            Mat src_image = img;
            Mat src_image_color = new Mat();
            if (src_image.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(src_image, src_image_color, ColorConversion.Gray2Bgr);
            }
            else
            {
                src_image_color = src_image;
            }
            // Red outline 2 pixels thick. A colour input is drawn on in place.
            CvInvoke.Circle(src_image_color, center, radius, new MCvScalar(0, 0, 255), 2);
            return src_image_color;
        }
        /// <summary>
        /// 根据轮廓绘图
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="contours"></param>
        /// <returns></returns>
        public static Mat DrawContours(Mat mat, VectorOfVectorOfPoint contours)
        {
            Mat dst = new Mat();
            if (mat.NumberOfChannels == 1)
            {
                CvInvoke.CvtColor(mat, dst, ColorConversion.Gray2Bgr);
            }
            else
            {
                dst = mat;
            }
            // Index -1 draws every contour in the vector, in blue, 2 pixels thick.
            CvInvoke.DrawContours(dst, contours, -1, new MCvScalar(255, 0, 0), 2);
            return dst;
        }
        #endregion
        #region 格式转换

        /// <summary>
        /// 函数作用：将int类型的数据转换为string
        /// </summary>
        /// <param name="arr">要转换的整型数组</param>
        /// <returns></returns>
        public static string GetStringOfIntArray(int[] arr)
        {
            string ret = "";
            foreach (var item in arr)
            {
                // Columns with no answer (-1) are dropped. [2,-1,0] becomes "20", so the position
                // of a blank column is lost.
                if (item != -1)
                {
                    ret += item.ToString();
                }
            }
            return ret;
        }
        /// <summary>
        /// Maps each index to the letter at that position in letters, keeping blanks as empty
        /// strings. With "ABCD", [2,-1,0] gives ["C","","A"]. An index past the end of letters
        /// throws.
        /// </summary>
        public static List<string> GetStringOfIntArray(int[] arr, string letters = "ABCD")
        {

            List<string> ret = new List<string>();

            char[] c = letters.ToCharArray();
            foreach (var item in arr)
            {
                if (item == -1)
                {
                    ret.Add("");
                }
                else
                {
                    ret.Add(c[item].ToString());
                }

            }
            return ret;
        }
        /// <summary>
        /// 函数作用：将评分作文中的int类型的数据转换为string
        /// </summary>
        /// <param name="arr">要转换的整型数组</param>
        /// <returns></returns>
        public static decimal GetStringOfIntArray_Appraise(int[] arr, decimal[] ValueArr)
        {
            decimal ret = 0;
            // An empty selection returns -2, which callers can tell apart from a real total of
            // zero.
            if (arr.Length == 0)
            {
                return -2;
            }
            else
            {
                foreach (var item in arr)
                {
                    // Adds the value of each selected column. For arr [0,2] and ValueArr [1,2,3],
                    // the result is 4.
                    ret += ValueArr[item];
                }
                return ret;
            }
        }
        #endregion
        #region 高级算法
        /// <summary>
        /// 获取较大值
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static int GetMaxValueOfArray(int[] arr)
        {
            // Sorting a copy leaves the caller's array in its original order. The array must not
            // be empty.
            int[] new_arr = new int[arr.Length];
            Array.Copy(arr, new_arr, arr.Length);
            Array.Sort(new_arr);
            return new_arr[arr.Length - 1];
        }
        /// <summary>
        /// 判断卡片方向
        /// </summary>
        /// <param name="max_contour1">左上角轮廓（准考证号区域的预处理）</param>
        /// <param name="max_contour2">右上角轮廓（客观题区域的预处理）</param>
        /// <param name="max_contour3">右下角轮廓（主观题区域的预处理）</param>
        /// <returns>返回整型</returns>
        public static int GetOrientations(VectorOfVectorOfPoint max_contour1, VectorOfVectorOfPoint max_contour2, VectorOfVectorOfPoint max_contour3)
        {
            // Only the centroid of the first contour in each vector is used.
            Point gravity1 = GetGravityOfContours(max_contour1)[0];
            Point gravity2 = GetGravityOfContours(max_contour2)[0];
            Point gravity3 = GetGravityOfContours(max_contour3)[0];
            // Checks run in order and the first match wins. If the first centroid is right of both
            // others the result is 270. If it is above both it is 180. If it is left of both it is
            // 90. Otherwise it is 0.
            if (gravity1.X > gravity2.X && gravity1.X > gravity3.X)
            {
                return 270;
            }
            else if (gravity1.Y < gravity2.Y && gravity1.Y < gravity3.Y)
            {
                return 180;
            }
            else if (gravity1.X < gravity2.X && gravity1.X < gravity3.X)
            {
                return 90;
            }
            else
            {
                return 0;
            }
        }
        public static Mat RotateImage(Mat src, double degree)
        {
            double angle = degree * Math.PI / 180;
            double sinAngle = Math.Sin(angle);// 弧度值
            double cosAngle = Math.Cos(angle);
            int srcWidth = src.Width;
            int srcHeight = src.Height;
            // Bounding size of the rotated image. A 400×300 image turned 90 degrees gives 300×400,
            // because sin is 1 and cos is about 0.
            int dstWidth = Convert.ToInt32((srcHeight * Math.Abs(sinAngle) + srcWidth * Math.Abs(cosAngle)));
            int dstHeight = Convert.ToInt32((srcWidth * Math.Abs(sinAngle) + srcHeight * Math.Abs(cosAngle)));


            Matrix<float> matrix = new Matrix<float>(2, 3);
            // Rotates about the image centre; srcWidth / 2 is integer division before it becomes a
            // float.
            CvInvoke.GetRotationMatrix2D(new PointF(srcWidth / 2, srcHeight / 2), degree, 1,
                matrix);// 画一个进行图像旋转的仿射变换。
            // Shifts the result so the rotated image is centred in the larger canvas. For 400×300
            // at 90 degrees, x moves by (300-400)/2 = -50 and y by +50. Integer division drops any
            // half pixel.
            matrix[0, 2] += (dstWidth - srcWidth) / 2;  //重点在这：旋转之后一定要平移，基于Emgu.CV矩阵中的float类型是只读的，
            matrix[1, 2] += (dstHeight - srcHeight) / 2;//向右或向左平移（dstWidth - srcWidth）/ 2；向上或者下（dstHeight - srcHeight）/ 2；

            Mat dst_image = new Mat();
            // Nearest-neighbour sampling keeps pixel values unblended. Uncovered corners are
            // filled with the constant border value.
            CvInvoke.WarpAffine(src, dst_image, matrix, new Size(dstWidth, dstHeight), Inter.Nearest,
                Warp.Default, BorderType.Constant);// 仿射变换，当然代码比较长，但这才是真正的旋转代码

            return dst_image;
        }
        #endregion
        #region 通用方法
        /// <summary>
        /// 获取轮廓的重心
        /// </summary>
        /// <param name="selected_contours"></param>
        /// <returns></returns>
        public static Point[] GetGravityOfContours(VectorOfVectorOfPoint selected_contours)
        {
            int num = selected_contours.Size;
            double[] area = new double[num];
            double[] m01 = new double[num];
            double[] m10 = new double[num];
            Point[] gravity = new Point[num];
            MCvMoments[] mu = new MCvMoments[num];
            for (int i = 0; i < num; i++)
            {
                VectorOfPoint p = selected_contours[i];
                // The centroid is the ratio of the first-order moments to the area, M10/M00 and
                // M01/M00.
                mu[i] = CvInvoke.Moments(p);
                area[i] = mu[i].M00;
                m01[i] = mu[i].M01;
                m10[i] = mu[i].M10;

                // Convert.ToInt32 rounds half to even. A contour with zero area gives NaN or
                // infinity here, and the conversion then throws.
                int x = Convert.ToInt32(m10[i] / area[i]);
                int y = Convert.ToInt32(m01[i] / area[i]);
                gravity[i] = new Point(x, y);
            }
            return gravity;
        }
        /// <summary>
        /// 截取某块区域
        /// </summary>
        /// <param name="src">原始图片</param>
        /// <param name="BeginX">截取的原点X</param>
        /// <param name="BeginY">截取的原点Y</param>
        /// <param name="rectX"></param>
        /// <param name="rectY"></param>
        /// <returns></returns>
        public static Mat CutImage(Mat src, int BeginX, int BeginY, int rectX, int rectY)
        {
            // rectX and rectY are the width and height of the cut, not a corner. The returned Mat
            // shares its pixels with src, so drawing on it changes src.
            Rectangle rect = new Rectangle(BeginX, BeginY, rectX, rectY);
            return new Mat(src, rect);
        }
        #endregion
    }
}

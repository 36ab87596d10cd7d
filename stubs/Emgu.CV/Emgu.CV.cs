// Stand-in for Emgu CV (not served by the NuGet registry here): only the types and members that GaldeRo
// calls, each handing on to OpenCvSharp4. Enum members keep OpenCV's numbers so that flags combine.
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// 输出数组标记
    /// </summary>
    public interface IOutputArray
    {
    }

    /// <summary>
    /// 图像矩阵，包装 OpenCvSharp.Mat
    /// </summary>
    public class Mat : IOutputArray, IDisposable
    {
        internal Cv.Mat M;

        public Mat()
        {
            M = new Cv.Mat();
        }

        internal Mat(Cv.Mat m)
        {
            M = m;
        }

        /// <summary>
        /// 与原图共享像素的区域视图
        /// </summary>
        public Mat(Mat mat, Rectangle roi)
        {
            M = new Cv.Mat(mat.M, new Cv.Rect(roi.X, roi.Y, roi.Width, roi.Height));
        }

        public Mat(int rows, int cols, DepthType type, int channels)
        {
            M = new Cv.Mat(rows, cols, Cv.MatType.MakeType((int)type, channels));
        }

        public int Width => M.Cols;

        public int Height => M.Rows;

        public int NumberOfChannels => M.Channels();

        /// <summary>
        /// 释放原生内存
        /// </summary>
        public void Dispose()
        {
            M.Dispose();
        }

        /// <summary>
        /// 按行排列的像素字节
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                Cv.Mat c = M.IsContinuous() ? M : M.Clone();
                byte[] data = new byte[c.Total() * c.ElemSize()];
                Marshal.Copy(c.Data, data, 0, data.Length);
                return data;
            }
        }

        public void CopyTo(Mat dst, Mat mask = null)
        {
            if (mask == null)
            {
                M.CopyTo(dst.M);
            }
            else
            {
                M.CopyTo(dst.M, mask.M);
            }
        }

        public void SetTo(MCvScalar value)
        {
            M.SetTo(value.ToScalar());
        }
    }

    /// <summary>
    /// 浮点矩阵
    /// </summary>
    public class Matrix<TDepth> : IOutputArray where TDepth : unmanaged
    {
        internal Cv.Mat M;

        public Matrix(int rows, int cols)
        {
            // Every Matrix here is single-channel 32-bit float whatever TDepth is, and the indexer
            // reads and writes it as TDepth. Emgu CV instead takes the matrix depth from TDepth.
            M = new Cv.Mat(rows, cols, Cv.MatType.CV_32FC1, Cv.Scalar.All(0));
        }

        public TDepth this[int row, int col]
        {
            get { return M.At<TDepth>(row, col); }
            set { M.Set(row, col, value); }
        }
    }

    /// <summary>
    /// 标量数组
    /// </summary>
    public class ScalarArray
    {
        internal Cv.Scalar S;

        public ScalarArray(MCvScalar scalar)
        {
            S = scalar.ToScalar();
        }
    }

    /// <summary>
    /// OpenCV 函数入口
    /// </summary>
    public static class CvInvoke
    {
        private static readonly System.Collections.Generic.HashSet<string> windows = new System.Collections.Generic.HashSet<string>();

        private static Cv.Point P(Point p) => new Cv.Point(p.X, p.Y);

        private static Cv.Size S(Size s) => new Cv.Size(s.Width, s.Height);

        private static Cv.Point2f[] P(PointF[] pts) => pts.Select(p => new Cv.Point2f(p.X, p.Y)).ToArray();

        public static Mat Imread(string filename, LoadImageType loadType = LoadImageType.Color)
        {
            return new Mat(Cv.Cv2.ImRead(filename, (Cv.ImreadModes)(int)loadType));
        }

        public static bool Imwrite(string filename, Mat image)
        {
            return Cv.Cv2.ImWrite(filename, image.M);
        }

        public static void Imshow(string name, Mat image)
        {
            Cv.Cv2.ImShow(name, image.M);
            windows.Add(name);
        }

        /// <summary>
        /// 没有打开的窗口时立即返回 -1
        /// </summary>
        public static int WaitKey(int delay = 0)
        {
            // Windows the user closed report a negative property and are dropped, so once none are
            // left no OpenCV wait happens. Emgu CV's WaitKey passes straight to OpenCV's waitKey.
            windows.RemoveWhere(o => Cv.Cv2.GetWindowProperty(o, Cv.WindowPropertyFlags.AutoSize) < 0);
            return windows.Count > 0 ? Cv.Cv2.WaitKey(delay) : -1;
        }

        public static void CvtColor(Mat src, Mat dst, ColorConversion code, int dstCn = 0)
        {
            Cv.Cv2.CvtColor(src.M, dst.M, (Cv.ColorConversionCodes)(int)code, dstCn);
        }

        public static void Resize(Mat src, Mat dst, Size dsize, double fx = 0, double fy = 0, Inter interpolation = Inter.Linear)
        {
            Cv.Cv2.Resize(src.M, dst.M, S(dsize), fx, fy, (Cv.InterpolationFlags)(int)interpolation);
        }

        public static double Threshold(Mat src, Mat dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            return Cv.Cv2.Threshold(src.M, dst.M, threshold, maxValue, (Cv.ThresholdTypes)(int)thresholdType);
        }

        public static Mat GetStructuringElement(ElementShape shape, Size ksize, Point anchor)
        {
            return new Mat(Cv.Cv2.GetStructuringElement((Cv.MorphShapes)(int)shape, S(ksize), P(anchor)));
        }

        public static void MorphologyEx(Mat src, Mat dst, MorphOp operation, Mat kernel, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Cv.Cv2.MorphologyEx(src.M, dst.M, (Cv.MorphTypes)(int)operation, kernel.M, P(anchor), iterations, (Cv.BorderTypes)(int)borderType, borderValue.ToScalar());
        }

        public static void Dilate(Mat src, Mat dst, Mat element, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Cv.Cv2.Dilate(src.M, dst.M, element.M, P(anchor), iterations, (Cv.BorderTypes)(int)borderType, borderValue.ToScalar());
        }

        public static void Erode(Mat src, Mat dst, Mat element, Point anchor, int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Cv.Cv2.Erode(src.M, dst.M, element.M, P(anchor), iterations, (Cv.BorderTypes)(int)borderType, borderValue.ToScalar());
        }

        public static void AddWeighted(Mat src1, double alpha, Mat src2, double beta, double gamma, Mat dst, DepthType dtype = DepthType.Default)
        {
            Cv.Cv2.AddWeighted(src1.M, alpha, src2.M, beta, gamma, dst.M, (int)dtype);
        }

        public static void Canny(Mat image, Mat edges, double threshold1, double threshold2)
        {
            Cv.Cv2.Canny(image.M, edges.M, threshold1, threshold2);
        }

        /// <summary>
        /// 查找轮廓，hierarchy 可为 null 或任意向量（不回填）
        /// </summary>
        public static void FindContours(Mat image, VectorOfVectorOfPoint contours, IOutputArray hierarchy, RetrType mode, ChainApproxMethod method, Point offset = default)
        {
            Cv.Cv2.FindContours(image.M, out Cv.Point[][] found, out _, (Cv.RetrievalModes)(int)mode, (Cv.ContourApproximationModes)(int)method, P(offset));
            contours.Clear();
            foreach (Cv.Point[] c in found)
            {
                contours.Push(new VectorOfPoint(c));
            }
        }

        public static double ContourArea(VectorOfPoint contour, bool oriented = false)
        {
            return Cv.Cv2.ContourArea(contour.Points, oriented);
        }

        public static double ArcLength(VectorOfPoint curve, bool isClosed)
        {
            return Cv.Cv2.ArcLength(curve.Points, isClosed);
        }

        public static void ApproxPolyDP(VectorOfPoint curve, VectorOfPoint approxCurve, double epsilon, bool closed)
        {
            approxCurve.Points = Cv.Cv2.ApproxPolyDP(curve.Points, epsilon, closed);
        }

        public static Rectangle BoundingRectangle(VectorOfPoint points)
        {
            Cv.Rect r = Cv.Cv2.BoundingRect(points.Points);
            return new Rectangle(r.X, r.Y, r.Width, r.Height);
        }

        public static int CountNonZero(Mat arr)
        {
            return Cv.Cv2.CountNonZero(arr.M);
        }

        public static MCvMoments Moments(VectorOfPoint arr, bool binaryImage = false)
        {
            Cv.Moments m = Cv.Cv2.Moments(arr.Points, binaryImage);
            // Only M00, M01 and M10 are filled because this MCvMoments holds no others. Emgu CV's
            // MCvMoments carries all spatial and central moments.
            return new MCvMoments { M00 = m.M00, M01 = m.M01, M10 = m.M10 };
        }

        public static void DrawContours(Mat image, VectorOfVectorOfPoint contours, int contourIdx, MCvScalar color, int thickness = 1)
        {
            Cv.Cv2.DrawContours(image.M, contours.Contours.Select(c => c.Points), contourIdx, color.ToScalar(), thickness);
        }

        public static void Line(Mat img, Point pt1, Point pt2, MCvScalar color, int thickness = 1)
        {
            Cv.Cv2.Line(img.M, P(pt1), P(pt2), color.ToScalar(), thickness);
        }

        public static void Circle(Mat img, Point center, int radius, MCvScalar color, int thickness = 1)
        {
            Cv.Cv2.Circle(img.M, P(center), radius, color.ToScalar(), thickness);
        }

        public static void InRange(Mat src, ScalarArray lower, ScalarArray upper, Mat dst)
        {
            Cv.Cv2.InRange(src.M, lower.S, upper.S, dst.M);
        }

        public static void MedianBlur(Mat src, Mat dst, int ksize)
        {
            Cv.Cv2.MedianBlur(src.M, dst.M, ksize);
        }

        public static Mat GetPerspectiveTransform(PointF[] src, PointF[] dest)
        {
            return new Mat(Cv.Cv2.GetPerspectiveTransform(P(src), P(dest)));
        }

        public static void WarpPerspective(Mat src, Mat dst, Mat mapMatrix, Size dsize, Inter interpolationType, Warp warpType, BorderType borderMode, MCvScalar borderValue)
        {
            Cv.Cv2.WarpPerspective(src.M, dst.M, mapMatrix.M, S(dsize), (Cv.InterpolationFlags)((int)interpolationType | (int)warpType), (Cv.BorderTypes)(int)borderMode, borderValue.ToScalar());
        }

        public static void GetRotationMatrix2D(PointF center, double angle, double scale, Matrix<float> mapMatrix)
        {
            Cv.Cv2.GetRotationMatrix2D(new Cv.Point2f(center.X, center.Y), angle, scale).ConvertTo(mapMatrix.M, Cv.MatType.CV_32FC1);
        }

        public static void WarpAffine(Mat src, Mat dst, Matrix<float> mapMatrix, Size dsize, Inter interpMethod, Warp warpMethod, BorderType borderMode, MCvScalar borderValue = default)
        {
            Cv.Cv2.WarpAffine(src.M, dst.M, mapMatrix.M, S(dsize), (Cv.InterpolationFlags)((int)interpMethod | (int)warpMethod), (Cv.BorderTypes)(int)borderMode, borderValue.ToScalar());
        }

        public static void Transpose(Mat src, Mat dst)
        {
            Cv.Cv2.Transpose(src.M, dst.M);
        }

        public static void Flip(Mat src, Mat dst, FlipType flipType)
        {
            Cv.Cv2.Flip(src.M, dst.M, (Cv.FlipMode)(int)flipType);
        }
    }
}

namespace Emgu.CV.Structure
{
    /// <summary>
    /// 四元标量
    /// </summary>
    public struct MCvScalar
    {
        public double V0, V1, V2, V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }

        internal Cv.Scalar ToScalar() => new Cv.Scalar(V0, V1, V2, V3);
    }

    /// <summary>
    /// 轮廓矩
    /// </summary>
    public struct MCvMoments
    {
        public double M00, M01, M10;
    }
}

namespace Emgu.CV.Util
{
    /// <summary>
    /// 点向量
    /// </summary>
    public class VectorOfPoint
    {
        internal Cv.Point[] Points = new Cv.Point[0];

        public VectorOfPoint()
        {
        }

        internal VectorOfPoint(Cv.Point[] points)
        {
            Points = points;
        }

        public int Size => Points.Length;

        public Point[] ToArray() => Points.Select(p => new Point(p.X, p.Y)).ToArray();
    }

    /// <summary>
    /// 轮廓向量
    /// </summary>
    public class VectorOfVectorOfPoint
    {
        internal System.Collections.Generic.List<VectorOfPoint> Contours = new System.Collections.Generic.List<VectorOfPoint>();

        public int Size => Contours.Count;

        public VectorOfPoint this[int index] => Contours[index];

        public void Push(VectorOfPoint value) => Contours.Add(value);

        internal void Clear() => Contours.Clear();
    }

    /// <summary>
    /// 矩形向量
    /// </summary>
    public class VectorOfRect : IOutputArray
    {
    }
}

namespace Emgu.CV.CvEnum
{
    public enum LoadImageType { Unchanged = -1, Grayscale = 0, Color = 1 }

    public enum ColorConversion { Bgr2Gray = 6, Gray2Bgr = 8, Bgr2Hsv = 40 }

    [Flags]
    public enum ThresholdType { BinaryInv = 1, ToZero = 3, Otsu = 8 }

    public enum ElementShape { Rectangle = 0, Cross = 1 }

    public enum MorphOp { Dilate = 1, Blackhat = 6 }

    public enum BorderType { Constant = 0, Reflect101 = 4, Default = 4 }

    public enum Inter { Nearest = 0, Linear = 1, Cubic = 2 }

    public enum Warp { Default = 0 }

    public enum RetrType { External = 0, List = 1 }

    public enum ChainApproxMethod { ChainApproxNone = 1, ChainApproxSimple = 2 }

    public enum DepthType { Default = -1, Cv8U = 0 }

    public enum FlipType { Horizontal = 1 }
}

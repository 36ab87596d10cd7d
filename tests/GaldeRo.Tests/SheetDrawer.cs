/*
 * Draws synthetic answer pages and scans at the positions of the loaded layout model, for both the
 * recognition and the end-to-end tests. Page composes a 1200x1700 page from the other helpers:
 * header marks, student number, optional QR code, objective bubbles from Bubbles, red score cells
 * and text, each scaled from the coordinates the library reads them in back to page pixels. ScanA4
 * and ScanA3 then place one or two pages on a white canvas with a 60-pixel margin and 40-pixel
 * corner marks. All drawing is black or red filled boxes on white 3-channel BGR images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldeRo.Model.Input;
using GaldeRo.Utils;
using OpenCvSharp;
using ZXing;
using ZXing.QrCode;

namespace GaldeRo.Tests
{
    /// <summary>
    /// Draws answer sheets at the positions of LayoutConfig.json: pages in page coordinates (1200x1700),
    /// then scans with corner marks and a margin.
    /// </summary>
    public static class SheetDrawer
    {
        /// <summary>
        /// White border around a scan's page area; scans are the page size plus twice this.
        /// </summary>
        public const int Margin = 60;
        /// <summary>
        /// Side of the square corner and middle marks, in pixels.
        /// </summary>
        public const int Mark = 40;
        /// <summary>
        /// Top of the answer area in page coordinates; the student number is drawn 256 above it, at
        /// y 76.
        /// </summary>
        public const int AnswerTop = 332;
        public static readonly Scalar Black = Scalar.All(0);
        /// <summary>
        /// BGR order, so this is mostly red with some green.
        /// </summary>
        public static readonly Scalar Red = new Scalar(60, 0, 255);

        /// <summary>
        /// The layout model that positions are read from; the library reads the same model.
        /// </summary>
        private static LayoutConfig L => InitJsonConfig.model;

        /// <summary>
        /// White, 3-channel 8-bit image; note the width comes before the height here, unlike the
        /// Mat constructor.
        /// </summary>
        public static Mat Blank(int width = 1200, int height = 1700) => new Mat(height, width, MatType.CV_8UC3, Scalar.All(255));

        public static void Box(Mat img, double x, double y, double w, double h, Scalar color)
        {
            // Coordinates are rounded to whole pixels and thickness -1 fills the rectangle.
            Cv2.Rectangle(img, new Rect((int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(w), (int)Math.Round(h)), color, -1);
        }

        /// <summary>
        /// A page: header (rotation bar, page mark, student number, name/class boxes, QR code) and its answers;
        /// texts are written with their baseline at Y in subjective-area coordinates.
        /// </summary>
        public static Mat Page(int page, string qrCode, string studentId, AnswerFeature paper = null, Dictionary<string, string> answers = null, int[] scoreCells = null, params (string Text, int Y)[] texts)
        {
            Mat img = Blank();
            Box(img, 70, 12, 100, 15, Black);
            var p = L.PageIndexAreaConfig;
            // Fills the page mark in cell page-1 of the page-index column, inset 6 on each side
            // and 11 from the cell's top.
            Box(img, p.PageIndex_X + 6, p.PageIndex_Y + p.PageIndex_BarY * (page - 1) + 11, p.PageIndex_BarX - 12, 20, Black);
            StudentNumber(img, L.StuIDAreaConfig_A4.Stu_X, AnswerTop - 256, studentId);
            Cv2.Rectangle(img, new Rect(638, 44, 224, 50), Scalar.All(150), 1);
            Cv2.Rectangle(img, new Rect(902, 44, 224, 50), Scalar.All(150), 1);
            if (qrCode != null)
            {
                QRCode(img, L.QRCodeAreaConfig.QRCode_X_A4, L.QRCodeAreaConfig.QRCode_Y_A4, L.QRCodeAreaConfig.QRCode_XLength, qrCode);
            }
            Objective objective = paper?.Objectives.FirstOrDefault(o => o.PageIndex == page);
            int subTop = AnswerTop;
            // Default vertical scale from subjective-area coordinates (1120 high) to page pixels,
            // used when page 1 has no objective area or the page is not 1.
            double subScaleY = 1120.0 / (L.AnswerAreaConfig_A4.Answer_YLength + 10);
            if (objective != null && page == 1)
            {
                // Heights below 1 get 0.002 added: for 0.4 the objective area is
                // (int)(Answer_YLength * 0.402) page pixels high.
                decimal height = objective.Height < 1 ? objective.Height + 0.002m : objective.Height;
                int objHeight = (int)(L.AnswerAreaConfig_A4.Answer_YLength * height);
                // s converts objective-area coordinates to page pixels: (int)(1568 * 0.402) = 630
                // area pixels over the page height; the same s divides both x and y.
                double s = (int)(1568 * height) / (double)objHeight;
                foreach (var bubble in Bubbles(objective, answers ?? new Dictionary<string, string>()))
                {
                    Box(img, 60 + bubble.X / s, AnswerTop + bubble.Y / s, 30 / s, 20 / s, Black);
                }
                // Subjective content, score cells and texts start right below the objective area.
                subTop += objHeight;
                Subjective subjective = paper.Subjectives.FirstOrDefault(o => o.PageIndex == page);
                if (subjective != null)
                {
                    // For a subjective area of height h, the scale is (int)(1120 * h) over
                    // (int)(Answer_YLength * h) + 10.
                    subScaleY = (int)(1120 * subjective.Height) / (double)((int)(L.AnswerAreaConfig_A4.Answer_YLength * subjective.Height) + 10);
                }
            }
            // Horizontal scale from the 876-wide subjective area to page pixels.
            double subScaleX = 876.0 / L.AnswerAreaConfig_A4.Answer_XLength;
            foreach (int cell in scoreCells ?? new int[0])
            {
                // A cell's box is 23x22 at area x 6 + 63 + 43 * cell + 10 and y 49; cell 2 gives x
                // 165, then divided by the scales and offset by 60 and subTop.
                Box(img, 60 + (6 + 63 + 43 * cell + 10) / subScaleX, subTop + 49 / subScaleY, 23 / subScaleX, 22 / subScaleY, Red);
            }
            foreach (var text in texts)
            {
                // Text is written at page x 200, with its baseline at Y converted from
                // subjective-area coordinates.
                Cv2.PutText(img, text.Text, new Point(200, subTop + (int)(text.Y / subScaleY)), HersheyFonts.HersheyDuplex, 1.6, Black, 3);
            }
            return img;
        }

        /// <summary>
        /// Fills a box given in the coordinates of an area that the library cuts out of the page and resizes to crop.
        /// </summary>
        public static void Fill(Mat page, Rect area, Size crop, double x, double y, double w, double h)
        {
            // sx and sy map from the resized crop back to the area's page pixels: a 600-wide area
            // resized to 300 doubles every x and width.
            double sx = area.Width / (double)crop.Width, sy = area.Height / (double)crop.Height;
            Box(page, area.X + x * sx, area.Y + y * sy, w * sx, h * sy, Black);
        }

        /// <summary>
        /// Student number bubbles: one column a character, the digit's row filled; a space leaves the column empty.
        /// </summary>
        public static void StudentNumber(Mat img, int x, int y, string studentId)
        {
            var c = L.StudentIDConfig;
            for (int i = 0; i < studentId.Length; i++)
            {
                // Non-digits leave their column empty.
                if (char.IsDigit(studentId[i]))
                {
                    // Columns step by BarY and digit rows by BarX, as the layout names them; digit
                    // 7 fills the row 7 * BarX below StartY.
                    Box(img, x + c.StartX + c.BarY * i + 11, y + c.StartY + c.BarX * (studentId[i] - '0') + 5, 20, 14, Black);
                }
            }
        }

        public static void QRCode(Mat img, int x, int y, int size, string text)
        {
            // The encoder fits the code into a size-by-size matrix; each set module becomes one
            // black pixel.
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, size, size);
            for (int j = 0; j < matrix.Height; j++)
            {
                for (int i = 0; i < matrix.Width; i++)
                {
                    if (matrix[i, j])
                    {
                        // Set takes row then column, so j is added to y and i to x.
                        img.Set(y + j, x + i, new Vec3b(0, 0, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Bubble positions (30x20) in objective-area coordinates (1368 wide) for the filled answers.
        /// </summary>
        public static List<Point> Bubbles(Objective objective, Dictionary<string, string> answers)
        {
            var list = new List<Point>();
            // Vertical and horizontal objectives use separate layout sections.
            var c = objective.IsVertical ? L.ObjectiveQuestion_Vertical : L.ObjectiveQuestion_Horizontal;
            int y = c.StartY;
            for (int line = 1; line <= objective.Content.LineCount; line++)
            {
                int x = c.StartX;
                var features = objective.Content.LineFeatures.Where(o => o.Line == line).OrderBy(o => o.Column).ToList();
                foreach (var feature in features)
                {
                    for (int group = 0; group < feature.Texts.Count; group++)
                    {
                        string[] questions = feature.Texts[group].Split('|');
                        for (int q = 0; q < questions.Length; q++)
                        {
                            // Questions that are missing or answered "" get no bubble.
                            if (answers.TryGetValue(questions[q], out string letter) && letter != "")
                            {
                                // Only the first letter counts: "A" is option 0, "C" is option 2.
                                int option = letter[0] - 'A';
                                list.Add(objective.IsVertical
                                    ? new Point(c.StartX + (c.BarY * 5 + c.EachColumn) * group + c.BarY * q + 10, y + c.BarX * option + 8)
                                    : new Point(x + c.BarX * option + 10, y + c.BarY * q + 8));
                            }
                        }
                    }
                    // The next column starts after this one's sublines of options plus the gap
                    // between columns.
                    x += feature.Sublines * c.BarX + c.EachColumn;
                }
                // Vertical lines are as tall as the first feature's options; horizontal lines hold
                // five question rows; both add LineSpace.
                y += objective.IsVertical ? c.BarX * features[0].Sublines + c.LineSpace : c.BarY * 5 + c.LineSpace;
            }
            // Points are top-left corners of 30x20 bubbles, offset 10 and 8 into their cells.
            return list;
        }

        /// <summary>
        /// An A4 scan: the page with corner marks whose top-left corners are the page's corners.
        /// </summary>
        public static Mat ScanA4(Mat page)
        {
            // The canvas is 1320x1820, and width 1200 passed to CornerMarks puts the marks at the
            // page's corners.
            Mat scan = Blank(1200 + 2 * Margin, 1700 + 2 * Margin);
            page.CopyTo(new Mat(scan, new Rect(Margin, Margin, 1200, 1700)));
            CornerMarks(scan, 2400 / 2);
            return scan;
        }

        /// <summary>
        /// An A3 scan: odd page left, even page right, the two middle marks at the top between them.
        /// </summary>
        public static Mat ScanA3(Mat left, Mat right)
        {
            Mat scan = Blank(2400 + 2 * Margin, 1700 + 2 * Margin);
            // Both pages are shrunk to 1170 wide, leaving a 60-pixel gap between x 1170 and 1230
            // for the middle marks.
            Cv2.Resize(left, new Mat(scan, new Rect(Margin, Margin, 1170, 1700)), new Size(1170, 1700), 0, 0, InterpolationFlags.Area);
            Cv2.Resize(right, new Mat(scan, new Rect(Margin + 1230, Margin, 1170, 1700)), new Size(1170, 1700), 0, 0, InterpolationFlags.Area);
            Box(scan, Margin + 1170, Margin, Mark, Mark, Black);
            Box(scan, Margin + 1230, Margin, Mark, Mark, Black);
            // Outer corners span the full 2400 width of the two pages.
            CornerMarks(scan, 2400);
            return scan;
        }

        private static void CornerMarks(Mat scan, int width)
        {
            // Each mark's top-left sits on a corner, so the right and bottom marks extend 40
            // pixels into the 60-pixel margin.
            foreach (var corner in new[] { new Point(0, 0), new Point(width - 1, 0), new Point(0, 1699), new Point(width - 1, 1699) })
            {
                Box(scan, Margin + corner.X, Margin + corner.Y, Mark, Mark, Black);
            }
        }
    }
}

/*
 * Unit tests for the single recognition steps (page mark, student number, objective bubbles,
 * red-ink score bar, correction rows, A3 cut, temp file naming and the frame helpers), each fed an
 * image drawn with SheetDrawer at the positions of the loaded layout. Images are drawn with
 * OpenCvSharp and handed to the library as Emgu mats through a PNG round trip in ToEmgu. The
 * assembly-wide attribute below turns off parallel test runs, since the tests share static state
 * such as ImageSelect.dic, ImageUpload.QuestionScore and the settings file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldeRo.Main;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using OpenCvSharp;
using Xunit;
using EmguMat = Emgu.CV.Mat;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GaldeRo.Tests
{
    /// <summary>
    /// The recognition rules that reading a sheet rests on, on images drawn at the layout file's positions.
    /// </summary>
    public class RecognitionTests
    {
        /// <summary>
        /// Moves an image between the two OpenCV wrappers by writing a uniquely named PNG and
        /// reading it back as a 3-channel color image; the file is deleted once read.
        /// </summary>
        public static EmguMat ToEmgu(Mat img)
        {
            string path = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".png");
            Cv2.ImWrite(path, img);
            EmguMat mat = Emgu.CV.CvInvoke.Imread(path, Emgu.CV.CvEnum.LoadImageType.Color);
            File.Delete(path);
            return mat;
        }

        /// <summary>
        /// Builds an objective area of `lines` lines, each holding `groups` groups of five
        /// consecutive questions joined by '|'.
        /// </summary>
        public static Objective Objective(bool vertical, int lines, int groups = 2)
        {
            var content = new ObjectiveContent { LineCount = lines };
            int n = 1;
            for (int line = 1; line <= lines; line++)
            {
                var texts = Enumerable.Range(0, groups).Select(g => string.Join("|", Enumerable.Range(n + 5 * g, 5))).ToList();
                if (vertical)
                {
                    // Vertical layout keeps all groups of a line in one feature at column 1.
                    content.LineFeatures.Add(new ObjectiveLineFeature { Line = line, Column = 1, Sublines = 4, Texts = texts });
                }
                else
                {
                    // Horizontal layout splits each group into its own feature, one column per
                    // group.
                    content.LineFeatures.AddRange(texts.Select((t, g) => new ObjectiveLineFeature { Line = line, Column = g + 1, Sublines = 4, Texts = new List<string> { t } }));
                }
                n += 5 * groups;
            }
            return new Objective { PageIndex = 1, Height = 0.4m, IsVertical = vertical, Content = content };
        }

        [Fact]
        public void PageIndexIsTheCellOfTheMark()
        {
            // Positions come from the loaded layout model, the same one SheetDrawer draws with.
            var p = InitJsonConfig.model.PageIndexAreaConfig;
            foreach (int page in new[] { 1, 3 })
            {
                // a box printed in light red dropout ink in the second cell, and a stray mark centred on the column's right edge
                Mat drawn = SheetDrawer.Page(page, null, "123");
                // The page mark itself is drawn by Page in cell page-1; this light red box and the
                // dark mark spanning the column's edge in the sixth cell must not change the
                // result.
                SheetDrawer.Box(drawn, p.PageIndex_X + 3, p.PageIndex_Y + p.PageIndex_BarY + 6, 30, 30, new Scalar(170, 170, 255));
                SheetDrawer.Box(drawn, p.PageIndex_X + p.PageIndex_BarX - 11, p.PageIndex_Y + p.PageIndex_BarY * 5 + 11, 23, 20, SheetDrawer.Black);
                EmguMat img = ToEmgu(drawn);
                // Pages 1 and 3 are both checked so the result must come from the filled cell, not
                // a default.
                Assert.Equal(page.ToString(), AS_PageIndex.GetPageIndex(img, p.PageIndex_X, p.PageIndex_Y, p.PageIndex_BarX, p.PageIndex_BarY));
            }
        }

        [Fact]
        public void StudentNumberIsReadColumnByColumnSkippingEmptyOnes()
        {
            Mat area = SheetDrawer.Blank(463, 266);
            // The space at index 4 leaves the fifth column unfilled, so the expected number is the
            // eight digits without it.
            SheetDrawer.StudentNumber(area, 0, 0, "2024 0917");
            Assert.Equal("20240917", AS_StudentID.GetStudentID(ToEmgu(area)));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ObjectiveAnswersAreTheFilledOptions(bool vertical)
        {
            Objective objective = Objective(vertical, 2);
            var answers = new Dictionary<string, string> { ["1"] = "A", ["2"] = "D", ["7"] = "C", ["13"] = "B", ["20"] = "D" };
            // The objective area is 1368 wide and (int)(1568 * 0.4) = 627 high, the size Bubbles'
            // coordinates assume.
            Mat area = SheetDrawer.Blank(1368, (int)(1568 * objective.Height));
            foreach (var b in SheetDrawer.Bubbles(objective, answers))
            {
                SheetDrawer.Box(area, b.X, b.Y, 30, 20, SheetDrawer.Black);
            }
            // Process returns one entry for each of the 20 questions, answered or not.
            List<StuAnswer> result = AS_ObjectiveQuestion.Process(ToEmgu(area), objective, new List<StuAnswer>());
            Assert.Equal(20, result.Count);
            foreach (var a in result)
            {
                Assert.Equal(answers.GetValueOrDefault(a.Index, ""), a.Answer);
            }
        }

        [Fact]
        public void RedInkScoreIsTheSumOfTheMarkedCells()
        {
            Mat bar = SheetDrawer.Blank(852, 41);
            // A bar with no red mark yields -2.
            Assert.Equal(-2, Appraise.Appraise_Score(ToEmgu(bar)));
            foreach (int cell in new[] { 1, 11, 17 })
            {
                // Cells 1, 11 and 17 start at x 116, 556 and 814 (63 + 43 * cell + 10).
                SheetDrawer.Box(bar, 63 + 43 * cell + 10, 11, 23, 22, SheetDrawer.Red);
            }
            // 44.5 is the sum the library assigns to cells 1, 11 and 17 together.
            Assert.Equal(44.5m, Appraise.Appraise_Score(ToEmgu(bar)));
        }

        [Fact]
        public void CorrectionRowsAreCutAtTheirOwnMarks()
        {
            // two marks in the strip at x 730-765 of the answer, the lower one further left
            Mat answer = SheetDrawer.Blank(876, 300);
            SheetDrawer.Box(answer, 750, 45, 14, 14, SheetDrawer.Black);
            SheetDrawer.Box(answer, 736, 135, 14, 14, SheetDrawer.Black);
            SubjectiveDetails detail = Papers.Detail("41", 2, 3);
            // A correction question gives two crops, 41 and a follow-on row 42, as asserted below.
            detail.IsCorrectQues = true;
            var content = new SubjectiveContent { LineFeatures = new List<SubjectiveLineFeature> { new SubjectiveLineFeature { Details = new List<SubjectiveDetails> { detail } } } };
            // Called before Process, whose crops are then read from ImageUpload.QuestionScore.
            ImageUpload.Init();
            AS_SubjectiveQuestion.Process(ToEmgu(answer), content, "scan.png", "P-CORR", "1", "XH-CORR", "A", "A4");
            var markColumns = ImageUpload.QuestionScore.OrderBy(o => o.QuestionIndex).Select(o =>
            {
                byte[] bytes = o.Image.Bytes;
                // Finds each crop's leftmost column holding a dark pixel, checking the first byte
                // of each 3-byte pixel below 100; equal columns mean both rows were cut so their
                // own marks line up, though the marks sit at different x in the answer.
                return Enumerable.Range(0, o.Image.Width).First(x => Enumerable.Range(0, o.Image.Height).Any(y => bytes[(y * o.Image.Width + x) * 3] < 100));
            }).ToList();
            Assert.Equal(new[] { "41", "42" }, ImageUpload.QuestionScore.Select(o => o.QuestionIndex).OrderBy(o => o));
            Assert.Equal(markColumns[0], markColumns[1]);
        }

        [Fact]
        public void CutA3GivesTheOddPageLeftAndTheEvenPageRight()
        {
            Mat a3 = SheetDrawer.ScanA3(SheetDrawer.Page(1, null, "1"), SheetDrawer.Page(2, null, "1"));
            // Crops away the margin, leaving the 2400x1700 area between the corner marks' top-left
            // corners.
            Mat normalized = new Mat(a3, new Rect(SheetDrawer.Margin, SheetDrawer.Margin, 2400, 1700)).Clone();
            CutA3.Cut(ToEmgu(normalized), out EmguMat left, out EmguMat right);
            var p = InitJsonConfig.model.PageIndexAreaConfig;
            // The right half is 1200x1700, the size of one page.
            Assert.Equal((1200, 1700), (right.Width, right.Height));
            Assert.Equal("1", AS_PageIndex.GetPageIndex(left, p.PageIndex_X, p.PageIndex_Y, p.PageIndex_BarX, p.PageIndex_BarY));
            Assert.Equal("2", AS_PageIndex.GetPageIndex(right, p.PageIndex_X, p.PageIndex_Y, p.PageIndex_BarX, p.PageIndex_BarY));
        }

        [Fact]
        public void CopyFileGivesAChineseNameAnAsciiCopyAndRemembersTheSource()
        {
            string dir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // A name with non-ASCII characters and a space.
            string source = Path.Combine(dir, "张三 答题卡.jpg");
            File.WriteAllText(source, "scan");
            string copy = AS_TempFile.CopyFile(source, Path.Combine(dir, "temp"), true);
            Assert.True(File.Exists(copy));
            // The copy's file name uses ASCII characters only.
            Assert.True(Path.GetFileName(copy).All(c => c < 128));
            Assert.Equal(source, AS_TempFile.GetSourcePath(copy));
            Assert.Equal(copy, AS_TempFile.GetDestinationPath(source));
            string sameName = Path.Combine(dir, "b", "张三 答题卡.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(sameName));
            File.WriteAllText(sameName, "scan");
            // A second source with the same file name in another folder gets its own copy, which
            // maps back to that second source.
            Assert.Equal(sameName, AS_TempFile.GetSourcePath(AS_TempFile.CopyFile(sameName, Path.Combine(dir, "temp"), true)));
        }

        [Fact]
        public void FrameHelpersStraightenTurnAndOrientADrawnSheet()
        {
            Mat img = SheetDrawer.Blank(600, 500);
            // A dark quadrilateral about 380-410 wide and 340 high, so the straightened result
            // must fall in the ranges checked below.
            Cv2.FillConvexPoly(img, new[] { new Point(100, 80), new Point(480, 60), new Point(500, 400), new Point(90, 420) }, Scalar.All(0));
            EmguMat src = ToEmgu(img);
            EmguMat warped = CommonUtils.MyWarpPerspective(src, CommonUtils.GetBoundaryOfPic(src));
            Assert.InRange(warped.Width, 375, 415);
            Assert.InRange(warped.Height, 335, 365);
            EmguMat turned = CommonUtils.RotateImage(warped, 90);
            // A 90-degree turn swaps width and height.
            Assert.Equal((warped.Height, warped.Width), (turned.Width, turned.Height));
            // Single 40x40 marks at the top-left, top-right and bottom-right of a 600x500 image,
            // each passed through GetBoundaryOfPic.
            var marks = new[] { new Point(50, 50), new Point(500, 50), new Point(500, 400) }.Select(p =>
            {
                Mat mark = SheetDrawer.Blank(600, 500);
                SheetDrawer.Box(mark, p.X, p.Y, 40, 40, SheetDrawer.Black);
                return CommonUtils.GetBoundaryOfPic(ToEmgu(mark));
            }).ToArray();
            // Top-right, top-left, top-left gives 270; the other calls cover 180, 90 and 0 with
            // other orders of the three marks.
            Assert.Equal(270, CommonUtils.GetOrientations(marks[1], marks[0], marks[0]));
            Assert.Equal(180, CommonUtils.GetOrientations(marks[0], marks[2], marks[2]));
            Assert.Equal(90, CommonUtils.GetOrientations(marks[0], marks[1], marks[2]));
            Assert.Equal(0, CommonUtils.GetOrientations(marks[2], marks[1], marks[0]));
        }
    }
}

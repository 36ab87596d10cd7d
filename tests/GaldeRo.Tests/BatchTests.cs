/*
 * Drives ImageSelect through finishing a batch against the local platform server held by
 * PlatformFixture. Each test serves a paper under a QR code, draws and scans A4 sheets with
 * SheetDrawer and runs Upload, in most cases followed by AfterCheck. It then inspects
 * ImageSelect.WaitPush, ImageSelect.dic and the files in the fixture's folders. Because that
 * ImageSelect state is static, the Platform collection matters: xUnit runs the tests of one
 * collection one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldeRo.Main;
using GaldeRo.Model.Dto;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using OpenCvSharp;
using Xunit;

namespace GaldeRo.Tests
{
    /// <summary>
    /// Finishing a batch: student-number check, corrections, stitching, handwriting, merging, upload, results callback.
    /// </summary>
    [Collection("Platform")]
    public class BatchTests
    {
        private readonly PlatformFixture platform;

        public BatchTests(PlatformFixture platform)
        {
            this.platform = platform;
            // Settings is called with no pairs, so only tests that pass their own keys turn
            // options on.
            platform.Settings();
        }

        /// <summary>
        /// Page defaults to 1 and texts to none, and texts is passed to SheetDrawer.Page unchanged.
        /// </summary>
        private Mat Scan(string code, string studentId, AnswerFeature paper, int page = 1, params (string, int)[] texts) =>
            SheetDrawer.ScanA4(SheetDrawer.Page(page, code, studentId, paper, Papers.Answers, null, texts));

        [Fact]
        public void CheckXHReportsUnknownNumbersWithTheirCropsAndTheRoster()
        {
            // With CHECK_XH on, Upload reports scans whose number is not on the roster. The roster
            // holds only 10000001, so the second scan, number 10000009, is expected to be the
            // single error.
            platform.Settings(("CHECK_XH", "Y"));
            platform.Roster("SCH1", "10000001");
            var paper = Papers.General("P-CHK");
            platform.Paper("QCHK", paper);
            var (folder, files) = platform.Scans(Scan("QCHK", "10000001", paper), Scan("QCHK", "10000009", paper));

            CheckXHDto check = new ImageSelect().Upload(folder, files, 1);

            ErrorStudent student = Assert.Single(check.ErrorStudents);
            Assert.Equal(("10000009", PlatformFixture.Scan(folder, 1)), (student.ErrorXH, student.SrcImgPath));
            Assert.All(new[] { student.StuIDImgPath, student.NameImgPath, student.ClassImgPath }, o => Assert.True(File.Exists(o)));
            // The roster comes back with the check result, here as one entry.
            Assert.Equal("10000001", (string)Assert.Single(check.CourseClassStudents)["StudentID"]);

            // A batch holding only the known number must give no errors, so the check does not
            // flag every scan.
            var known = platform.Scans(Scan("QCHK", "10000001", paper));
            Assert.Empty(new ImageSelect().Upload(known.Folder, known.Files, 1).ErrorStudents);
        }

        [Fact]
        public void AfterCheckMovesAResultAndItsImagesToTheRightNumber()
        {
            var paper = Papers.General("P-FIX");
            platform.Paper("QFIX", paper);
            var (folder, files) = platform.Scans(Scan("QFIX", "10000008", paper), Scan("QFIX", "10000007", paper));
            var select = new ImageSelect();
            select.Upload(folder, files, 1);
            // wrong is corrected to a new number, while kept has RightXH equal to ErrorXH and is
            // expected to keep its own number.
            var wrong = new ErrorStudent { ErrorXH = "10000008", RightXH = "10000002", SrcImgPath = PlatformFixture.Scan(folder, 0) };
            var kept = new ErrorStudent { ErrorXH = "10000007", RightXH = "10000007", SrcImgPath = PlatformFixture.Scan(folder, 1) };

            select.AfterCheck(new List<ErrorStudent> { wrong, kept });

            // For both scans, the pushed result must carry the right number and a 21.jpg must
            // exist under that number's TempImg folder. Every answer image path must also contain
            // the number's folder, and the scan's status in dic must be "1".
            foreach (var (student, number) in new[] { (wrong, "10000002"), (kept, "10000007") })
            {
                ResultData result = ImageSelect.WaitPush.Single(o => o.File == student.SrcImgPath);
                Assert.Equal(number, result.StuID);
                Assert.True(File.Exists(Path.Combine(platform.TempImg, number, "21.jpg")));
                Assert.All(result.StuAnswer.Where(o => o.ImagePath != null), o => Assert.Contains("/" + number + "/", o.ImagePath));
                Assert.Equal("1", ImageSelect.dic[student.SrcImgPath]);
            }
        }

        [Fact]
        public void SplitAnswersAreStitchedAndCrossPageAnswersMergedWithTheirHandwriting()
        {
            var paper = Papers.General("P-SPLIT");
            // Two subjective blocks, one per page, with the first 0.55 of a page high. Question 41
            // appears on both pages with the $1 and $2 marks and is expected as one stitched crop.
            // Question 51 appears on both with the !D1 and !D2 marks and is expected as one merged
            // answer.
            paper.Subjectives = new[] { "$1", "$2" }.Select((mark, i) => new Subjective
            {
                PageIndex = i + 1,
                Height = i == 0 ? 0.55m : 1,
                Content = new SubjectiveContent { LineFeatures = new List<SubjectiveLineFeature>
                {
                    new SubjectiveLineFeature { WithTitle = true, Details = new List<SubjectiveDetails> { Papers.Detail("41" + mark, 3, 2) } },
                    new SubjectiveLineFeature { Details = new List<SubjectiveDetails> { Papers.Detail("51!D" + (i + 1), 3, 2) } }
                } }
            }).ToList();
            platform.Paper("QSPLIT", paper);
            var (folder, files) = platform.Scans(Scan("QSPLIT", "10000003", paper, 1, ("ALPHA", 250)), Scan("QSPLIT", "10000003", paper, 2, ("OMEGA", 250)));
            var select = new ImageSelect();
            select.Upload(folder, files, 0);

            select.AfterCheck(new List<ErrorStudent>());

            var answers = ImageSelect.WaitPush.SelectMany(o => o.StuAnswer).Where(o => o.ImagePath != null).ToList();
            Assert.Equal(new[] { "41", "51" }, answers.Select(o => o.Index).OrderBy(o => o));
            // The stitched crop of 41 is read back from the store and checked against a fixed
            // size.
            Mat stitched = Cv2.ImRead(Path.Combine(platform.Store, answers.Single(o => o.Index == "41").ImagePath));
            Assert.Equal((876, 260), (stitched.Width, stitched.Height));
            // The text drawn on each page comes back joined by U+2063, the invisible separator, in
            // page order.
            Assert.Equal("ALPHA\u2063OMEGA", answers.Single(o => o.Index == "51").DistinguishResult);
        }

        [Fact]
        public void ResultsArePushedToTheCallbackAndItsFeedbackSetsTheStatuses()
        {
            // The local server replaces {PLATFORM} with its own address when serving the paper.
            // AfterCheck therefore pushes to its callback, which saves the JSON under
            // store/results and answers "1" the first time it sees a path.
            var paper = Papers.General("P-PUSH", callBackUrl: "{PLATFORM}/api/Result/Callback");
            platform.Paper("QPUSH", paper);
            var (folder, files) = platform.Scans(Scan("QPUSH", "10000004", paper, 1, ("ALPHA", 150)));
            var select = new ImageSelect();
            select.Upload(folder, files, 1);

            select.AfterCheck(new List<ErrorStudent>());

            // The callback's "1" for this scan ends up as its status.
            Assert.Equal("1", ImageSelect.dic[PlatformFixture.Scan(folder, 0)]);
            Assert.Contains(Directory.GetFiles(Path.Combine(platform.Store, "results")), o => File.ReadAllText(o).Contains("10000004"));
            // Although text was drawn on the page, no answer of this single-page sheet is expected
            // to carry a handwriting result.
            Assert.All(ImageSelect.WaitPush.Single().StuAnswer, o => Assert.Null(o.DistinguishResult));
        }
    }
}

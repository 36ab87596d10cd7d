/*
 * End-to-end tests that write scans and paper descriptions through the shared PlatformFixture, run
 * ImageSelect.Upload (and AfterCheck where results span files), then read the static
 * ImageSelect.dic statuses, ImageSelect.WaitPush results, ImageUpload.QuestionScore and the crops
 * written to disk. Each scan is drawn by SheetDrawer from a paper built by Papers.General, and the
 * paper is saved under the QR code text the scan carries, so the platform resolves that code to
 * that paper. Results live in static collections that persist between tests, so every lookup goes
 * by the batch's unique scan path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldeRo.Main;
using GaldeRo.Model.Dto;
using GaldeRo.Model.Output;
using GaldeRo.Utils;
using OpenCvSharp;
using Xunit;

namespace GaldeRo.Tests
{
    /// <summary>
    /// General sheets read end to end through ImageSelect.Upload, against the platform's replacement.
    /// </summary>
    [Collection("Platform")]
    public class GeneralSheetTests
    {
        /// <summary>
        /// Shared by every test in the "Platform" collection; one server and data folder serve them
        /// all.
        /// </summary>
        private readonly PlatformFixture platform;

        public GeneralSheetTests(PlatformFixture platform)
        {
            this.platform = platform;
            // xUnit builds a new instance per test, so this resets the settings file to the
            // defaults before each test and undoes overrides such as ROTATE_FLAG from an earlier
            // test.
            platform.Settings();
        }

        /// <summary>
        /// Single throws on zero or several matches, so this also asserts that exactly one result
        /// was pushed for that scan; the batch-unique file name keeps results from earlier tests
        /// out of the match.
        /// </summary>
        private ResultData Only(string folder, int scan) => ImageSelect.WaitPush.Single(o => o.File == PlatformFixture.Scan(folder, scan));

        private static void AssertObjectives(ResultData result)
        {
            // Objective answers are those with scoring method 0 and no crop; Papers.General's
            // objective has 2 lines of 2 groups of 5, hence 20.
            var objectives = result.StuAnswer.Where(o => o.ScoringMethod == 0 && o.ImagePath == null).ToList();
            Assert.Equal(20, objectives.Count);
            foreach (var a in objectives)
            {
                // Questions missing from Papers.Answers must come back as an empty answer.
                Assert.Equal(Papers.Answers.GetValueOrDefault(a.Index, ""), a.Answer);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A4SheetIsRead(bool vertical)
        {
            var paper = Papers.General("P-A4-" + vertical, vertical: vertical);
            platform.Paper("QA4" + vertical, paper);
            // Page 1 carries QR code "QA4"+vertical, student number 20240917 and red marks in
            // score cells 2 and 9 of question 21's bar.
            var (folder, files) = platform.Scans(SheetDrawer.ScanA4(SheetDrawer.Page(1, "QA4" + vertical, "20240917", paper, Papers.Answers, new[] { 2, 9 })));

            new ImageSelect().Upload(folder, files, 1);

            // A single A4 page is expected to get status "2", while the A3 test below expects "1".
            Assert.Equal("2", ImageSelect.dic[PlatformFixture.Scan(folder, 0)]);
            ResultData result = Only(folder, 0);
            Assert.Equal(("20240917", "P-A4-" + vertical, "1"), (result.StuID, result.PaperID, result.PaperIndex));
            AssertObjectives(result);
            foreach (string question in new[] { "21", "22", "23" })
            {
                // Subjective crops go to TempImg under the student number, one JPEG per question.
                Assert.True(File.Exists(Path.Combine(platform.TempImg, "20240917", question + ".jpg")));
            }
            // 36 is the score read from the marked cells 2 and 9 on question 21's bar, which uses
            // scoring method 2.
            Assert.Equal(36m, ImageUpload.QuestionScore.Single(o => o.QuestionIndex == "21").Score);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void A3SheetGivesOneResultForBothPages(bool everyPageHaveHeader)
        {
            // The second argument is everyPageHaveHeader, so the paper's header rule changes with
            // the theory data.
            var paper = Papers.General("P-A3-" + everyPageHaveHeader, everyPageHaveHeader);
            platform.Paper("QA3" + everyPageHaveHeader, paper);
            var (folder, files) = platform.Scans(SheetDrawer.ScanA3(
                SheetDrawer.Page(1, "QA3" + everyPageHaveHeader, "31415926", paper, Papers.Answers), SheetDrawer.Page(2, null, "31415926")));

            var select = new ImageSelect();
            select.Upload(folder, files, 1);
            // AfterCheck runs after Upload; the pushed result and status below are read only after
            // both.
            select.AfterCheck(new List<ErrorStudent>());

            ResultData result = Only(folder, 0);
            Assert.Equal(("31415926", "1"), (result.StuID, result.PaperIndex));
            AssertObjectives(result);
            var images = result.StuAnswer.Where(o => o.ImagePath != null).ToList();
            // Crops of page 2's questions 31 and 32 sit in the same result as page 1's, showing
            // the two halves were merged; ordinal sort gives the listed order.
            Assert.Equal(new[] { "21", "22", "23", "31", "32" }, images.Select(o => o.Index).OrderBy(o => o));
            // ImagePath is relative to the platform's store folder.
            Assert.All(images, o => Assert.True(File.Exists(Path.Combine(platform.Store, o.ImagePath))));
            Assert.Equal("1", ImageSelect.dic[PlatformFixture.Scan(folder, 0)]);
        }

        [Fact]
        public void TurnedScansAreReadUprightWhenRotateFlagIsSet()
        {
            // Overrides only ROTATE_FLAG; the constructor of the next test restores "N".
            platform.Settings(("ROTATE_FLAG", "Y"));
            var paper = Papers.General("P-ROT");
            platform.Paper("QROT", paper);
            Mat quarter = new Mat(), half = new Mat();
            Cv2.Rotate(SheetDrawer.ScanA4(SheetDrawer.Page(1, "QROT", "11112222", paper, Papers.Answers)), quarter, RotateFlags.Rotate90Clockwise);
            // One scan is turned a quarter clockwise and the other a half turn, so both rotation
            // cases are read in one batch.
            Cv2.Rotate(SheetDrawer.ScanA4(SheetDrawer.Page(1, "QROT", "33334444", paper, Papers.Answers)), half, RotateFlags.Rotate180);
            var (folder, files) = platform.Scans(quarter, half);

            new ImageSelect().Upload(folder, files, 1);

            Assert.Equal("11112222", Only(folder, 0).StuID);
            Assert.Equal("33334444", Only(folder, 1).StuID);
            AssertObjectives(Only(folder, 0));
            AssertObjectives(Only(folder, 1));
        }

        [Fact]
        public void TwoScansOfOnePageOfOneStudentAreBothRenamedRepeated()
        {
            var paper = Papers.General("P-REP");
            platform.Paper("QREP", paper);
            Mat scan = SheetDrawer.ScanA4(SheetDrawer.Page(1, "QREP", "55556666", paper, Papers.Answers));
            // The very same image written twice gives one student two scans of the same page.
            var (folder, files) = platform.Scans(scan, scan);

            new ImageSelect().Upload(folder, files, 1);

            var ids = new[] { Only(folder, 0).StuID, Only(folder, 1).StuID };
            Assert.All(ids, o => Assert.StartsWith("Repeated-", o));
            // Both duplicates get a "Repeated-" student id, and the ids differ so each keeps its
            // own crop folder below.
            Assert.NotEqual(ids[0], ids[1]);
            Assert.True(File.Exists(Path.Combine(platform.TempImg, ids[0], "21.jpg")));
            Assert.True(File.Exists(Path.Combine(platform.TempImg, ids[1], "21.jpg")));
        }

        [Fact]
        public void ErrorStatusesAreSetPerFile()
        {
            // Papers are stored for "QNOHEADER" (no header on every page), "QONE" and "QTWO";
            // "QUNKNOWN" used below has no paper file.
            platform.Paper("QNOHEADER", Papers.General("P-NOHEADER", everyPageHaveHeader: false));
            platform.Paper("QONE", Papers.General("P-ONE"));
            platform.Paper("QTWO", Papers.General("P-TWO"));
            // Scans in order: no QR code, an unknown QR code, the paper without headers on every
            // page, and an A3 whose right half is blank.
            var (folder, files) = platform.Scans(
                SheetDrawer.ScanA4(SheetDrawer.Page(1, null, "1")),
                SheetDrawer.ScanA4(SheetDrawer.Page(1, "QUNKNOWN", "2")),
                SheetDrawer.ScanA4(SheetDrawer.Page(1, "QNOHEADER", "3")),
                SheetDrawer.ScanA3(SheetDrawer.Page(1, "QONE", "6"), SheetDrawer.Blank()));
            File.WriteAllText(Path.Combine(folder, "broken.jpg"), "not an image");
            // Clears the static QR text left by earlier uploads before this batch is read.
            AS_BaseInfo.FinalQRCodeContext = "";

            // Upload takes a ';'-separated list of names, so the unreadable file is appended the
            // same way.
            new ImageSelect().Upload(folder, files + ";broken.jpg", 1);

            Assert.Equal("二维码识别异常", ImageSelect.dic[PlatformFixture.Scan(folder, 0)]);
            Assert.Equal("二维码查询异常", ImageSelect.dic[PlatformFixture.Scan(folder, 1)]);
            Assert.Equal("8888", ImageSelect.dic[PlatformFixture.Scan(folder, 2)]);
            Assert.Equal("-2", ImageSelect.dic[Path.Combine(folder, "broken.jpg")]);
            Assert.Equal("-2", ImageSelect.dic[PlatformFixture.Scan(folder, 3)]);

            // Rewrites scan 0 in place with a readable page and uploads it alone; its status entry
            // is overwritten with "2".
            Cv2.ImWrite(PlatformFixture.Scan(folder, 0), SheetDrawer.ScanA4(SheetDrawer.Page(1, "QONE", "1")));
            new ImageSelect().Upload(folder, Path.GetFileName(PlatformFixture.Scan(folder, 0)), 1);
            Assert.Equal("2", ImageSelect.dic[PlatformFixture.Scan(folder, 0)]);

            var two = platform.Scans(SheetDrawer.ScanA4(SheetDrawer.Page(1, "QONE", "4")), SheetDrawer.ScanA4(SheetDrawer.Page(1, "QTWO", "5")));
            var select = new ImageSelect();
            // A batch mixing two papers reports no error students from Upload; the mixed-paper
            // status appears on both files only after AfterCheck.
            Assert.Empty(select.Upload(two.Folder, two.Files, 1).ErrorStudents);
            select.AfterCheck(new List<ErrorStudent>());
            Assert.Equal("试卷包中存在多份不同试卷，请检查", ImageSelect.dic[PlatformFixture.Scan(two.Folder, 0)]);
            Assert.Equal("试卷包中存在多份不同试卷，请检查", ImageSelect.dic[PlatformFixture.Scan(two.Folder, 1)]);
        }
    }
}

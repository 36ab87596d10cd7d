/*
 * Reads CET, TEM4 and TEM8 sheets end to end. Each test loads a paper JSON from the local server's
 * data folder, serves it under a code and draws pages with SheetDrawer, filling the bubbles listed
 * in Answers at fixed offsets. It then uploads the scans and calls AssertRead. AssertRead checks
 * that every scan got status "2", that the objective page gives exactly the expected letters and
 * that the named subjective crops exist under TempImg/20230001. The A3 variants turn
 * EveryPageHaveHeader off and pass two pages to SheetDrawer.ScanA3, which gives one scan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldeRo.Main;
using GaldeRo.Model.Input;
using GaldeRo.Model.Output;
using Newtonsoft.Json;
using OpenCvSharp;
using Xunit;

namespace GaldeRo.Tests
{
    /// <summary>
    /// CET, TEM-4 and TEM-8 sheets, whose areas stand at positions fixed in the code, read end to end.
    /// </summary>
    [Collection("Platform")]
    public class FixedSheetTests
    {
        /// <summary>
        /// Maps question index to filled letter; questions not listed stay blank and must read as
        /// "". The column is the letter minus 'A', so "O" fills column 14.
        /// </summary>
        private static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
        {
            ["1"] = "A", ["2"] = "C", ["7"] = "D", ["12"] = "B", ["18"] = "D", ["22"] = "O", ["26"] = "O", ["33"] = "B", ["38"] = "S", ["44"] = "A", ["48"] = "C", ["53"] = "D"
        };

        private readonly PlatformFixture platform;

        public FixedSheetTests(PlatformFixture platform)
        {
            this.platform = platform;
            platform.Settings();
        }

        /// <summary>
        /// A paper of the platform stand-in's data, served here under the given code.
        /// </summary>
        private AnswerFeature Paper(string file, string code, bool everyPageHaveHeader = true)
        {
            // The path is resolved from the test binaries' folder, so it depends on where the
            // build places them.
            var paper = JsonConvert.DeserializeObject<AnswerFeature>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Platform/data/papers", file + ".json")));
            // Overwritten before the paper is served, so the A3 tests can reuse the same JSON with
            // false.
            paper.AnswerSheetBaseInfo.EveryPageHaveHeader = everyPageHaveHeader;
            platform.Paper(code, paper);
            return paper;
        }

        /// <summary>
        /// Fills the answered bubbles of one group of questions (rows dy apart, options dx apart) in crop coordinates.
        /// </summary>
        private static void Group(Mat page, Rect area, Size crop, string questions, int x0, int y0, int dx, int dy, int w, int h)
        {
            // questions is a '|'-separated list of indexes, one per row of the group.
            string[] q = questions.Split('|');
            for (int i = 0; i < q.Length; i++)
            {
                if (Answers.TryGetValue(q[i], out string letter))
                {
                    // With x0 55, dx 50, w 30 and letter 'C', x = 55 + 100 + 10 = 165. With y0 25,
                    // dy 30, h 18 and row 2, y = 25 + 60 + 6 = 91. The 30×18 mark is thus centred
                    // in its 50×30 cell, in crop coordinates that SheetDrawer.Fill places within
                    // area.
                    SheetDrawer.Fill(page, area, crop, x0 + dx * (letter[0] - 'A') + (dx - w) / 2, y0 + dy * i + (dy - h) / 2, w, h);
                }
            }
        }

        private static Mat CetPage(int page, string code, AnswerFeature paper, Rect page2Objective)
        {
            // Every page carries number 20230001, the folder AssertRead looks in.
            Mat img = SheetDrawer.Page(page, code, "20230001");
            if (page == 2)
            {
                var texts = paper.Objectives[0].Content.LineFeatures[0].Texts;
                for (int t = 0; t < texts.Count; t++)
                {
                    // Each text of the first objective line is one group, and groups sit 266
                    // apart, so the second starts at x 321.
                    Group(img, page2Objective, new Size(1368, 253), texts[t], 55 + 266 * t, 25, 50, 30, 30, 18);
                }
            }
            if (page == 3)
            {
                var area = new Rect(70, 319, 1101, 1367);
                var lines = paper.Objectives[1].Content.LineFeatures;
                int y = 150;
                // The texts of the first four lines stack in one column, each 282 below the last.
                // The fifth line's groups then sit side by side, 573 apart, at the y reached.
                foreach (string text in lines.Take(4).SelectMany(o => o.Texts))
                {
                    Group(img, area, new Size(1368, 1568), text, 117, y, 50, 40, 30, 20);
                    y += 282;
                }
                for (int t = 0; t < lines[4].Texts.Count; t++)
                {
                    Group(img, area, new Size(1368, 1568), lines[4].Texts[t], 117 + 573 * t, y, 50, 40, 30, 20);
                }
            }
            return img;
        }

        private (string Folder, string Files) ReadA4(int pages, Func<int, Mat> page)
        {
            // page receives 1-based page numbers.
            var scans = platform.Scans(Enumerable.Range(1, pages).Select(p => SheetDrawer.ScanA4(page(p))).ToArray());
            new ImageSelect().Upload(scans.Folder, scans.Files, 1);
            return scans;
        }

        private void AssertRead(string folder, int scans, string objectivePage, int objectives, IEnumerable<string> subjectives)
        {
            for (int i = 0; i < scans; i++)
            {
                Assert.Equal("2", ImageSelect.dic[PlatformFixture.Scan(folder, i)]);
            }
            // Exactly one result must have that PaperIndex, and its answer count must equal
            // objectives.
            List<StuAnswer> read = ImageSelect.WaitPush.Single(o => o.PaperIndex == objectivePage).StuAnswer;
            Assert.Equal(objectives, read.Count);
            Assert.All(read, o => Assert.Equal(Answers.GetValueOrDefault(o.Index, ""), o.Answer));
            Assert.All(subjectives, o => Assert.True(File.Exists(Path.Combine(platform.TempImg, "20230001", o + ".jpg")), o));
        }

        [Fact]
        public void CetSheetsAreRead()
        {
            var paper = Paper("CET", "CET");
            var (folder, _) = ReadA4(4, p => CetPage(p, "CET#1", paper, new Rect(58, 1100, 1112, 200)));
            AssertRead(folder, 4, "3", 30, new[] { "Writing", "Translation", "Reading" });
            // Page 2 is only checked for ten answers matching Answers, not for its total count.
            Assert.Equal(10, ImageSelect.WaitPush.Single(o => o.PaperIndex == "2").StuAnswer.Count(o => o.Answer == Answers.GetValueOrDefault(o.Index, "")));
        }

        [Fact]
        public void CetA3SheetIsReadThroughItsOwnLayout()
        {
            var paper = Paper("CET", "CETA3", false);
            var area = new Rect(62, 953, 1110, 200);
            // Only the first half is drawn with a code; the second gets null.
            var (folder, files) = platform.Scans(SheetDrawer.ScanA3(CetPage(1, "CETA3#2", paper, area), CetPage(2, null, paper, area)));
            new ImageSelect().Upload(folder, files, 1);
            AssertRead(folder, 1, "1", 10, new[] { "Writing", "Translation" });
        }

        private static Mat Tem4Page(int page, string code, AnswerFeature paper)
        {
            Mat img = SheetDrawer.Page(page, code, "20230001");
            var area = new Rect(60, 333, 1112, 888);
            // Each row gives the first group's x, its y and the step between groups, so list 2's
            // second group starts at x 735, y 574.
            int[][] origins = { new[] { 558, 87, 283 }, new[] { 114, 330, 282 }, new[] { 92, 574, 643 }, new[] { 560, 817, 283 } };
            // Bubbles are filled only on page 3.
            for (int list = 0; page == 3 && list < 4; list++)
            {
                var texts = paper.Objectives[list].Content.LineFeatures[0].Texts;
                for (int t = 0; t < texts.Count; t++)
                {
                    Group(img, area, new Size(1368, 1097), texts[t], origins[list][0] + origins[list][2] * t, origins[list][1], 39, 30, 25, 16);
                }
            }
            return img;
        }

        [Fact]
        public void Tem4SheetsAreRead()
        {
            var paper = Paper("TEM4", "TEM4");
            var (folder, _) = ReadA4(5, p => Tem4Page(p, "TEM4#3", paper));
            // The expected crops are named by the Text of each detail in every subjective's first
            // line.
            AssertRead(folder, 5, "3", 30, paper.Subjectives.SelectMany(o => o.Content.LineFeatures[0].Details).Select(o => o.Text));
        }

        [Fact]
        public void Tem4A3SheetIsReadThroughItsOwnLayout()
        {
            var paper = Paper("TEM4", "TEM4A3", false);
            var (folder, files) = platform.Scans(SheetDrawer.ScanA3(Tem4Page(3, "TEM4A3#3", paper), Tem4Page(4, null, paper)));
            new ImageSelect().Upload(folder, files, 1);
            // The A3 scan holds only pages 3 and 4, so only the third and fourth subjectives'
            // crops are expected.
            AssertRead(folder, 1, "3", 30, paper.Subjectives.Skip(2).Take(2).SelectMany(o => o.Content.LineFeatures[0].Details).Select(o => o.Text));
        }

        [Fact]
        public void Tem8SheetsAreRead()
        {
            var paper = Paper("TEM8", "TEM8");
            var (folder, _) = ReadA4(6, p =>
            {
                Mat img = SheetDrawer.Page(p, "TEM8#4", "20230001");
                for (int list = 0; p == 2 && list < 2; list++)
                {
                    var texts = paper.Objectives[list].Content.LineFeatures[0].Texts;
                    for (int t = 0; t < texts.Count; t++)
                    {
                        // The two lists share x offsets, and the second is 360 lower, at y 493
                        // instead of 133.
                        Group(img, new Rect(60, 332, 1112, 410), new Size(1368, 752), texts[t], 380 + 338 * t, 113 + (list == 0 ? 20 : 380), 50, 43, 30, 22);
                    }
                }
                for (int line = 0; p == 3 && line < 3; line++)
                {
                    SheetDrawer.Fill(img, new Rect(62, 470, 1112, 1220), new Size(1368, 1568), 1095, 100 + 300 * line, 25, 20);
                }
                return img;
            });
            // TEM8's objectives are read from page "2", 20 answers in all.
            AssertRead(folder, 6, "2", 20, paper.Subjectives.SelectMany(o => o.Content.LineFeatures[0].Details).Select(o => o.Text));
        }
    }
}

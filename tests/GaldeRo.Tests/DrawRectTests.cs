/*
 * Runs an Upload with DRAW_RECT on in a background task, which waits for a key on each window it
 * shows. Meanwhile xdotool presses space every 300 ms until the upload ends or 400 presses have
 * gone out. This needs an X display with xdotool, for example under xvfb-run.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GaldeRo.Main;
using Xunit;

namespace GaldeRo.Tests
{
    /// <summary>
    /// DRAW_RECT Y: the recognition areas are shown in windows (on the display of xvfb-run), each until a key is pressed.
    /// </summary>
    [Collection("Platform")]
    public class DrawRectTests
    {
        private readonly PlatformFixture platform;

        public DrawRectTests(PlatformFixture platform)
        {
            this.platform = platform;
            platform.Settings(("DRAW_RECT", "Y"));
        }

        [Fact]
        public async Task EveryAreaIsShownInAWindowThatAKeyCloses()
        {
            var paper = Papers.General("P-DRAW");
            platform.Paper("QDRAW", paper);
            var (folder, files) = platform.Scans(SheetDrawer.ScanA4(SheetDrawer.Page(1, "QDRAW", "77778888", paper, Papers.Answers)));
            Task upload = Task.Run(() =>
            {
                new ImageSelect().Upload(folder, files, 1);
                // Closes any window still open so that later tests start without one.
                OpenCvSharp.Cv2.DestroyAllWindows();
            });
            int keys = 0;
            while (await Task.WhenAny(upload, Task.Delay(300)) != upload && keys < 400)
            {
                Process.Start("xdotool", "key space").WaitForExit();
                keys++;
            }
            // Settings are reset before the asserts, so a failing assert cannot leave DRAW_RECT on
            // for later tests.
            platform.Settings();
            Assert.True(upload.IsCompletedSuccessfully);
            // More than five presses shows the upload really waited on windows instead of
            // returning at once.
            Assert.True(keys > 5);
            Assert.Equal("2", ImageSelect.dic[PlatformFixture.Scan(folder, 0)]);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaldeRo.Model.Input;
using GaldeRo.Utils;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using OpenCvSharp;
using Xunit;

namespace GaldeRo.Tests
{
    /// <summary>
    /// The platform's replacement on a free loopback port, its data in a fresh folder, and the library's settings pointing at it.
    /// </summary>
    public class PlatformFixture : IDisposable
    {
        /// <summary>
        /// Each fixture instance gets its own folder, so data from earlier runs is never seen.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "galdero-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        private readonly WebApplication app;

        public PlatformFixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "data", "papers"));
            Directory.CreateDirectory(Path.Combine(Root, "data", "roster"));
            // Port 0 lets the OS pick a free port.
            app = PlatformServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(Root, "data") });
            app.StartAsync().Wait();
            // The actual URL is known only once the server is listening.
            Url = app.Urls.First();
            // Settings are written at once so the library finds a settings file before any test
            // changes it.
            Settings();
        }

        /// <summary>
        /// The trailing separator matches how TEMP_FOLDER is written.
        /// </summary>
        public string TempImg => Path.Combine(Root, "tempimg") + Path.DirectorySeparatorChar;

        public string Store => Path.Combine(Root, "data", "store");

        /// <summary>
        /// Writes the library's settings: the defaults here, then the given keys.
        /// </summary>
        public void Settings(params (string Key, string Value)[] items)
        {
            // All three service URLs point at the same local server.
            var settings = new Dictionary<string, string>
            {
                ["TEMP_FOLDER"] = Path.Combine(Root, "temp") + Path.DirectorySeparatorChar,
                ["TEMPIMG_FOLDER"] = TempImg,
                ["DRAW_RECT"] = "N",
                ["ROTATE_FLAG"] = "N",
                ["CHECK_XH"] = "N",
                ["SHOW_LOG"] = "N",
                ["PLATFORM_URL"] = Url,
                ["P14_URL"] = Url,
                ["HANVON_URL"] = Url
            };
            foreach (var item in items)
            {
                // Given keys override the defaults, and unknown keys are added.
                settings[item.Key] = item.Value;
            }
            // This one settings file is shared by every test, which is why test parallelization is
            // disabled for the assembly.
            File.WriteAllText(ConfigHelper.ConfigPath, JsonConvert.SerializeObject(settings));
        }

        public void Paper(string code, AnswerFeature paper) => File.WriteAllText(Path.Combine(Root, "data", "papers", code + ".json"), JsonConvert.SerializeObject(paper));

        /// <summary>
        /// Each student is written with name "S" plus the ID and class "C1".
        /// </summary>
        public void Roster(string schoolId, params string[] studentIds) => File.WriteAllText(Path.Combine(Root, "data", "roster", schoolId + ".json"),
            JsonConvert.SerializeObject(studentIds.Select(o => new { StudentID = o, Name = "S" + o, ClassName = "C1" })));

        /// <summary>
        /// The path of the i-th scan of a batch: names are unique across batches, as AS_TempFile's copies take the name alone.
        /// </summary>
        public static string Scan(string folder, int i) => Path.Combine(folder, "scan" + i + "-" + Path.GetFileName(folder) + ".png");

        /// <summary>
        /// Writes scans into a new folder; returns the folder and the file names as Upload takes them.
        /// </summary>
        public (string Folder, string Files) Scans(params Mat[] scans)
        {
            string folder = Path.Combine(Root, "scans", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            for (int i = 0; i < scans.Length; i++)
            {
                Cv2.ImWrite(Scan(folder, i), scans[i]);
            }
            // Names are joined with ';' and carry no folder, as Upload takes them.
            return (folder, string.Join(";", scans.Select((s, i) => Path.GetFileName(Scan(folder, i)))));
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
        }
    }

    /// <summary>
    /// One PlatformFixture, and so one server, is shared by every class in the "Platform"
    /// collection.
    /// </summary>
    [CollectionDefinition("Platform")]
    public class PlatformCollection : ICollectionFixture<PlatformFixture>
    {
    }
}

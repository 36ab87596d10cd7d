// Stand-in for the school platform's HTTP services and the Hanvon handwriting service, which can't be had here.
// It answers from its data folder and what it receives, on the address given by --urls:
//   papers/{code}.json       the paper (AnswerFeature) of a QR code; "{PLATFORM}" becomes this server's address
//   associates/{paperId}.json the question associations of a paper (none: an empty list)
//   roster/{schoolId}.json   the school's students [{StudentID, Name, ClassName}]
//   store/                   uploaded answer images and pushed results
// Start: dotnet run --project stubs/Platform -- --urls http://127.0.0.1:5080 --data data (relative to stubs/Platform)
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;

PlatformServer.Build(args).Run();

/// <summary>
/// 平台替身服务
/// </summary>
public static class PlatformServer
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
        });
        string data = Path.GetFullPath(builder.Configuration["data"] ?? "data");
        string store = Path.Combine(data, "store");
        var app = builder.Build();
        var pushed = new HashSet<string>();

        app.MapPost("/api/Paper/QRCode", (JsonObject body, HttpRequest req) =>
        {
            string file = Path.Combine(data, "papers", Path.GetFileName((string)body["Code"] ?? "") + ".json");
            if (!File.Exists(file))
            {
                return Results.NotFound(new { Code = "0", Msg = "unknown QR code" });
            }
            string self = req.Scheme + "://" + req.Host;
            return Results.Text(File.ReadAllText(file).Replace("{PLATFORM}", self), "application/json");
        });

        app.MapPost("/api/Paper/Associates", (JsonObject body) =>
        {
            string file = Path.Combine(data, "associates", Path.GetFileName((string)body["PaperID"] ?? "") + ".json");
            return Results.Text(File.Exists(file) ? File.ReadAllText(file) : "[]", "application/json");
        });

        app.MapPost("/api/File/Upload", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            var file = form.Files["File"];
            string relative = Path.Combine("files", Safe(form["SchoolID"]), Safe(form["PaperID"]), Safe(form["StuID"]), Path.GetFileName(file.FileName));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(store, relative)));
            using (var stream = File.Create(Path.Combine(store, relative)))
            {
                await file.CopyToAsync(stream);
            }
            return Results.Text(relative.Replace('\\', '/'));
        });

        app.MapPost("/api/Student/CheckStudents", (JsonObject body, HttpRequest req) =>
        {
            if (!req.Headers.ContainsKey("AppKey"))
            {
                return Results.Unauthorized();
            }
            string file = Path.Combine(data, "roster", Path.GetFileName((string)body["SchoolID"] ?? "") + ".json");
            var roster = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsArray() : new JsonArray();
            var known = roster.Select(o => (string)o["StudentID"]).ToHashSet();
            var unknown = body["StudentIDs"].AsArray().Select(o => (string)o).Where(o => !known.Contains(o)).ToList();
            if (unknown.Count == 0)
            {
                return Results.Json(new { Code = 1 });
            }
            string json = new JsonObject { ["ErrorStudentIds"] = new JsonArray(unknown.Select(o => (JsonNode)o).ToArray()), ["CourseClassStudents"] = roster.DeepClone() }.ToJsonString();
            return Results.Json(new { Code = 20001, Data = Compress(json) });
        });

        app.MapPost("/api/Result/Callback", (JsonObject body) =>
        {
            string json = Decompress((string)body["Data"]);
            Directory.CreateDirectory(Path.Combine(store, "results"));
            File.WriteAllText(Path.Combine(store, "results", DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".json"), json);
            var feedback = new JsonArray();
            foreach (var result in JsonNode.Parse(json).AsArray())
            {
                string path = (string)result["File"];
                lock (pushed)
                {
                    feedback.Add(new JsonObject { ["Path"] = path, ["Result"] = pushed.Add(path) ? "1" : "-106" });
                }
            }
            return Results.Json(new { Code = "1", Data = Compress(feedback.ToJsonString()) });
        });

        app.MapPost("/api/Hanvon/Recognize", async (HttpRequest req) =>
        {
            string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (var stream = File.Create(image))
            {
                await req.Body.CopyToAsync(stream);
            }
            var tesseract = Process.Start(new ProcessStartInfo("tesseract", $"\"{image}\" stdout tsv") { RedirectStandardOutput = true, RedirectStandardError = true });
            string tsv = await tesseract.StandardOutput.ReadToEndAsync();
            await tesseract.WaitForExitAsync();
            File.Delete(image);
            return Results.Json(Lines(tsv));
        });

        return app;
    }

    /// <summary>
    /// tesseract 的 TSV 输出按行合并：每行的文字及其位置
    /// </summary>
    private static List<object> Lines(string tsv)
    {
        var words = tsv.Split('\n').Skip(1).Select(o => o.TrimEnd('\r').Split('\t'))
            .Where(o => o.Length == 12 && o[0] == "5" && o[11].Trim() != "");
        return words.GroupBy(o => o[2] + "-" + o[3] + "-" + o[4]).Select(g => (object)new
        {
            Text = string.Join(" ", g.Select(o => o[11])),
            Left = g.Min(o => int.Parse(o[6])),
            Top = g.Min(o => int.Parse(o[7])),
            Width = g.Max(o => int.Parse(o[6]) + int.Parse(o[8])) - g.Min(o => int.Parse(o[6])),
            Height = g.Max(o => int.Parse(o[7]) + int.Parse(o[9])) - g.Min(o => int.Parse(o[7]))
        }).ToList();
    }

    private static string Safe(string name) => string.IsNullOrEmpty(name) ? "_" : Path.GetFileName(name);

    private static string Compress(string text)
    {
        using var output = new MemoryStream();
        using (var zlib = new ZLibStream(output, CompressionLevel.Optimal))
        {
            zlib.Write(Encoding.UTF8.GetBytes(text));
        }
        return Convert.ToBase64String(output.ToArray());
    }

    private static string Decompress(string text)
    {
        using var zlib = new ZLibStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress);
        return new StreamReader(zlib, Encoding.UTF8).ReadToEnd();
    }
}

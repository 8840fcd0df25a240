// Stand-in for the BralaNia recognition API that SaasClient calls. Recognition (OCR) is not rebuilt:
// the uploaded files are read as text, split into pages at form feeds, and a page whose text is a JSON
// object with a "docType" becomes a document as written on it; every other page stays unrecognized.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInServer;

public class RecognitionStandIn(string apiKey)
{
    public const string DefaultApiKey = "stand-in-api-key";

    public string ApiKey { get; } = apiKey;
    public string Token { get; } = Guid.NewGuid().ToString("N");

    private int _lastId;
    public readonly ConcurrentDictionary<int, StoredPackage> Packages = new();
    public readonly ConcurrentDictionary<int, string> Pages = new();

    public int NextId() => Interlocked.Increment(ref _lastId);

    public class StoredPackage
    {
        public int Id { get; init; }
        public DateTimeOffset CreatedAt { get; init; } = DateTimeOffset.Now;
        public string State { get; set; } = "Created";
        public List<int> ImageIds { get; } = [];
        public JsonArray Documents { get; } = [];
        public JsonArray UnrecognizedPages { get; } = [];
    }
}

public static class RecognitionEndpoints
{
    public static void MapRecognition(this WebApplication app)
    {
        var standIn = app.Services.GetRequiredService<RecognitionStandIn>();

        app.MapPost("api/auth", (JsonObject body) =>
            body["ApiKey"]?.GetValue<string>() == standIn.ApiKey
                ? Results.Json(new { token = standIn.Token })
                : Results.Unauthorized());

        var api = app.MapGroup("api").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization.ToString() == $"Bearer {standIn.Token}"
                ? await next(context)
                : Results.Unauthorized());

        api.MapPost("packages", () =>
        {
            var package = new RecognitionStandIn.StoredPackage { Id = standIn.NextId() };
            standIn.Packages[package.Id] = package;
            return Results.Json(new { packageId = package.Id });
        });

        api.MapPost("files/package/{id:int}", (int id, JsonObject body) =>
        {
            if (!standIn.Packages.TryGetValue(id, out var package)) return Results.NotFound();

            var text = Encoding.UTF8.GetString(Convert.FromBase64String(body["Body"]!.GetValue<string>()));
            var images = new List<object>();
            foreach (var page in text.Split('\f'))
            {
                var imageId = standIn.NextId();
                standIn.Pages[imageId] = page;
                package.ImageIds.Add(imageId);
                images.Add(new { id = imageId });
            }
            return Results.Json(new { files = new[] { new { id = standIn.NextId(), images } } });
        });

        api.MapPost("packages/{id:int}/start", (int id) =>
        {
            if (!standIn.Packages.TryGetValue(id, out var package)) return Results.NotFound();

            foreach (var imageId in package.ImageIds)
            {
                if (ReadDocument(standIn.Pages[imageId]) is { } document)
                {
                    document["pages"] = new JsonArray(new JsonObject { ["id"] = imageId });
                    package.Documents.Add(document);
                }
                else
                {
                    package.UnrecognizedPages.Add(new JsonObject { ["id"] = imageId, ["packageId"] = id });
                }
            }
            package.State = "Recognized";
            return Results.Ok();
        });

        api.MapGet("packages/{id:int}", (int id) =>
            standIn.Packages.TryGetValue(id, out var package)
                ? Results.Json(new
                {
                    id = package.Id,
                    createdAt = package.CreatedAt,
                    state = package.State,
                    documents = package.Documents,
                    unrecognizedPages = package.UnrecognizedPages,
                    unrecognizedFiles = Array.Empty<object>()
                })
                : Results.NotFound());

        api.MapPost("images/package/{id:int}/createPdf", (int id, JsonObject body) =>
        {
            if (!standIn.Packages.TryGetValue(id, out var package)) return Results.NotFound();

            var ids = body["Ids"]!.AsArray().Select(n => n!.GetValue<int>()).ToList();
            if (ids.Any(i => !package.ImageIds.Contains(i))) return Results.NotFound();

            return Results.File(PdfWriter.Write(ids.Select(i => standIn.Pages[i])), "application/pdf");
        });
    }

    private static JsonObject ReadDocument(string page)
    {
        try
        {
            return JsonNode.Parse(page.Trim()) is JsonObject document && document["docType"] != null ? document : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

/// <summary>
/// A minimal PDF: one page per text, its lines in Courier. A renderer is not rebuilt.
/// </summary>
public static class PdfWriter
{
    public static byte[] Write(IEnumerable<string> pages)
    {
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>" };
        var kids = new List<string>();
        foreach (var text in pages)
        {
            var content = new StringBuilder("BT /F1 10 Tf 12 TL 40 800 Td\n");
            foreach (var line in text.Split('\n').SelectMany(l => l.TrimEnd('\r').Chunk(90).Select(c => new string(c)).DefaultIfEmpty("")))
            {
                var escaped = new string(line.Select(c => c < 32 || c > 126 ? '?' : c).ToArray())
                    .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                content.Append($"({escaped}) '\n");
            }
            content.Append("ET");
            objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>");
            kids.Add($"{objects.Count} 0 R");
        }
        objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}

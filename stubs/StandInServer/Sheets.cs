// Stand-in for the Google Sheets API v4 calls GoogleSheetsOutputHandler makes: spreadsheet get (its sheets,
// numbered in the order they were made), values get and update and batchUpdate, on cells kept in memory
// per spreadsheet and sheet. Sign-in is not rebuilt: the client's self-signed service-account token
// is accepted as it is.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandInServer;

public class SheetsStandIn
{
    private const string FirstSheet = "Sheet1";

    // spreadsheet id -> sheet name -> rows of cells
    private readonly ConcurrentDictionary<string, Dictionary<string, List<List<string>>>> _spreadsheets = new();

    public readonly ConcurrentQueue<string> FontColors = new();

    /// <summary>
    /// An unknown spreadsheet id is created on demand with an empty Sheet1, where the real API
    /// answers 404.
    /// </summary>
    private Dictionary<string, List<List<string>>> Spreadsheet(string spreadsheetId) =>
        _spreadsheets.GetOrAdd(spreadsheetId, _ => new Dictionary<string, List<List<string>>> { [FirstSheet] = [] });

    public List<List<string>> Sheet(string spreadsheetId, string sheetName)
    {
        var sheets = Spreadsheet(spreadsheetId);
        lock (sheets)
        {
            sheetName ??= sheets.Keys.First();
            // An unknown sheet name gets a new empty sheet, where the real API rejects the range
            // with 400.
            return sheets.TryGetValue(sheetName, out var rows) ? rows : sheets[sheetName] = [];
        }
    }

    public List<string> SheetNames(string spreadsheetId)
    {
        var sheets = Spreadsheet(spreadsheetId);
        lock (sheets) return sheets.Keys.ToList();
    }

    public static (string sheet, string cells) SplitRange(string range)
    {
        var i = range.LastIndexOf('!');
        return i < 0 ? (null, range) : (range[..i].Trim('\''), range[(i + 1)..]);
    }
}

public static class SheetsEndpoints
{
    private static readonly Regex R1C1 = new(@"^R(\d+)C(\d+)(:R\d+C\d+)?$", RegexOptions.IgnoreCase);

    public static void MapSheets(this WebApplication app)
    {
        var standIn = app.Services.GetRequiredService<SheetsStandIn>();

        app.MapGet("v4/spreadsheets/{id}", (string id) => Results.Json(new
        {
            spreadsheetId = id,
            sheets = standIn.SheetNames(id).Select((title, sheetId) => new { properties = new { sheetId, title } })
        }));

        app.MapGet("v4/spreadsheets/{id}/values/{range}", (string id, string range) =>
        {
            var (sheetName, _) = SheetsStandIn.SplitRange(range);
            var rows = standIn.Sheet(id, sheetName);
            lock (rows)
            {
                var values = rows.Select(r => r.Take(r.FindLastIndex(c => c != "") + 1).ToList()).ToList();
                while (values.Count > 0 && values[^1].Count == 0) values.RemoveAt(values.Count - 1);
                return Results.Json(values.Count == 0
                    ? new JsonObject { ["range"] = range, ["majorDimension"] = "ROWS" }
                    : new JsonObject { ["range"] = range, ["majorDimension"] = "ROWS", ["values"] = JsonSerializer.SerializeToNode(values) });
            }
        });

        app.MapPut("v4/spreadsheets/{id}/values/{range}", (string id, string range, string valueInputOption, JsonObject body) =>
        {
            var (sheetName, cells) = SheetsStandIn.SplitRange(range);
            // Only R1C1 ranges are accepted for writes, while the real API also takes A1 notation.
            var match = R1C1.Match(cells);
            if (string.IsNullOrEmpty(valueInputOption) || !match.Success)
            {
                return Results.BadRequest(new { error = new { code = 400, message = $"Unable to parse range: {range}" } });
            }

            var (top, left) = (int.Parse(match.Groups[1].Value) - 1, int.Parse(match.Groups[2].Value) - 1);
            var values = body["values"]?.AsArray() ?? [];
            var rows = standIn.Sheet(id, sheetName);
            lock (rows)
            {
                for (var r = 0; r < values.Count; r++)
                {
                    while (rows.Count <= top + r) rows.Add([]);
                    var row = rows[top + r];
                    var cellsOfRow = values[r]!.AsArray();
                    for (var c = 0; c < cellsOfRow.Count; c++)
                    {
                        while (row.Count <= left + c) row.Add("");
                        // Cells keep the sent text as is, while USER_ENTERED in the real API
                        // parses numbers, dates and formulas.
                        row[left + c] = CellText(cellsOfRow[c]);
                    }
                }
            }
            Console.WriteLine($"Sheets: {id} {range} <- {values.ToJsonString()}");
            return Results.Json(new { spreadsheetId = id, updatedRange = range, updatedRows = values.Count });
        });

        app.MapPost("v4/spreadsheets/{id}:batchUpdate", (string id, JsonObject body) =>
        {
            foreach (var request in body["requests"]?.AsArray() ?? [])
            {
                var repeatCell = request?["repeatCell"];
                if (repeatCell == null) continue;
                // Only the font colour is recorded; unlike the real API, no formatting is stored
                // and other request kinds are skipped.
                var color = repeatCell["cell"]?["userEnteredFormat"]?["textFormat"]?["foregroundColor"];
                var gridRange = repeatCell["range"];
                var line = $"{id} sheet {gridRange?["sheetId"]} row {gridRange?["startRowIndex"]} column {gridRange?["startColumnIndex"]}: font colour {color?.ToJsonString()}";
                standIn.FontColors.Enqueue(line);
                Console.WriteLine($"Sheets: {line}");
            }
            return Results.Json(new { spreadsheetId = id, replies = Array.Empty<object>() });
        });
    }

    private static string CellText(JsonNode cell) => cell?.GetValueKind() switch
    {
        null => "",
        JsonValueKind.True => "TRUE",
        JsonValueKind.False => "FALSE",
        JsonValueKind.String => cell.GetValue<string>(),
        _ => cell.ToJsonString()
    };
}

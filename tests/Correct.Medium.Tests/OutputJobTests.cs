/*
 * Runs one output handler at a time from start to finish. Each test builds a worker container from
 * a JSON outputs array, drops page files into the input folder and runs ProcessAsync once or
 * twice. It then reads what the output produced: files on disk for Excel and FileSystem, and
 * services held by the shared StandInFixture for GoogleSheets and Debug. A second pass over the
 * same container is used where an output must append to, or compare with, what an earlier pass
 * wrote.
 */
using Correct.Medium.Domain.Templates;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;
using StandInServer;
using Xunit;
using static Correct.Medium.Tests.TempWorker;

namespace Correct.Medium.Tests;

/// <summary>
/// Joining the Worker collection is what hands the constructor the shared StandInFixture instance.
/// </summary>
[Collection("Worker")]
public class OutputJobTests(StandInFixture standIn)
{
    [Fact]
    public async Task Excel_writes_document_rows_into_their_columns_and_appends_on_the_next_pass()
    {
        using var worker = new TempWorker();
        // Threshold 50 is tested against field confidences of 0.4 and the 0.9 default, so only the
        // Amount of A-1 falls below it and gets the red fill.
        using var container = worker.Build("""
            [ { "Type": "Excel", "Settings": { "FilePath": "{dir}/documents.xlsx",
                "ConfidenceSettings": { "Levels": [ { "Threshold": 50, "Color": "#FF0000" } ] },
                "FieldsSettings": { "DocType": { "ColumnIndex": 0 }, "InvoiceNumber": { "ColumnIndex": 1 }, "Amount": { "ColumnIndex": 2 } } } } ]
            """);
        // Pages are joined by a form feed, so this one input file carries two documents and a
        // single pass writes two rows.
        worker.Drop("a.txt", Doc("Act", Field("InvoiceNumber", "A-1"), Field("Amount", "10", 0.4)), Doc("Act", Field("InvoiceNumber", "A-2")));
        await ProcessAsync(container);
        // The second file goes through a separate pass on the same container and workbook path, so
        // its row must follow the two already written.
        worker.Drop("b.txt", Doc("Bill", Field("InvoiceNumber", "B-1")));
        await ProcessAsync(container);

        using var workbook = new XSSFWorkbook(worker.Path("documents.xlsx"));
        var sheet = workbook.GetSheetAt(0);
        // Reads rows 1 to 3 and leaves row 0 unchecked; a missing Amount cell prints as empty,
        // which gives the trailing space in the A-2 and B-1 strings.
        var rows = Enumerable.Range(1, 3).Select(i => sheet.GetRow(i)).ToList();
        Assert.Equal(["Act A-1 10", "Act A-2 ", "Bill B-1 "], rows.Select(r => $"{r.GetCell(0)} {r.GetCell(1)} {r.GetCell(2)}"));
        // There is no row 4, so the second pass appended one row instead of rewriting or repeating
        // the first two.
        Assert.Null(sheet.GetRow(4));
        // ARGBHex starts with the two alpha digits, which [2..] cuts off so only the
        // red-green-blue part is compared.
        Assert.Equal("FF0000", ((XSSFColor)rows[0].GetCell(2).CellStyle.FillForegroundColorColor).ARGBHex[2..]);
        // The InvoiceNumber cell, at the 0.9 default confidence, keeps the workbook's default
        // style at index 0.
        Assert.Equal(0, rows[0].GetCell(1).CellStyle.Index);
    }

    /// <summary>
    /// Single gives each loose page its own PDF, and the second name takes a _1 suffix before the
    /// extension; MultiFile puts both loose pages into one PDF of two pages.
    /// </summary>
    [Theory]
    [InlineData(FileGroupTypes.Single, new[] { "scan.txt.pdf", "scan.txt_1.pdf" }, 1)]
    [InlineData(FileGroupTypes.MultiFile, new[] { "scan.txt.pdf" }, 2)]
    public async Task FileSystem_saves_a_pdf_per_document_grouped_unrecognized_pages_and_the_raw_result(FileGroupTypes groupType, string[] unrecognized, int pagesEach)
    {
        using var worker = new TempWorker();
        // With $$ only double-brace holes interpolate, so {{groupType}} is filled in while the
        // single-brace template variables reach the worker as written. Amount is never recognized,
        // so {fld.Amount} becomes the UnrecognizedFieldTemplate value none.
        using var container = worker.Build($$"""
            [ { "Type": "FileSystem", "Settings": {
                "DocumentFilePathTemplate": "{dir}/out/{DocType}/{fld.InvoiceNumber}_{fld.Amount}_{ReceivedAt:Y}.pdf",
                "UnrecognizedFilePathTemplate": "{dir}/out/unrecognized/{SourceFileName}.pdf",
                "RecognitionResultFilePathTemplate": "{dir}/out/raw/{PackageId}.json",
                "UnrecognizedFieldTemplate": "none", "UnrecognizedFilesGroupType": "{{groupType}}" } } ]
            """);
        // One recognized page is followed by two pages that are not document JSON, and those two
        // come back unrecognized.
        worker.Drop("scan.txt", Doc("Act", Field("InvoiceNumber", "A-1")), "first loose page", "second loose page");

        await ProcessAsync(container);

        Assert.Equal([$"A-1_none_{DateTime.Now.Year}.pdf"], worker.Names("out/Act"));
        // The /Count entry of the PDF page tree gives the page count, so the document file holds
        // exactly one page.
        Assert.Contains("/Count 1 ", File.ReadAllText(worker.Path($"out/Act/A-1_none_{DateTime.Now.Year}.pdf")));
        Assert.Equal(unrecognized, worker.Names("out/unrecognized"));
        Assert.All(unrecognized, f => Assert.Contains($"/Count {pagesEach} ", File.ReadAllText(worker.Path($"out/unrecognized/{f}"))));
        // In both grouping modes the PDF text literal of the second loose page must be in the last
        // unrecognized file.
        Assert.Contains("(second loose page)", File.ReadAllText(worker.Path($"out/unrecognized/{unrecognized[^1]}")));
        // The raw recognition result is saved once per package under its PackageId and keeps the
        // Recognized state text.
        Assert.Contains("\"Recognized\"", File.ReadAllText(worker.Path($"out/raw/{Path.GetFileName(Assert.Single(worker.Names("out/raw")))}")));
    }

    [Fact]
    public async Task FileSystem_keeps_documents_whose_cleaned_names_meet_and_fails_the_package_when_a_save_fails()
    {
        using var worker = new TempWorker();
        // A plain file named blocker makes every path under {dir}/blocker impossible to create, so
        // saving the unrecognized page of b.txt fails.
        File.WriteAllText(worker.Path("blocker"), "");
        // The ? in the document template does not reach the saved names. Both A-1 documents would
        // land on the same path, so the second takes the _1 suffix.
        using var container = worker.Build("""
            [ { "Type": "FileSystem", "Settings": { "DocumentFilePathTemplate": "{dir}/out/{fld.InvoiceNumber}?.pdf",
                "UnrecognizedFilePathTemplate": "{dir}/blocker/{SourceFileName}.pdf", "UnrecognizedFieldTemplate": "none" } } ]
            """);
        worker.Drop("a.txt", Doc("Act", Field("InvoiceNumber", "A-1")), Doc("Act", Field("InvoiceNumber", "A-1")));
        // a.txt holds only recognized documents, so its package succeeds and the file lands in
        // success under a suffixed name.
        await ProcessAsync(container);
        worker.Drop("b.txt", "loose page");
        await ProcessAsync(container);

        Assert.Equal(["A-1.pdf", "A-1_1.pdf"], worker.Names("out"));
        Assert.Single(worker.Names("success"), f => f.StartsWith("a_"));
        // One failed save fails the whole package of b.txt, which moves that file to error.
        Assert.Single(worker.Names("error"), f => f.StartsWith("b_"));
    }

    [Fact]
    public async Task GoogleSheets_writes_rows_routes_them_by_sheet_conditions_and_flags_duplicates()
    {
        using var worker = new TempWorker();
        // A fresh sheet id keeps this run's rows apart from anything else the shared SheetsStandIn
        // holds.
        var sheetId = Guid.NewGuid().ToString("N");
        using var container = worker.Build($$"""
            [ { "Type": "GoogleSheets", "Settings": { "BaseUri": "{{StandInServer.Program.DefaultUrl}}/", "SheetId": "{{sheetId}}",
                "ConfidenceSettings": { "Levels": [ { "Threshold": 50, "Color": "#FF0000" } ] },
                "DuplicateDocumentSettings": { "MonitoringPeriodInDays": 30 },
                "SheetsSettings": { "Sheets": [ { "Name": "Acts", "Conditions": [ { "Field": "DocType", "Regex": "^Act$" } ] } ] },
                "FieldsSettings": { "DocType": { "ColumnIndex": 0 }, "InvoiceNumber": { "ColumnIndex": 1 }, "ReceivedAt": { "ColumnIndex": 2 }, "IsDuplicate": { "ColumnIndex": 3 } } } } ]
            """);
        // The same two documents go out on both passes. On the second pass InvoiceNumber, marked
        // UseToCompareForDuplicate in TempWorker, matches within the 30-day period, so IsDuplicate
        // becomes TRUE.
        var pages = new[] { Doc("Act", Field("InvoiceNumber", "A-1", 0.4)), Doc("Bill", Field("InvoiceNumber", "B-1")) };
        worker.Drop("a.txt", pages);
        await ProcessAsync(container);
        worker.Drop("b.txt", pages);
        await ProcessAsync(container);

        var sheets = standIn.App.Services.GetRequiredService<SheetsStandIn>();
        // Matches the D.MTH.Y template that TempWorker gives to ReceivedAt.
        var today = DateTime.Now.ToString("dd.MM.yyyy");
        // Bill matches no sheet condition and lands in the sheet read with a null name, while Act
        // matches ^Act$ and lands in Acts.
        Assert.Equal([["Bill", "B-1", today, ""], ["Bill", "B-1", today, "TRUE"]], sheets.Sheet(sheetId, null));
        Assert.Equal([["Act", "A-1", today, ""], ["Act", "A-1", today, "TRUE"]], sheets.Sheet(sheetId, "Acts"));
        // Sheet 1 is Acts: A-1 at confidence 0.4 is under the 50 threshold and gets red text,
        // while B-1 at the 0.9 default on sheet 0 gets black.
        Assert.Contains($"{sheetId} sheet 1 row 0 column 1: font colour {{\"red\":1.0,\"green\":0.0,\"blue\":0.0,\"alpha\":1.0}}", sheets.FontColors);
        Assert.Contains($"{sheetId} sheet 0 row 0 column 1: font colour {{\"red\":0.0,\"green\":0.0,\"blue\":0.0,\"alpha\":1.0}}", sheets.FontColors);
    }

    [Fact]
    public async Task Debug_posts_both_comparisons_of_the_first_two_documents()
    {
        using var worker = new TempWorker();
        using var container = worker.Build("""[ { "Type": "Debug", "Settings": {} } ]""");
        // The fixture is shared across the collection, so earlier posts are cleared before this
        // run's posts are counted.
        var received = standIn.App.Services.GetRequiredService<ReconciliationStandIn>().Received;
        received.Clear();
        // The first document's table-0 fields form its Left side. Rows 1 and 2 become the ids
        // 0_first and 1_first, and the row without Name1 ends with an empty OperationText.
        worker.Drop("act.txt",
            Doc("Act", Field("ContractNumber", "C-1", table: 0), Field("FinalBalanceDebit1", "100", table: 0),
                Field("Debit1", "40", table: 0, row: 1), Field("Name1", "Payment", table: 0, row: 1), Field("Debit1", "60", table: 0, row: 2)),
            Doc("Act", Field("ContractNumber", "C-1"), Field("Credit1", "40", table: 0, row: 1)));

        await ProcessAsync(container);

        var comparisons = received.ToArray();
        // Two posts are expected, with each of the first two documents sent once as main and once
        // as toCompare.
        Assert.Equal(2, comparisons.Length);
        var first = comparisons[0]["main"]!["Table"]!["Parts"]![0]!;
        // ContractNumber becomes CauseNumber, and FinalBalanceDebit1 becomes FinalBalanceDebit
        // with the value 100.
        Assert.Equal(("C-1", 100m), ((string)first["CauseNumber"], (decimal)first["Left"]!["FinalBalanceDebit"]));
        Assert.Equal(["0_first:40:Payment", "1_first:60:"], first["Left"]!["Rows"]!.AsArray().Select(r => $"{r!["Id"]}:{r["Debit"]}:{r["OperationText"]}"));
        var second = comparisons[0]["toCompare"]!["Table"]!["Parts"]![0]!;
        Assert.Equal("C-1", (string)second["CauseNumber"]);
        Assert.Equal("0_second", (string)second["Left"]!["Rows"]![0]!["Id"]);
        // The second post swaps the roles, so its toCompare equals the first post's main.
        Assert.Equal(comparisons[0]["main"]!.ToJsonString(), comparisons[1]["toCompare"]!.ToJsonString());
        // The single-document case in WorkerJobTests ends in error, but with two documents this
        // package succeeds.
        Assert.Empty(worker.Names("error"));
    }
}

/*
 * Checks template filling and field lookup without the worker, against one fixed
 * RecognizedDocument shared by every case. TemplateProcessor fills braced variables from
 * TemplateData. GetField resolves a value and confidence by source type and applies regex,
 * replacements and a template; FieldSettingsResolver supplies settings when a SetField source
 * names another field. The remaining cases cover the required-field check and DateHelper's custom
 * date formats.
 */
using System.Globalization;
using Correct.Medium.App.Worker.Autofac;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using Correct.Medium.Domain.Templates;
using Correct.Medium.Domain.Templates.Extensions;
using Xunit;

namespace Correct.Medium.Tests;

public class TemplateRulesTests
{
    private readonly ITemplateProcessor _processor = new TemplateProcessor();

    /// <summary>
    /// scan.pdf is the source file name and scan_1.pdf the current one, read back by
    /// SourceFileName, CurrentFileNameWithExtension and the OriginalFileName source. The two Tag
    /// fields show how repeated keys are joined, and Name sits in table row 1.
    /// </summary>
    private static readonly RecognizedDocument Document = new()
    {
        DocType = "Act",
        Pages = [new DocumentPage(new InputFile("scan.pdf", [], "/in/scan_1.pdf"), 1)],
        Fields =
        [
            new RecognizedField { Key = "Number", Value = "No 123-A", Confidence = 0.8f },
            new RecognizedField { Key = "Date", Value = "05.08.2026", Confidence = 0.6f },
            new RecognizedField { Key = "Tag", Value = "x" },
            new RecognizedField { Key = "Tag", Value = "y" },
            new RecognizedField { Key = "Name", Value = "row", TableRow = 1, Confidence = 0.3f }
        ],
        Codes = [new Code { Type = "CODE_128", Value = "BC-9" }],
        StampsCorresponding = new StampsCorresponding { ContractorStamp = new Stamp { Corresponds = true, Confidence = 0.5f } }
    };

    /// <summary>
    /// A null map gives an empty resolver, so SetField sources find nothing unless a case passes
    /// its own map.
    /// </summary>
    private static FieldSettingsResolver Resolver(Dictionary<string, FieldSettings> fields = null) => new(fields ?? []);

    private static FieldSettings From(FieldSourceTypes type, FieldSourceSettings source = null) => new() { Sources = new Dictionary<FieldSourceTypes, FieldSourceSettings> { [type] = source ?? new() } };

    /// <summary>
    /// Calls GetField with 5 as its first argument and keeps only value and confidence; key
    /// defaults to Number and no row is given.
    /// </summary>
    private (string, float?) Get(FieldSettings settings, string key = "Number", FieldSettingsResolver resolver = null, int? row = null)
    {
        var (value, confidence, _) = Document.GetField(5, key, settings, _processor, resolver ?? Resolver(), row);
        return (value, confidence);
    }

    [Fact]
    public void Template_processor_fills_system_custom_and_field_variables()
    {
        // ToLocalTime makes the expected strings below use the same local clock that the processor
        // formats.
        var data = new TemplateData(7, new DateTimeOffset(2026, 2, 3, 4, 5, 6, TimeSpan.Zero).ToLocalTime(), Document, new Dictionary<string, string> { ["value"] = "v" });
        var receivedAt = data.ReceivedAt.LocalDateTime;

        // Plain {ReceivedAt} takes the default YMTHD format, printed like yyyyMMdd. {fld.Date:Y Q
        // MTH} reads the Date field and gives quarter 3 for month 08. {fld.Missing} takes the none
        // placeholder.
        var result = _processor.Process("{PackageId}/{DocType}/{SourceFileName}/{CurrentFileNameWithExtension}/{Barcode}/{ReceivedAt:Y-MTH-D H.M.S}/{ReceivedAt}/{value}/{fld.Date:Y Q MTH}/{fld.Missing}",
            data, "none", Resolver());

        Assert.Equal($"7/Act/scan.pdf/scan_1.pdf/BC-9/{receivedAt:yyyy-MM-dd HH.mm.ss}/{receivedAt:yyyyMMdd}/v/2026 3 08/none", result);
        // An unknown variable becomes ERR rather than the unrecognized-field placeholder.
        Assert.Equal("a ERR b", _processor.Process("a {Unknown} b", data, "none", Resolver()));
        Assert.Equal("D.MTH.Y", _processor.GetFieldFormat("{ReceivedAt:D.MTH.Y}"));
        Assert.Equal("YMTHD", _processor.GetFieldFormat("{ReceivedAt}"));
        Assert.Equal("YMTHD", _processor.GetFieldFormat(null));

        var culture = CultureInfo.CurrentCulture;
        // MTHN prints the month name in the current culture, so en-US is set here to fix the
        // expected text. It is restored in finally because the setting stays on this thread for
        // later cases.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        try
        {
            var december = new TemplateData(7, new DateTimeOffset(2026, 12, 5, 12, 0, 0, TimeSpan.Zero).ToLocalTime(), Document);
            Assert.Equal("05 December 2026", _processor.Process("{ReceivedAt:D MTHN Y}", december, "none", Resolver()));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void GetField_reads_each_source_type()
    {
        // Code reads the codes and RowName reads the Name field, so the SetField cases can resolve
        // them by name.
        var resolver = Resolver(new() { ["Code"] = From(FieldSourceTypes.Codes), ["RowName"] = From(FieldSourceTypes.Relative, new() { FieldKey = "Name" }) });

        Assert.Equal(("No 123-A", 0.8f), Get(new FieldSettings()));
        // Neither Tag field has a confidence set; their values join as x, y and the result carries
        // null.
        Assert.Equal(("x, y", null), Get(new FieldSettings(), "Tag"));
        Assert.Equal(("row", 0.3f), Get(new FieldSettings(), "Name", row: 1));
        // The lower-case key doctype reaches the document's DocType, with null confidence.
        Assert.Equal(("Act", null), Get(new FieldSettings(), "doctype"));
        // Keys match regardless of case, so number finds Number.
        Assert.Equal(("No 123-A", 0.8f), Get(From(FieldSourceTypes.Relative, new() { FieldKey = "number" })));
        Assert.Equal(("x, y", null), Get(From(FieldSourceTypes.Relative, new() { FieldKey = "Tag" })));
        Assert.Equal(("row", 0.3f), Get(From(FieldSourceTypes.Relative, new() { FieldKey = "Name" }), row: 1));
        // SetField takes RowName's settings from the resolver and returns the Name value of row 1,
        // but with confidence 1 instead of its own 0.3.
        Assert.Equal(("row", 1f), Get(From(FieldSourceTypes.SetField, new() { Name = "RowName" }), resolver: resolver, row: 1));
        Assert.Equal(("BC-9", 1f), Get(From(FieldSourceTypes.Codes)));
        // OriginalFileName gives the source name scan.pdf, not the current scan_1.pdf.
        Assert.Equal(("scan.pdf", 1f), Get(From(FieldSourceTypes.OriginalFileName)));
        Assert.Equal(("BC-9", 1f), Get(From(FieldSourceTypes.SetField, new() { Name = "Code" }), resolver: resolver));
        Assert.Equal(("True", 1f), Get(From(FieldSourceTypes.StampsCorresponding, new() { FieldKey = "ContractorStamp" })));
        // A _confidence suffix on the stamp key returns the stamp's confidence in place of its
        // Corresponds flag.
        Assert.Equal(("0.5", 1f), Get(From(FieldSourceTypes.StampsCorresponding, new() { FieldKey = "contractorstamp_confidence" })));
    }

    [Fact]
    public void GetField_applies_regex_replacements_template_and_falls_to_the_next_source()
    {
        FieldSettings Relative(string key, string regex = null, params FieldReplacement[] replacements) =>
            From(FieldSourceTypes.Relative, new() { FieldKey = key, Regex = regex, Replacements = replacements });

        // With a capture group the first group is kept (123); without one the whole match is kept
        // (123-A).
        Assert.Equal("123", Get(Relative("Number", @"(\d+)-")).Item1);
        Assert.Equal("123-A", Get(Relative("Number", @"\d+-\w")).Item1);
        // The empty-From entry acts as a default: when No is present it is passed over and the
        // result is #123-A, and when Z is absent the result is default.
        Assert.Equal("#123-A", Get(Relative("Number", null, new FieldReplacement { From = "No ", To = "#" }, new FieldReplacement { From = "", To = "default" })).Item1);
        Assert.Equal("default", Get(Relative("Number", null, new FieldReplacement { From = "Z", To = "#" }, new FieldReplacement { From = "", To = "default" })).Item1);
        // A missing field is matched by a From of null and gives n/a; with no replacements it
        // stays null.
        Assert.Equal("n/a", Get(Relative("Missing", null, new FieldReplacement { From = "null", To = "n/a" })).Item1);
        Assert.Null(Get(From(FieldSourceTypes.Relative, new() { FieldKey = "Missing" })).Item1);

        var fallback = new FieldSettings
        {
            Template = "[{value}]",
            Sources = new Dictionary<FieldSourceTypes, FieldSourceSettings>
            {
                [FieldSourceTypes.Relative] = new() { FieldKey = "Missing", Replacements = [] },
                [FieldSourceTypes.Codes] = new()
            }
        };
        // Relative finds no Missing field, so the Codes source supplies BC-9 with confidence 1 and
        // the template wraps it in brackets.
        Assert.Equal(("[BC-9]", 1f), Get(fallback));
    }

    [Fact]
    public void AllRequiredFieldsHasValue_checks_only_required_fields()
    {
        var required = new FieldSettings { Required = true };
        // Missing has no value, but only a Required entry turns the check false.
        Assert.True(Document.AllRequiredFieldsHasValue(5, _processor, Resolver(new() { ["Number"] = required, ["Missing"] = new FieldSettings() })));
        Assert.False(Document.AllRequiredFieldsHasValue(5, _processor, Resolver(new() { ["Number"] = required, ["Missing"] = required })));
    }

    [Fact]
    public void DateHelper_parses_quarters_and_month_names()
    {
        Assert.Equal(new DateTime(2026, 8, 5, 14, 30, 0), DateHelper.GetDateTimeByCustomFormat("05.08.2026 14:30", "D.MTH.Y H:M"));
        // Q fixes no day, so quarter 3 with month 08 parses to the first day of that month.
        Assert.Equal(new DateTime(2026, 8, 1), DateHelper.GetDateTimeByCustomFormat("3.08.2026", "Q.MTH.Y"));
        // MTHN parses a month written by name, and this one is expected as month 3.
        Assert.Equal(new DateTime(2026, 3, 5), DateHelper.GetDateTimeByCustomFormat("05 марта 2026", "D MTHN Y"));
    }
}

/*
 * Appends recognition results to an xlsx workbook at the configured path, creating the file and a
 * sheet when it is missing. Handle finds the first empty row and writes one Excel row per
 * recognized table row of each document. It places each configured field in its column and fills
 * the cell with a color chosen from confidence levels. It then writes the workbook back to the
 * same path. OnError and OnSuccess do nothing, and Validate reports no warnings or errors.
 */
using System;
using System.IO;
using System.Linq;
using Correct.InfraCore.Logging;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using Correct.Medium.Domain.Templates;
using Correct.Medium.Domain.Validation;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Correct.Medium.Handlers.Output.Excel;

public class ExcelHandler : IOutputHandler
{
    private readonly HandlerSettings _settings;
    private readonly IFieldSettingsResolver _fieldSettingsResolver;
    private readonly ITemplateProcessor _processor;

    public ExcelHandler(
        HandlerSettings settings,
        IFieldSettingsResolver fieldSettingsResolver,
        ITemplateProcessor processor)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _fieldSettingsResolver = fieldSettingsResolver ?? throw new ArgumentNullException(nameof(fieldSettingsResolver));
        _processor = processor;
    }

    /// <summary>
    /// Matches the key that HandlerModule registers the handler under.
    /// </summary>
    public string Key => "Excel";

    public void OnError(InputData data)
    {
    }

    public ValidationResult Validate()
    {
        return new ValidationResult(Enumerable.Empty<ValidationWarning>(), Enumerable.Empty<ValidationError>());
    }

    public void Handle(InputData data, RecognitionResult recognitionResult)
    {
        // An existing file is parsed from the open stream and the configured sheet is used, or
        // sheet 0 when none is set.
        bool newWorkbook = !File.Exists(_settings.FilePath);
        var fileMode = newWorkbook ? FileMode.Create : FileMode.Open;
        using var fileStream = new FileStream(_settings.FilePath, fileMode, FileAccess.ReadWrite);
        using var workbook = fileMode == FileMode.Create
            ? new XSSFWorkbook()
            : new XSSFWorkbook(fileStream);

        ISheet sheet = newWorkbook
            ? workbook.CreateSheet("Лист 1")
            : workbook.GetSheetAt(_settings.SheetIndex ?? 0);

        // FindEmptyRow never returns 0, so writing starts at row 1 or later.
        int rowIndex = FindEmptyRow(sheet);

        foreach (var recognizedDoc in recognitionResult.Documents)
        {
            // Any key starting with Table_ lets a document expand into several rows.
            bool recognizeWithTable = _settings.FieldsSettings.Any(f => f.Key.StartsWith("Table_"));
            int tableRowsCount = 0;
            try
            {
                if (recognizeWithTable)
                {
                    var fields = recognizedDoc.Fields.Where(f => f.TableRow.HasValue).ToList();
                    if (fields.Any())
                    {
                        // The highest table row index among fields. A failure here is only logged
                        // and leaves the count at 0, so the document still yields one row.
                        tableRowsCount = fields.Max(f => f.TableRow!.Value);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.GetLogger().Warning("Непредвиденная ошибка при попытке подсчета кол-ва распознанных строк", exception: e);
            }

            // The bound is inclusive: table rows 0, 1 and 2 give a maximum of 2 and three Excel
            // rows.
            for (int i = 0; i <= tableRowsCount; i++)
            {
                var excelRow = sheet.CreateRow(rowIndex);
                foreach (var fieldSetting in _settings.FieldsSettings)
                {
                    var fieldGroupSettings = _fieldSettingsResolver.Resolve(fieldSetting.Key);
                    // Table_ fields get the current row index and a name without the prefix, so
                    // Table_Amount becomes Amount. Other fields are requested with a null index on
                    // every row.
                    var tableRowIndex = fieldSetting.Key.StartsWith("Table_") ? i : (int?) null;
                    var fieldName = fieldSetting.Key.StartsWith("Table_") ? fieldSetting.Key.Substring("Table_".Length) : fieldSetting.Key;
                    var field = recognizedDoc.GetField(recognitionResult.PackageId, fieldName, fieldGroupSettings, _processor, _fieldSettingsResolver, tableRowIndex);
                    // Blank values leave the cell uncreated.
                    if (!string.IsNullOrWhiteSpace(field.recognized))
                    {
                        int columnIndex = fieldSetting.Value.ColumnIndex;
                        var cell = excelRow.CreateCell(columnIndex);
                        cell.SetCellValue(field.recognized);
                        var confidence = field.confidence;
                        // Levels are sorted by threshold, and the first one at or above the
                        // confidence as a percentage wins. With levels 50 and 80, confidence 0.72
                        // gives 72 and picks 80. Above every threshold, black is used.
                        var color = _settings.ConfidenceSettings.Levels
                            .OrderBy(l => l.Threshold)
                            .FirstOrDefault(l => (confidence * 100) <= l.Threshold)?.Color ?? "000000";
                        if (color.StartsWith("#"))
                        {
                            color = color.Substring(1);
                        }

                        // Black means no fill. Any other color is read as six hex digits, two per
                        // channel, so FF8000 gives 255, 128, 0. A new style is created for each
                        // colored cell.
                        if (color != "000000")
                        {
                            byte red = Convert.FromHexString(new string(color.Take(2).ToArray())).Single();
                            byte green = Convert.FromHexString(new string(color.Skip(2).Take(2).ToArray())).Single();
                            byte blue = Convert.FromHexString(new string(color.Skip(4).Take(2).ToArray())).Single();
                            var cellColor = new XSSFColor(new[] { red, green, blue });
                            var cellStyle = (XSSFCellStyle)workbook.CreateCellStyle();
                            cellStyle.SetFillForegroundColor(cellColor);
                            cell.CellStyle = cellStyle;
                        }
                    }
                }

                rowIndex++;
            }
        }

        // A new workbook goes to the stream it was created on. An existing one was read from
        // fileStream, so it is written through a second stream that truncates the file.
        if (fileMode == FileMode.Create)
        {
            workbook.Write(fileStream);
        }
        else
        {
            using var outputStream = new FileStream(_settings.FilePath, FileMode.Create, FileAccess.Write);
            workbook.Write(outputStream);
        }
    }

    /// <summary>
    /// Scans from row 1 onward and returns the first index whose row is missing or has no cells.
    /// </summary>
    private int FindEmptyRow(ISheet sheet, int columnsCount = 0)
    {
        int index = 0;
        bool rowHasValue;
        do
        {
            index++;
            var row = sheet.GetRow(index);
            rowHasValue = row != null && row.Cells.Any(c => c != null);
        } while (rowHasValue);

        return index;
    }

    public void OnSuccess(InputData inputData, RecognitionResult recognitionResult)
    {
    }
}

/*
 * Writes a package's recognized documents to a Google Sheets spreadsheet, appending one row per
 * document. Handle sends each document to the first configured sheet whose regex conditions all
 * match its field values; a trailing unnamed sheet catches the rest. For each sheet it reads the
 * existing rows to find where to append, builds cells column by column from FieldsSettings, and
 * collects a font-colour request for each non-empty cell based on its confidence. With duplicate
 * settings present, new rows matching a recent existing row or an earlier new row get their flag
 * column set. Reads and writes are retried up to ten times with fixed pauses.
 */
using Correct.InfraCore.Logging;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Configuration.Sheets;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using Correct.Medium.Domain.Templates;
using Correct.Medium.Domain.Templates.Extensions;
using Correct.Medium.Domain.Validation;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using static Google.Apis.Sheets.v4.SpreadsheetsResource;
using Sheet = Correct.Medium.Domain.Configuration.Sheets.Sheet;

namespace Correct.Medium.Handlers.Output.GoogleSheets
{
    public class GoogleSheetsOutputHandler : IOutputHandler
    {
        private readonly HandlerSettings _settings;

        private readonly IFieldSettingsResolver _fieldSettingsResolver;

        private readonly ITemplateProcessor _templateProcessor;

        private readonly SheetsService _client;

        public GoogleSheetsOutputHandler(SheetsService client, HandlerSettings settings, IFieldSettingsResolver fieldSettingsResolver, ITemplateProcessor templateProcessor)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _fieldSettingsResolver = fieldSettingsResolver ?? throw new ArgumentNullException(nameof(fieldSettingsResolver));
            _templateProcessor = templateProcessor ?? throw new ArgumentNullException(nameof(templateProcessor));
            _client = client;
        }

        public void Handle(InputData data, RecognitionResult recognitionResult)
        {
            var recognizedDocuments = recognitionResult.Documents;

            // The extra sheet has no name and no conditions. All over an empty set is true, so it
            // takes every document no earlier sheet claimed, and its range has no sheet prefix.
            var sheets = _settings.SheetsSettings?.Sheets.Concat(new[] { new Sheet { Conditions = Enumerable.Empty<Condition>() } })
                         ?? new[] { new Sheet { Conditions = Enumerable.Empty<Condition>() } };
            foreach (var sheet in sheets)
            {
                var filteredDocuments = GetSheetDocuments(recognizedDocuments, sheet, recognitionResult.PackageId).ToList();

                // Removing claimed documents means each document is written to one sheet at most,
                // the first that matches.
                recognizedDocuments = recognizedDocuments.Except(filteredDocuments).ToList();

                var range = "A1:Z";

                range = sheet.Name != null
                    ? $"{sheet.Name}!{range}"
                    : range;

                var oldvalues = GetValues(range);
                // rowsCount is the number of rows returned from A1:Z; new rows start right after
                // them.
                var rowsCount = oldvalues != null && oldvalues.Any() ? oldvalues.Count : 0;
                // The column count is the highest configured zero-based ColumnIndex plus one. For
                // example, indexes 0, 2 and 5 give 6 columns, with the gaps written as empty
                // cells.
                var colsCount = _settings.FieldsSettings.Max(s => s.Value.ColumnIndex) + 1;
                var updateFontColorRequests = new List<Request>();
                // Formatting requests address sheets by numeric id rather than title, so a named
                // sheet's id is looked up in the spreadsheet metadata; the unnamed sheet uses id
                // 0.
                var gridSheetId = sheet.Name != null
                    ? _client.Spreadsheets.Get(_settings.SheetId).Execute().Sheets.First(s => s.Properties.Title == sheet.Name).Properties.SheetId
                    : 0;

                var newvalues = GetValues(recognitionResult, filteredDocuments, rowsCount, colsCount, updateFontColorRequests, gridSheetId);

                if (_settings.DuplicateDocumentSettings != null)
                    newvalues = CheckForDuplicate(oldvalues, newvalues);

                // R1C1 notation with 1-based rows: with 5 existing rows, 3 new rows and 4 columns
                // this is R6C1:R8C4.
                var newRange = $"R{rowsCount + 1}C1:R{rowsCount + newvalues.Count}C{colsCount}";
                if (sheet.Name != null)
                    newRange = $"{sheet.Name}!{newRange}";

                if (newvalues != null && newvalues.Any())
                {
                    var response = SendRepeatableRequests(updateFontColorRequests, newvalues, newRange);

                    LogManager
                        .GetLogger()
                        .Debug($"В Google Sheets записаны документы пакета {recognitionResult.PackageId} в диапазон ячеек {newRange}. " +
                            $"Записано строк: {response?.UpdatedRows?.ToString() ?? "ни одной"}");
                }
            }
        }

        /// <summary>
        /// Marks, in place, each new row that equals an existing row received within the monitoring
        /// period or any new row before it. Only columns whose field settings set
        /// UseToCompareForDuplicate are compared.
        /// </summary>
        private IList<IList<object>> CheckForDuplicate(IList<IList<object>>? oldvalues, IList<IList<object>> newvalues)
        {
            var dateFormat = _templateProcessor.GetFieldFormat(_fieldSettingsResolver.Resolve(_settings.DuplicateDocumentSettings.NameOfColumnWithDateReceived).Template);
            var DateColumnIndex = GetReceiveDateColumnIndex();
            // For example, MonitoringPeriodInDays = 30 keeps only old rows dated within the last
            // 30 days as candidates.
            var ReceiveDatePeriodStart = DateTime.Now.AddDays(- _settings.DuplicateDocumentSettings.MonitoringPeriodInDays);
            for (int i = 0; i < newvalues.Count; i++)
            {
                var newrow = newvalues[i];
                // Old rows too short to hold the date column, or whose date fails to parse
                // (MinValue), never count as candidates.
                bool isDuplicate = (oldvalues ?? Enumerable.Empty<IList<object>>()).Where(r => DateColumnIndex < r.Count && GetReceiveDateValue(r[DateColumnIndex], dateFormat) >= ReceiveDatePeriodStart).Any(r => RowEquals(r, newrow)) 
                    | newvalues.Where((r,j) => j < i).Any(r => RowEquals(r, newrow));

                if (isDuplicate) OnDuplicate(ref newvalues, i);
            }

            return newvalues;
        }

        /// <summary>
        /// Sets the configured duplicate flag column of the row to true. Throws if that column name
        /// is not a key of FieldsSettings.
        /// </summary>
        private void OnDuplicate(ref IList<IList<object>> newvalues, int rowindex)
        {
            var duplicateFlagColIndex = _settings.FieldsSettings.SingleOrDefault(f => f.Key == _settings.DuplicateDocumentSettings.ColumnNameWithDuplicateFlag).Value?.ColumnIndex;
            if (!duplicateFlagColIndex.HasValue)
                throw new ArgumentNullException("Столбец с именем: " + _settings.DuplicateDocumentSettings.ColumnNameWithDuplicateFlag + " не найдет в списке Fields у GoogleSheets");
            newvalues[rowindex][duplicateFlagColIndex.Value] = true;
        }
        private void OnUniqueDocument(ref IList<IList<object>> newvalues, int rowindex)
        {
            var duplicateFlagColIndex = _settings.FieldsSettings.SingleOrDefault(f => f.Key == _settings.DuplicateDocumentSettings.ColumnNameWithDuplicateFlag).Value?.ColumnIndex;
            if (!duplicateFlagColIndex.HasValue)
                throw new ArgumentNullException("Столбец с именем: " + _settings.DuplicateDocumentSettings.ColumnNameWithDuplicateFlag + " не найдет в списке Fields у GoogleSheets");
            newvalues[rowindex][duplicateFlagColIndex.Value] = false;
        }

        /// <summary>
        /// Compares over row1's length, finding the field that owns each column and skipping fields
        /// not marked for duplicate comparison. Values are compared as strings with all whitespace
        /// removed, so "12 345" equals "12345". Returns true when no compared column differs,
        /// including when none is compared.
        /// </summary>
        private bool RowEquals(IList<object> row1, IList<object> row2)
        {
            for (int i = 0; i < row1.Count; i++)
            {
                var (key, _) = _settings.FieldsSettings.SingleOrDefault(s => s.Value.ColumnIndex == i);

                var fieldSettings = _fieldSettingsResolver.Resolve(key);

                if (fieldSettings.UseToCompareForDuplicate.GetValueOrDefault())
                {
                    var rowValue1 = Regex.Replace(row1[i].ToString(), @"\s", "");
                    var rowValue2 = Regex.Replace(row2[i].ToString(), @"\s", "");

                    if (!rowValue1.Equals(rowValue2)) return false;
                }
            }
            return true;
        }

        private int GetReceiveDateColumnIndex()
        {
            string dateColumnName = null;
            try
            {
                dateColumnName = _settings.DuplicateDocumentSettings.NameOfColumnWithDateReceived;
                var field = _settings.FieldsSettings.SingleOrDefault(f => f.Key == dateColumnName);
                // If no field has that key, SingleOrDefault yields a default pair whose Value is
                // null, so this throws; the catch logs the error and rethrows.
                return field.Value.ColumnIndex;
            }
            catch
            {
                LogManager.GetLogger().Error("Непредвиденная ошибка. Столбец " + (dateColumnName != null ? " :" + dateColumnName : "") + ", содержащий дату записи документа в GoogleSheet не найден");
                throw;
            }
        }

        /// <summary>
        /// Parses a cell with the date field's template format. Any failure gives
        /// DateTime.MinValue, which is earlier than every monitoring period start.
        /// </summary>
        private DateTime GetReceiveDateValue(object DateFieldValue, string dateFormat)
        {
            try
            {
                return DateHelper.GetDateTimeByCustomFormat(DateFieldValue.ToString(), dateFormat);
            }
            catch
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Tries the read up to ten times with 3-second pauses and rethrows the tenth failure. The
        /// API omits values for an empty range, so the result may be null.
        /// </summary>
        private IList<IList<object?>>? GetValues(string range)
        {
            int count = 0;
            while (true)
            {
                try
                {
                    var request = _client.Spreadsheets.Values.Get(_settings.SheetId, range);
                    return request.Execute().Values;
                }
                catch
                {
                    LogManager.GetLogger().Warning($"Непредвиденная ошибка при попытке чтения из Google Sheets. Попытка {count + 1}/10");

                    if (count == 9)
                        throw;

                    Thread.Sleep(3000);
                    count++;
                    continue;
                }
            }
        }

        /// <summary>
        /// Uses the same ten-attempt policy as reading, with 10-second pauses. Each retry resends
        /// both the formatting batch and the values update.
        /// </summary>
        private UpdateValuesResponse? SendRepeatableRequests(List<Request> updateFontColorRequests, IList<IList<object>> newValues, string newRange)
        {
            UpdateValuesResponse response = null;
            int count = 0;
            while (true)
            {
                try
                {
                    response = SendRequests(updateFontColorRequests, newValues, newRange);
                }
                catch (Exception)
                {
                    LogManager.GetLogger().Warning($"Непредвиденная ошибка при попытке записи в Google Sheets. Попытка {count + 1}/10");

                    if (count == 9)
                        throw;

                    Thread.Sleep(10000);
                    count++;
                    continue;
                }
                return response;
            }
        }

        private UpdateValuesResponse? SendRequests(List<Request> updateFontColorRequests, IList<IList<object>> newValues, string newRange)
        {
            var batchRequest = new BatchUpdateSpreadsheetRequest
            {
                Requests = updateFontColorRequests
            };
            // Formatting is sent first. A repeat-cell request with the "*" mask sets every cell
            // field and clears any it leaves out, including the value, so values written
            // afterwards survive.
            var batchUpdateRequest = _client.Spreadsheets.BatchUpdate(batchRequest, _settings.SheetId);
            batchUpdateRequest.Execute();

            var valueInput = new ValueRange { Values = newValues, Range = newRange };
            var request = _client.Spreadsheets.Values.Update(valueInput, _settings.SheetId, newRange);
            // USER_ENTERED makes Sheets parse each string as if it were typed, so numbers, dates
            // and formulas become typed cells rather than text.
            request.ValueInputOption = ValuesResource.UpdateRequest.ValueInputOptionEnum.USERENTERED;
            return request.Execute();
        }

        /// <summary>
        /// Builds one row per document with exactly colsCount cells. Column c takes the field whose
        /// ColumnIndex is c (a null name if none) and that field's formatted value. Each non-blank
        /// cell also gets a font-colour request at zero-based grid row rowsCount + i, the same row
        /// the 1-based R1C1 range writes to.
        /// </summary>
        private IList<IList<object?>> GetValues(RecognitionResult recognitionResult, IEnumerable<RecognizedDocument> sheetDocs, int rowsCount, int colsCount, List<Request> updateFontColorRequests, int? gridSheetId)
        {
            return sheetDocs.Select((d, i) =>
            {
                var values = new List<string>();

                foreach (var columnIndex in Enumerable.Range(0, colsCount))
                {
                    var (fieldName, _) = _settings.FieldsSettings
                                            .SingleOrDefault(f => f.Value.ColumnIndex == columnIndex);

                    var fieldSettings = _fieldSettingsResolver.Resolve(fieldName);

                    var (value, confidence, __) = d.GetField(recognitionResult.PackageId, fieldName, fieldSettings, _templateProcessor, _fieldSettingsResolver);

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        updateFontColorRequests.Add(GenerateUpdateFontColorRequest(confidence, rowsCount + i, columnIndex, gridSheetId));
                        values.Add(value);
                    }
                    else
                    {
                        values.Add(string.Empty);
                    }
                }

                return (IList<object?>)new List<object?>(values);
            })
            .ToList();
        }

        /// <summary>
        /// Keeps documents whose field value is non-blank and matches the condition's regex for
        /// every condition; an empty condition list keeps all documents. The result is lazy and is
        /// evaluated by ToList in Handle.
        /// </summary>
        private IEnumerable<RecognizedDocument> GetSheetDocuments(IEnumerable<RecognizedDocument> documents, Sheet sheetSettings, int packageId)
        {
            return documents.Where(d => sheetSettings.Conditions.All(condition =>
            {
                var (fieldName, _) = _settings.FieldsSettings
                                        .SingleOrDefault(f => f.Key == condition.Field);

                var fieldSettings = _fieldSettingsResolver.Resolve(fieldName);

                var (value, _, __) = d.GetField(packageId, fieldName, fieldSettings, _templateProcessor, _fieldSettingsResolver);

                return !string.IsNullOrWhiteSpace(value) && new Regex(condition.Regex).IsMatch(value);
            }));
        }

        /// <summary>
        /// Picks the colour of the lowest threshold at or above the confidence as a percentage. For
        /// example, confidence 0.72 with thresholds 50, 80 and 100 gives 72 and the colour of level
        /// 80. No confidence, or no level high enough, gives black.
        /// </summary>
        private Request GenerateUpdateFontColorRequest(float? confidence, int row, int column, int? gridSheetId)
        {
            string? color;
            if (!confidence.HasValue)
            {
                color = "000000";
            }
            else
            {
                color = _settings.ConfidenceSettings.Levels.OrderBy(l => l.Threshold)
                    .FirstOrDefault(l => confidence * 100 <= l.Threshold)?.Color ?? "000000";
            }

            if (color.StartsWith("#"))
            {
                color = color[1..];
            }

            // Each pair of hex digits becomes one byte and then a 0–1 fraction: "FF8000" gives red
            // 1, green 128/255 ≈ 0.5 and blue 0.
            var red = Convert.FromHexString(new string(color.Take(2).ToArray())).Single();
            var green = Convert.FromHexString(new string(color.Skip(2).Take(2).ToArray())).Single();
            var blue = Convert.FromHexString(new string(color.Skip(4).Take(2).ToArray())).Single();

            return new Request()
            {
                RepeatCell = new RepeatCellRequest
                {
                    Fields = "*",
                    Range = new GridRange
                    {
                        SheetId = gridSheetId,
                        StartRowIndex = row,
                        EndRowIndex = row + 1,
                        StartColumnIndex = column,
                        EndColumnIndex = column + 1
                    },
                    Cell = new CellData
                    {
                        UserEnteredFormat = new CellFormat
                        {
                            TextFormat = new TextFormat
                            {
                                ForegroundColor = new Google.Apis.Sheets.v4.Data.Color
                                {
                                    Red = red / 255f,
                                    Blue = blue / 255f,
                                    Green = green / 255f,
                                    Alpha = 1
                                }
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// This handler does nothing after success or error.
        /// </summary>
        public void OnSuccess(InputData inputData, RecognitionResult recognitionResult)
        {
        }

        public string Key => "GoogleSheets";

        public void OnError(InputData inputData)
        {
        }

        /// <summary>
        /// Always reports no warnings and no errors.
        /// </summary>
        public ValidationResult Validate() => new ValidationResult(Enumerable.Empty<ValidationWarning>(), Enumerable.Empty<ValidationError>());
    }
}

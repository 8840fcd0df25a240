// Stand-in for the data classes of Google.Apis.Sheets.v4 that GoogleSheetsOutputHandler uses,
// with the API's camelCase JSON names.
using Newtonsoft.Json;

namespace Google.Apis.Sheets.v4.Data
{
    public class ValueRange
    {
        [JsonProperty("range")] public virtual string Range { get; set; }
        [JsonProperty("values")] public virtual IList<IList<object>> Values { get; set; }
    }

    /// <summary>
    /// Only updatedRows is mapped here; the library's class also carries the updated range, columns
    /// and cells.
    /// </summary>
    public class UpdateValuesResponse
    {
        [JsonProperty("updatedRows")] public virtual int? UpdatedRows { get; set; }
    }

    public class Spreadsheet
    {
        [JsonProperty("sheets")] public virtual IList<Sheet> Sheets { get; set; }
    }

    public class Sheet
    {
        [JsonProperty("properties")] public virtual SheetProperties Properties { get; set; }
    }

    public class SheetProperties
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        [JsonProperty("title")] public virtual string Title { get; set; }
    }

    public class BatchUpdateSpreadsheetRequest
    {
        [JsonProperty("requests")] public virtual IList<Request> Requests { get; set; }
    }

    /// <summary>
    /// Empty in this stub, unlike the library's class, which maps the replies and spreadsheet id of
    /// the answer.
    /// </summary>
    public class BatchUpdateSpreadsheetResponse
    {
    }

    public class Request
    {
        [JsonProperty("repeatCell")] public virtual RepeatCellRequest RepeatCell { get; set; }
    }

    public class RepeatCellRequest
    {
        [JsonProperty("range")] public virtual GridRange Range { get; set; }
        [JsonProperty("cell")] public virtual CellData Cell { get; set; }
        [JsonProperty("fields")] public virtual object Fields { get; set; }
    }

    public class GridRange
    {
        [JsonProperty("sheetId")] public virtual int? SheetId { get; set; }
        [JsonProperty("startRowIndex")] public virtual int? StartRowIndex { get; set; }
        [JsonProperty("endRowIndex")] public virtual int? EndRowIndex { get; set; }
        [JsonProperty("startColumnIndex")] public virtual int? StartColumnIndex { get; set; }
        [JsonProperty("endColumnIndex")] public virtual int? EndColumnIndex { get; set; }
    }

    public class CellData
    {
        [JsonProperty("userEnteredFormat")] public virtual CellFormat UserEnteredFormat { get; set; }
    }

    public class CellFormat
    {
        [JsonProperty("textFormat")] public virtual TextFormat TextFormat { get; set; }
    }

    public class TextFormat
    {
        [JsonProperty("foregroundColor")] public virtual Color ForegroundColor { get; set; }
    }

    public class Color
    {
        [JsonProperty("red")] public virtual float? Red { get; set; }
        [JsonProperty("green")] public virtual float? Green { get; set; }
        [JsonProperty("blue")] public virtual float? Blue { get; set; }
        [JsonProperty("alpha")] public virtual float? Alpha { get; set; }
    }
}

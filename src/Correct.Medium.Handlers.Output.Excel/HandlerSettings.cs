/*
 * Settings for the Excel handler: workbook path, optional sheet index, confidence color levels,
 * and output fields by name, where Table_ marks per-row fields.
 */
using System.Collections.Generic;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;

namespace Correct.Medium.Handlers.Output.Excel;

[HandlerSettings]
public class HandlerSettings
{
    public string FilePath { get; set; }
    public int? SheetIndex { get; set; }
    public ConfidenceSettings ConfidenceSettings { get; set; }
    public Dictionary<string, Field> FieldsSettings { get; set; }
}

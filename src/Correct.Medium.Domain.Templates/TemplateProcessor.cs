/*
 * Fills a template by replacing each {…} placeholder. Process finds the placeholders,
 * ProcessVariable decides for each one whether it is a system variable, a custom variable or a
 * recognized field, and FormatDate renders dates with the same tokens DateHelper parses. Field
 * placeholders go back through RecognizedDocumentExtensions.GetField, which may itself call
 * Process for a field's own template. A failing placeholder is logged and becomes ERR without
 * stopping the rest of the template.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Correct.InfraCore.Logging;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;

namespace Correct.Medium.Domain.Templates;

public class TemplateProcessor: ITemplateProcessor
{
    /// <summary>
    /// Splits a placeholder such as {fld.Date:D.MTH.Y} into isField (fld), name (Date) and format
    /// (D.MTH.Y); {fld.Car.vin} puts .vin in options, and {PackageId} yields only a name.
    /// </summary>
    private static Regex VarRegex = new Regex(@"{(?'isField'fld)?\.?(?'name'[^}:.]*)(?'options'\.[^:]*)*:?(?'format'.*)?}", RegexOptions.Compiled);
    private static Regex InvalidPathSymbolsRegex = new Regex(@"[/\:*?|\\]", RegexOptions.Compiled);
    private static Regex SymbolsToRemoveRegex = new Regex(@"""<>", RegexOptions.Compiled);

    private static string _defaultDatetimeFormat = "YMTHD";

    public string Process(string template, TemplateData data, string? unrecognizedFieldTemplate, IFieldSettingsResolver fieldSettingsResolver, int? rowIndex)
    {
        var result = Regex.Replace(template, @"({[^}]*})", m =>
        {
            try
            {
                return ProcessVariable(m.Value, data, unrecognizedFieldTemplate, fieldSettingsResolver, rowIndex);
            }
            catch (Exception e)
            {
                var logger = LogManager.GetLogger();

                logger.Warning("Ошибка при преобразовании шаблона", e);
                return "ERR";
            }
            
        });

        // Doubled backslashes are collapsed until none remain, so four in a row end as one; a
        // result that then starts with a backslash gets a second one prepended.
        while (result.Contains("\\\\"))
            result = result.Replace("\\\\", "\\");

        if (result.StartsWith("\\"))
            result = "\\" + result;

        return result;
    }

    public string GetFieldFormat(string template)
    {
        if (string.IsNullOrEmpty(template))
        {
            return _defaultDatetimeFormat;
        }

        // Only the first placeholder in the template is examined.
        var match = VarRegex.Match(template);
        var result = match.Groups["format"]?.Value;
        
        if (string.IsNullOrEmpty(result))
        {
            return _defaultDatetimeFormat;
        }

        return result;
    }

    private string ProcessVariable(string variable, TemplateData data, string? unrecognizedFieldTemplate, IFieldSettingsResolver fieldSettingsResolver, int? rowIndex)
    {
        var m = VarRegex.Match(variable);

        string result;

        //если переменная с флагом поля - то это формат с распознованного значения
        var isField = m.Groups["isField"].Success;
        var fieldName = isField ? m.Groups["name"].Value : null;
        var name = m.Groups["name"].Value;

        var isSystemVariable = Enum.TryParse(name, true, out TemplateSystemVariables variableType);
        var options = m.Groups["options"].Value.Split(".", StringSplitOptions.RemoveEmptyEntries);
        var format = m.Groups["format"].Value;

        if (!isField)
        {
            // Names are checked against the system variables first, so a custom variable sharing
            // such a name is never reached.
            if (isSystemVariable)
            {
                result = variableType switch
                {
                    TemplateSystemVariables.PackageId => data.PackageId.ToString(),
                    TemplateSystemVariables.ReceivedAt => FormatDate(data.ReceivedAt.LocalDateTime, string.IsNullOrWhiteSpace(format) ? data.DefaultDatetimeFormat : format),
                    TemplateSystemVariables.DocType => data.Document.DocType,
                    TemplateSystemVariables.SourceFileName => data.Document.Pages.First().InputFile.Name,
                    TemplateSystemVariables.CurrentFileNameWithExtension => data.Document.Pages.First().InputFile.CurrentFileNameWithExtension,
                    TemplateSystemVariables.Barcode => string.IsNullOrWhiteSpace(data.Document.Codes.FirstOrDefault()?.Value)
                        ? unrecognizedFieldTemplate
                        : data.Document.Codes.FirstOrDefault()?.Value,
                    _ => throw new ArgumentOutOfRangeException($"Ошибка шаблонизатора. Неизвестный тип переменной: {variableType}")
                };

                return result;
            }

            // An unknown name throws, and Process turns that into ERR for this placeholder.
            if (!data.CustomVariables.ContainsKey(name))
            {
                throw new ArgumentOutOfRangeException($"Ошибка шаблонизатора. Неизвестная переменная: {name}");
            }

            result = data.CustomVariables[name];
        }
        else
        {
            // Options read an entity of the first field with this name in the current row instead
            // of its value; only vin is known, and anything else gives null.
            if (options.Any())
            {
                var entity = data.Document.Fields.FirstOrDefault(f => f.Key.Equals(fieldName, StringComparison.OrdinalIgnoreCase)
                                                                              && f.TableRow == rowIndex)
                    ?.Entities;
                switch (options.First().ToLower())
                {
                    case "vin":
                        result = entity?.VinCode;
                        break;
                    default:
                        result = null;
                        break;
                };

                return result;
            }

            // With settings, the value goes through GetField (sources, replacements and field
            // template); without settings, the first field of that name in any row is used.
            var fieldSettings = fieldSettingsResolver.Resolve(fieldName);

            if (fieldSettings != null)
            {
                (result, _, _) = data.Document.GetField(data.PackageId, fieldName, fieldSettings, this, fieldSettingsResolver);
            }
            else
            {
                result = data.Document.Fields.FirstOrDefault(f => f.Key.Equals(fieldName, StringComparison.OrdinalIgnoreCase))?.Value;
            }

            
            // Blank values fall back to unrecognizedFieldTemplate, which also skips the date
            // formatting below.
            result = !string.IsNullOrWhiteSpace(result) ? result : unrecognizedFieldTemplate;

            //преобразую в пользовательский формат, если были распознаны и найдены соответствия по шаблоннизатору
            if (!string.IsNullOrWhiteSpace(format)
                && result != unrecognizedFieldTemplate)
            {
                // A formatted field must hold a dd.MM.yyyy date; any other text throws here and
                // the placeholder becomes ERR.
                var date = DateTime.ParseExact(result, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                result = FormatDate(date, format);
            }
        }

        return result;
    }

    /// <summary>
    /// Uses plain string replacement, so every capital token letter counts; Q is the quarter, so
    /// month 5 gives ceil(5/3) = 2.
    /// </summary>
    private string FormatDate(DateTime dateTime, string customFormat)
    {
        return customFormat.Replace("MTHN", "\u0001")
                            .Replace("MTH", dateTime.ToString("MM"))
                            .Replace("Y", dateTime.ToString("yyyy"))
                            .Replace("Q", ((int)Math.Ceiling((double)dateTime.Month / 3)).ToString())
                            .Replace("D", dateTime.ToString("dd"))
                            .Replace("H", dateTime.ToString("HH"))
                            .Replace("M", dateTime.ToString("mm"))
                            .Replace("S", dateTime.ToString("ss"))
                            .Replace("\u0001", dateTime.ToString("MMMM"));
    }
}

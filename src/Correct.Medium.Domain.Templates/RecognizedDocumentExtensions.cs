/*
 * Works out the value of a configured field for a recognized document. GetField either returns the
 * recognized field directly or, when the settings list sources or a template, tries the sources in
 * order, trims each by regex, applies replacements and finally wraps the result in the field's
 * template through ITemplateProcessor. GetField and TemplateProcessor.ProcessVariable call each
 * other, and SetField sources re-enter GetField for another field. The helpers below merge
 * duplicate fields and read stamp data by reflection, and AllRequiredFieldsHasValue reuses
 * GetField to check required fields.
 */
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Recognition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Code = Correct.Medium.Domain.Recognition.Code;

namespace Correct.Medium.Domain.Templates
{
    public static class RecognizedDocumentExtensions
    {
        public static (string recognized, float? confidence, Entities entities) GetField(this RecognizedDocument doc, int packageId, string fieldKey, FieldSettings? settings, ITemplateProcessor templateProcessor, IFieldSettingsResolver resolver, int? rowIndex = default)
        {
            // Appends a synthetic DocType field to a new list, so DocType can be looked up like a
            // recognized field without changing doc.Fields.
            var fields = doc.Fields.Concat(
            [
                new RecognizedField
                {
                    Key = "DocType",
                    Value = doc.DocType
                }
            ]).ToList();

            // rowIndex picks the table row; with null, only fields whose TableRow is null match.
            var fieldValue = GetFieldValue(fieldKey, rowIndex, fields);

            // With neither sources nor a template, the recognized field is returned as is; if it
            // is absent, all three parts are null.
            if (settings.Sources?.Any() != true && string.IsNullOrWhiteSpace(settings.Template))
            {
                return (fieldValue?.Value,
                    fieldValue?.Confidence,
                    fieldValue?.Entities);
            }

            string? fieldResult = null;
            // Confidence stays 1 for derived values unless a Relative source supplies one.
            float? confidence = 1;
            if (settings.Sources?.Any() == true)
            {
                // Sources are tried in order; the first one yielding a non-blank value, or a
                // "null" default replacement, ends the loop.
                foreach (var source in settings.Sources)
                {
                    var (sourceType, fieldSourceSettings) = source;

                    var currentFieldResult = sourceType switch
                    {
                        FieldSourceTypes.Codes => doc.Codes?.FirstOrDefault()?.Value,
                        FieldSourceTypes.OriginalFileName => doc.Pages.FirstOrDefault()?.InputFile?.Name,
                        FieldSourceTypes.Relative => GetFieldValue(fieldSourceSettings.FieldKey, rowIndex, fields)?.Value,
                        FieldSourceTypes.SetField => GetField(doc, packageId, fieldSourceSettings.Name, resolver.Resolve(fieldSourceSettings.Name), templateProcessor, resolver, rowIndex).recognized,
                        FieldSourceTypes.StampsCorresponding => GetStampCorrespondingValue(fieldSourceSettings.FieldKey, doc.StampsCorresponding)?.Value,
                        _ => throw new ArgumentOutOfRangeException($"В конфигурационном файле найден неизвестный тип источника {sourceType}. Пожалуйста, обратитесь в техподдержку")
                    };
                    
                    //Если определена регулярка, то сначала вырезаем по ней значения, потом только делаем замену
                    if(!string.IsNullOrWhiteSpace(fieldSourceSettings.Regex) && !string.IsNullOrWhiteSpace(currentFieldResult))
                    {
                        // Groups.Count includes group 0, so a pattern with a group yields its
                        // first group and otherwise the whole match; for example, (\d+) on "No 42"
                        // gives "42", and no match gives an empty string.
                        var match = Regex.Match(currentFieldResult, fieldSourceSettings.Regex, RegexOptions.IgnoreCase);
                        var value = match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
                        fieldResult = value;
                    }
                    else
                        fieldResult = currentFieldResult;

                    if (string.IsNullOrWhiteSpace(fieldResult))
                    {
                        // A replacement whose From is the text null supplies the value when the
                        // source gave nothing, and it stops any further sources from being tried.
                        if (fieldSourceSettings.Replacements?.Any(x => x.From == "null") == true)
                        {
                            fieldResult = fieldSourceSettings.Replacements.First(x => x.From == "null").To;
                            break;
                        }
                    }
                    
                    if (!string.IsNullOrWhiteSpace(fieldResult))
                    {
                        if (fieldSourceSettings.Replacements?.Any() == true)
                        {
                            bool setDefault = true;

                            // Replacements apply in order, each to the previous result. An entry
                            // with an empty From sets the whole value to its To only if no earlier
                            // entry matched: with [A→B, empty→X], CAT becomes CBT while DOG
                            // becomes X.
                            foreach (var replacement in fieldSourceSettings.Replacements)
                            {
                                if (!string.IsNullOrWhiteSpace(replacement.From) && fieldResult.Contains(replacement.From))
                                {
                                    fieldResult = fieldResult.Replace(replacement.From, replacement.To);
                                    setDefault = false;
                                }
                                if (string.IsNullOrEmpty(replacement.From) && setDefault)
                                {
                                    fieldResult = replacement.To;
                                }
                            }
                        }

                        if (sourceType == FieldSourceTypes.Relative)
                        {
                            // A Relative source reports the confidence of the field it reads,
                            // which may be null.
                            confidence = GetFieldValue(fieldSourceSettings.FieldKey, rowIndex, fields)?.Confidence;
                        }
                        
                        // The value can only be null here if an empty-From replacement set it to
                        // null; in that case the next source is tried.
                        if (fieldResult is not null)
                            break;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(settings.Template))
            {
                // The field's template sees the current value as {value}, and it runs on whatever
                // the loop left, including null or blank.
                fieldResult = templateProcessor.Process(settings.Template, new TemplateData(packageId, DateTimeOffset.Now, doc, new Dictionary<string, string>
                {
                    ["value"] = fieldResult
                }), null, null, rowIndex);
            }
            
            // Entities are always null on this derived path.
            return (fieldResult, confidence, null);
        }

        /// <summary>
        /// Returns true when no field marked Required resolves to a blank value, including when
        /// none are required; no rowIndex is passed, so only fields outside table rows are checked.
        /// </summary>
        public static bool AllRequiredFieldsHasValue(this RecognizedDocument doc, int packageId, ITemplateProcessor templateProcessor, IFieldSettingsResolver resolver)
        {
            return !resolver.GetFieldNames()
                .Where(name => resolver.Resolve(name).Required)
                .Any(name => string.IsNullOrWhiteSpace(doc.GetField(packageId, name, resolver.Resolve(name), templateProcessor, resolver).recognized));
        }

        /// <summary>
        /// SingleOrDefault throws when several fields share the key and row. Those fields are
        /// merged into one whose Value joins them with ", " (A and B give "A, B") and whose other
        /// properties come from the first.
        /// </summary>
        private static RecognizedField? GetFieldValue(string fieldKey, int? rowIndex, List<RecognizedField> fields)
        {
            try
            {
                return fields.SingleOrDefault(f => f.TableRow == rowIndex && f.Key.Equals(fieldKey, StringComparison.OrdinalIgnoreCase));
            }
            catch (InvalidOperationException)
            {
                var foundedFields = fields.Where(f => f.TableRow == rowIndex && f.Key.Equals(fieldKey, StringComparison.OrdinalIgnoreCase)).ToList();
                
                return new RecognizedField
                {
                    Confidence = foundedFields.First().Confidence,
                    Key = foundedFields.First().Key,
                    TableIndex = foundedFields.First().TableIndex,
                    TableRow = foundedFields.First().TableRow,
                    Value = string.Join(", ", foundedFields.Select(f => f.Value)),
                    Entities = foundedFields.First().Entities
                };
            }
        }

        /// <summary>
        /// Reads stamp data by property name, ignoring case. A key without an underscore returns
        /// that stamp's Corresponds as text, a key a_b returns property b of stamp a, and keys with
        /// more underscores give null. Any exception is swallowed and yields null.
        /// </summary>
        private static RecognizedField? GetStampCorrespondingValue(string fieldKey, StampsCorresponding? stampsCorresponding)
        {
            try
            {
                if (stampsCorresponding == null)
                {
                    return null;
                }
                else
                {
                    var keys = fieldKey.Split('_');
                    if(keys.Length == 1)
                    {
                        var fieldKeyProperty = stampsCorresponding.GetType().GetProperties().FirstOrDefault(f => f.Name.ToLower() == fieldKey.ToLower());
                        if (fieldKeyProperty != null)
                        {
                            var stamp = fieldKeyProperty.GetValue(stampsCorresponding) as Stamp;
                            return stamp != null
                            ? new RecognizedField { Value = stamp.Corresponds.ToString() }
                            : null;
                        }
                    }
                    else if(keys.Length == 2)
                    {
                        var parentKey = keys[0];
                        var selectedPropertyKey = keys[1];
                        var parentProperty= stampsCorresponding.GetType().GetProperties().FirstOrDefault(f => f.Name.ToLower() == parentKey.ToLower());
                        if (parentProperty != null)
                        {
                            var stampValue = parentProperty.GetValue(stampsCorresponding);
                            if (stampValue is Stamp stamp)
                            {
                                var selectedProperty = stamp.GetType().GetProperties()
                                    .FirstOrDefault(f => f.Name.ToLower() == selectedPropertyKey.ToLower());

                                var result = selectedProperty.GetValue(stamp);
                                
                                return result != null ? new RecognizedField { Value = result.ToString() } : null;
                            }
                        }
                    }
                    return null;
                }
                
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Single-level lookup that also copies the stamp's Confidence; underscore keys are not
        /// split.
        /// </summary>
        private static RecognizedField? GetStampCorrespondingValueOldVersion(string fieldKey, StampsCorresponding? stampsCorresponding)
        {
            try
            {
                if (stampsCorresponding == null)
                {
                    return null;
                }
                else
                {
                    var fieldKeyProperty = stampsCorresponding.GetType().GetProperties().FirstOrDefault(f => f.Name.ToLower() == fieldKey.ToLower());
                    if (fieldKeyProperty != null)
                    {
                        var stamp = fieldKeyProperty.GetValue(stampsCorresponding) as Stamp;
                        return stamp != null 
                            ? new RecognizedField {Confidence = stamp.Confidence ,Value=  stamp.Corresponds.ToString() } 
                            : null;
                    }
                    return null;
                }
            }
            catch
            {

            }
            return null;
        }



    }
}

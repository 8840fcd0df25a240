using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Correct.Medium.Domain.Configuration.Fields
{
    public class FieldSettings
    {
        /// <summary>
        /// Whether or not to use this field to check for duplication.
        /// </summary>
        public bool? UseToCompareForDuplicate { get; set; }

        /// <summary>
        /// Whether or not this field is required.
        /// </summary>
        public bool Required { get; set; }
        /// <summary>
        /// Template to apply to generate a value. Uses System.String.Format to apply values of different sources.
        /// </summary>
        /// <example>
        /// Invoice Number: {0}-{1}, where {0} is the invoice number with an XML source and {1} is some value from the filename template.
        /// </example>
        public string Template { get; set; }

        /// <summary>
        /// Keyed by source type, so a field can hold at most one settings entry per source.
        /// </summary>
        public IDictionary<FieldSourceTypes, FieldSourceSettings> Sources { get; set; }
    }
    /// <summary>
    /// Describes how to read a single field from one source type.
    /// </summary>
    public class FieldSourceSettings
    {
        public string Name { get; set; }
        /// <summary>
        /// Key to be used as the overall lookup from the information. Do not use this if the value is hardcoded, use only when retrieving the information from
        /// single source.
        /// </summary>
        /// <example>
        /// To retrieve the document number from a field, for example, the document number written on the bottom of an invoice, the <see cref="FieldSourceTypes.Relative"/> source
        /// will be used to read the value from those. In the custom field, it will contain key for retrieving the information from an entry in that field. 
        /// </example>
        public string FieldKey { get; set; }

        /// <summary>
        /// Regular expression to apply to the information from the source. If no expression is provided, it will use the entire information that is retrieved from the correct source.
        /// </summary>
        public string Regex { get; set; }

        /// <summary>
        /// Replacements to make to the value after it's been retrieved.
        /// </summary>
        public IEnumerable<FieldReplacement> Replacements { get; set; }
    }
    /// <summary>
    /// Config files hold the member names, such as "Codes", rather than numbers, so renaming a
    /// member breaks existing settings.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FieldSourceTypes
    {
        Relative,
        Codes,
        OriginalFileName,
        SetField,
        StampsCorresponding
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Correct.Medium.Domain.Templates
{
    /// <summary>
    /// Members are serialized by name, so renaming one changes the JSON configuration values it
    /// reads and writes.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileGroupTypes
    {
        /// <summary>
        /// Разделить по страницам
        /// </summary>
        Single,
        /// <summary>
        /// Разделить по исходным файлам
        /// </summary>
        MultiFile
    }
}

/*
 * Typed form of assemblies.json: each entry names a handler DLL, the key linking it to handler
 * settings, and whether it is input or output.
 */
using Correct.Medium.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Correct.Medium.App.Worker.Settings
{
    public class AssembliesConfig
    {
        public IEnumerable<AssemblyConfig> Handlers { get; set; }
    }

    public class AssemblyConfig
    {
        public string Key { get; set; }
        public string Assembly { get; set; }

        /// <summary>
        /// The enum is read from and written as its name string.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public HandlerTypes Type { get; set; }
    }
}

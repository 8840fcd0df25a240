/*
 * Describes each handler instance's settings: its type key, a disable switch and opaque JSON
 * settings, grouped into input and output lists.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Correct.Medium.Domain;

namespace Correct.Medium.App.Worker.Settings
{
    public class HandlerConfig
    {
        public string Type { get; set; }
        public bool Disable { get; set; }

        /// <summary>
        /// JRaw keeps the settings as unparsed JSON text, so WorkerModule can later deserialize
        /// them into the type declared by the handler assembly.
        /// </summary>
        public JRaw Settings { get; set; }
    }

    public class HandlersConfig
    {
        public IEnumerable<HandlerConfig> Inputs { get; set; }
        public IEnumerable<HandlerConfig> Outputs { get; set; }
    }

    public class KeyConfig
    {
        public string Assembly { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public HandlerTypes Type { get; set; }
    }
}

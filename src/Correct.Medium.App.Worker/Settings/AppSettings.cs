/*
 * Typed form of appsettings.json, deserialized with Newtonsoft.Json and split by WorkerModule into
 * service, logging, handler and field registrations.
 */
using Correct.Medium.Domain.Configuration.Fields;
using BralaNia.Client.Settings;
using Correct.InfraCore.Logging.Settings;

namespace Correct.Medium.App.Worker.Settings
{
    public class AppSettings
    {
        public SaasClientSettings RecognitionServiceSettings { get; set; }
        public LoggerSettings LogSettings { get; set; }
        public CommonSettings CommonSettings { get; set; }
        public HandlersConfig Handlers{ get; set; }
        /// <summary>
        /// Keys are field names; FieldSettingsResolver matches them case-insensitively.
        /// </summary>
        public IDictionary<string, FieldSettings> Fields { get; set; }
    }
}

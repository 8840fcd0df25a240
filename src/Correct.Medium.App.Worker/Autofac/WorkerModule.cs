/*
 * Builds the worker's Autofac registrations from two parsed configs. For each handler assembly
 * listed in the assemblies config, it loads the DLL from the application base directory and finds
 * its single module type and single settings type by attribute. It then takes every enabled Inputs
 * or Outputs entry whose Type equals the assembly Key. Each entry's raw JSON settings become a
 * settings object, which is passed to a new instance of the module type and registered. The
 * handlers kept this way are collected into HandlersMetadata, and the processing, validation,
 * template, field, logging and recognition services are registered alongside.
 */
using Autofac;
using Correct.Medium.App.Worker.Settings;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Services;
using Correct.Medium.Domain.Templates;
using Correct.Medium.Domain.Validation.Services;
using Correct.InfraCore.Logging.Serilog.Module;
using BralaNia.Client.Autofac;
using Newtonsoft.Json;
using System.Reflection;
using Module = Autofac.Module;

namespace Correct.Medium.App.Worker.Autofac
{
    public class WorkerModule : Module
    {
        private readonly AppSettings _appSettings;
        private readonly AssembliesConfig _assembliesConfig;

        public WorkerModule(AppSettings appSettings, AssembliesConfig assembliesConfig)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _assembliesConfig = assembliesConfig ?? throw new ArgumentNullException(nameof(assembliesConfig));
        }

        protected override void Load(ContainerBuilder builder)
        {
            RegisterHandlers(builder);
        }

        private void RegisterHandlers(ContainerBuilder builder)
        {
            var handlers = new List<HandlerMetadata>();

            foreach (var handlerAssembly in _assembliesConfig.Handlers)
            {
                // The path is joined to the base directory, so a relative name in the config
                // resolves next to the executable, whatever the current directory is.
                var assembly = Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, handlerAssembly.Assembly));

                // Single throws unless exactly one type in the assembly carries the attribute.
                // That holds for both lookups, so an assembly with no module type or with two
                // fails registration.
                var moduleType = assembly.GetTypes().Single(t => t.GetCustomAttribute<HandlerModuleAttribute>() != null);
                var settingsType = assembly.GetTypes().Single(t => t.GetCustomAttribute<HandlerSettingsAttribute>() != null);

                // The entry's Type must equal the assembly Key exactly, as an ordinal
                // case-sensitive string match. Any HandlerTypes value other than Input or Output
                // throws.
                var handlerSettings = handlerAssembly.Type switch
                {
                    HandlerTypes.Input => _appSettings.Handlers.Inputs.Where(h => h.Type == handlerAssembly.Key),
                    HandlerTypes.Output => _appSettings.Handlers.Outputs.Where(h => h.Type == handlerAssembly.Key),
                    _ => throw new ArgumentOutOfRangeException(nameof(HandlerTypes)),
                };

                foreach (var settings in handlerSettings)
                {
                    // Disabled entries produce neither a module nor metadata.
                    if (settings.Disable) continue;

                    // The raw JSON text kept in the JRaw becomes an instance of the assembly's
                    // settings type. The module type must have a constructor taking that object,
                    // or Activator.CreateInstance throws.
                    var settingsObject = JsonConvert.DeserializeObject(settings.Settings.Value.ToString(), settingsType);
                    var handlerModule = (Module)Activator.CreateInstance(moduleType, settingsObject);
                    builder.RegisterModule(handlerModule);

                    // One metadata entry is added per enabled settings entry. Two enabled entries
                    // with the same Key therefore register two modules and appear twice.
                    handlers.Add(new HandlerMetadata
                    {
                        Key = handlerAssembly.Key,
                        Type = handlerAssembly.Type,
                    });
                }
            }

            builder.RegisterModule(new SerilogLoggingModule(_appSettings.LogSettings));

            // The list is complete once both loops finish, and this single shared instance wraps
            // it.
            builder.Register(_ => new HandlersMetadata(handlers))
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<HandlersFactory>()
                .As<IHandlersFactory>();

            builder.RegisterType<ProcessingService>()
                .As<IProcessingService>();

            builder.RegisterType<ValidationService>()
                .As<IValidationService>();

            builder.RegisterType<TemplateProcessor>()
                .As<ITemplateProcessor>()
                .SingleInstance();

            builder.Register(_ => new FieldSettingsResolver(_appSettings.Fields))
                .As<IFieldSettingsResolver>();

            //Регистрируем клиент для сервиса распознавания
            builder.RegisterModule(new RecognitionModule(_appSettings.RecognitionServiceSettings));

            // CommonSettings is resolved as the already-parsed object from appsettings.json.
            // Nothing reloads it while the service runs.
            builder.Register(_ => _appSettings.CommonSettings)
                .AsSelf();
        }
    }
}

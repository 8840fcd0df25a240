/*
 * Builds one Serilog logger from LoggerSettings when Autofac loads this module and installs it
 * process-wide through LogManager.SetInstance. Load sets the global minimum level, lets each
 * Configure method add its destination only when that destination is present and enabled, then
 * adds enrichers and creates the logger. Each destination's own level falls back to the global
 * level when unset.
 */
using System;

using Autofac;

using Correct.InfraCore.Logging.Destinations;
using Correct.InfraCore.Logging.Serilog;
using Correct.InfraCore.Logging.Settings;
using Correct.Utils.Extensions.Common;

using Serilog;
using Serilog.Sinks.Email;

namespace Correct.InfraCore.Logging.Serilog.Module {
    public class SerilogLoggingModule : Autofac.Module {
        private readonly LoggerSettings _settings;

        /// <summary>
        /// Rejects null settings and settings with no enabled destination, so a module that would
        /// log nowhere can't be built.
        /// </summary>
        public SerilogLoggingModule(LoggerSettings settings) {
            settings.ThrowIfNull(nameof(settings));
            if (!settings.HasEnabledDestinations) {
                throw new ArgumentException("В настройках модуля логирования не включен ни один из пунктов назначения для логов",
                                            nameof(settings));
            }
            _settings = settings;
        }

        protected override void Load(ContainerBuilder builder) {
            // The global minimum filters events before any sink sees them, so a sink level below
            // it has no effect. For example, with a global Warning and a console level of Debug,
            // the console still gets only Warning and above.
            var serilogConfig = new LoggerConfiguration()
                .MinimumLevel.Is(_settings.MinimumLevel.ToSerilogLevel());


            ConfigureConsole(serilogConfig, _settings.Console);
            ConfigureDebug(serilogConfig, _settings.Debug);
            ConfigureFile(serilogConfig, _settings.File);
            ConfigureSeq(serilogConfig, _settings.Seq);
            ConfigureMail(serilogConfig, _settings.Mail);

            // All sink and enricher calls only collect into serilogConfig until CreateLogger runs,
            // so their relative order here doesn't change the result.
            serilogConfig
                .Enrich.WithMachineName()
                .Enrich.WithProcessId()
                .Enrich.WithThreadId();

            // Each application parameter becomes a property on every event. Passing false means
            // values are not destructured, so they are recorded as scalars.
            if (_settings.ApplicationParameters != null) {
                foreach (var appParam in _settings.ApplicationParameters) {
                    serilogConfig.Enrich.WithProperty(appParam.Key, appParam.Value, false);
                }
            }

            // The builder gets no registrations from this module; its effect is only this global
            // logger instance.
            var logger = serilogConfig.CreateLogger();
            LogManager.SetInstance(new SerilogLogger(logger));
        }

        private void ConfigureConsole(LoggerConfiguration configuration, ConsoleLogDestination sink) {
            // A null destination and a disabled one are both treated as absent, because
            // null?.IsEnabled gives null, which is not true.
            if (sink?.IsEnabled != true) return;
            if (String.IsNullOrWhiteSpace(sink.MessageTemplate)) {
                // A blank or whitespace template means Serilog's default console output template
                // is used.
                configuration.WriteTo.Console(sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel());
                return;
            }
            configuration.WriteTo.Console(sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel(), sink.MessageTemplate);
        }

        private void ConfigureDebug(LoggerConfiguration configuration, DebugOutputLogDestination sink) {
            if (sink?.IsEnabled != true) return;
            if (String.IsNullOrWhiteSpace(sink.MessageTemplate)) {
                configuration.WriteTo.Debug(sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel());
                return;
            }
            configuration.WriteTo.Debug(sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel(), sink.MessageTemplate);
        }

        private void ConfigureFile(LoggerConfiguration configuration, FileLogDestination sink) {
            if (sink?.IsEnabled != true) return;
            // The file name template is joined under the base directory, so the base directory
            // must be non-null.
            var filePath = System.IO.Path.Combine(sink.BaseDirectory, sink.FileNameTemplate);
            if (String.IsNullOrWhiteSpace(sink.MessageTemplate)) {
                // Without a custom template, file lines use a fixed layout with a millisecond
                // timestamp including offset, the level, the message and any exception.
                configuration.WriteTo.RollingFile(filePath, sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel(),
                                           "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}",
                                           fileSizeLimitBytes: sink.MaxFileSizeInBytes);
                return;
            }
            configuration.WriteTo.RollingFile(filePath, sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel(),
                                           sink.MessageTemplate,
                                           fileSizeLimitBytes: sink.MaxFileSizeInBytes);
        }

        private void ConfigureSeq(LoggerConfiguration configuration, SeqLogDestination sink) {
            if (sink?.IsEnabled != true) return;
            configuration.WriteTo.Seq(sink.SeqUrl, sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel());
        }
        private void ConfigureMail(LoggerConfiguration configuration, MailLogDestination sink) {
            if (sink?.IsEnabled != true) return;

            // Recipients are joined with semicolons, so two addresses become "first;second". A
            // null list gives an empty recipient string instead of failing in string.Join.
            var emailConnectionInfo = new EmailConnectionInfo {
                FromEmail = sink.SenderMail,
                MailServer = sink.SmtpServerUrl,
                Port = sink.SmtpServerPort,
                NetworkCredentials = new System.Net.NetworkCredential {
                    UserName = sink.Login,
                    Password = sink.Password,
                    Domain = sink.Domain
                },
                EmailSubject = sink.Subject,
                ToEmail= sink.RecipientsMails == null ? string.Empty : string.Join(";", sink.RecipientsMails),
                IsBodyHtml = sink.BodyIsHtml,
                EnableSsl = sink.EnableSsl
            };

            // As with the other destinations, a blank template selects the email sink's default
            // body format, and the destination's level applies in both branches.
            if (String.IsNullOrWhiteSpace(sink.MessageTemplate)) {
                configuration.WriteTo.Email(emailConnectionInfo,
                                            restrictedToMinimumLevel: sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel());
                return;
            }
            configuration.WriteTo.Email(emailConnectionInfo,
                                        sink.MessageTemplate,
                                        restrictedToMinimumLevel: sink.MinimumLevel.GetValueOrDefault(_settings.MinimumLevel).ToSerilogLevel());
        }
    }
}

/*
 * Registers with Autofac a Google Sheets API client built from the handler settings, and an output
 * handler under the key "GoogleSheets". When the handler is resolved, it pulls that client, a
 * field settings resolver and a template processor from the container. The settings given to the
 * constructor are read only later, when these registrations are resolved.
 */
using System;
using Autofac;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Handlers;

namespace Correct.Medium.Handlers.Output.GoogleSheets;

using System.IO;
using System.Text;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Templates;

/// <summary>
/// Module to automatically resolve dependencies for the handler.
/// </summary>
[HandlerModule]
public class HandlerModule : Module {
    private readonly HandlerSettings _settings;

    public HandlerModule(HandlerSettings settings) {
        // Rejecting null here matters because the registration lambdas read the settings only at
        // resolve time.
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }
    protected override void Load(ContainerBuilder builder) {
        builder.Register(_ => {
                ServiceAccountCredential serviceAccountCredential;
                // The credential JSON string is wrapped in an in-memory UTF-8 stream, which is
                // disposed once the credential has been read.
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(_settings.ServiceAccountCredentials))) {
                    serviceAccountCredential = ServiceAccountCredential.FromServiceAccountData(ms);
                }

                return new SheetsService(new BaseClientService.Initializer {
                    HttpClientInitializer = serviceAccountCredential,
                    ApiKey = _settings.ApiKey,
                    BaseUri = _settings.BaseUri
                });
            })
            .AsSelf();

        // Autofac's default lifetime applies, so each resolution builds a new handler and a new
        // SheetsService.
        builder.Register(ctx => {
            var service = ctx.Resolve<SheetsService>();
            var fieldSettingsResolver = ctx.Resolve<IFieldSettingsResolver>();
            var templateProcessor = ctx.Resolve<ITemplateProcessor>();

            return new GoogleSheetsOutputHandler(service, _settings, fieldSettingsResolver, templateProcessor);
        }).Keyed<IOutputHandler>("GoogleSheets");
    }
}

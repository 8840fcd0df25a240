/*
 * Registers a file-system output handler in Autofac, built from the settings this module receives
 * plus services resolved from the container.
 */
using System;
using Autofac;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using Correct.Medium.Domain.Templates;

namespace Correct.Medium.Handlers.Output.FileSystem.Autofac;

[HandlerModule]
public class HandlerModule : Module
{
    private readonly HandlerSettings _settings;

    public HandlerModule(HandlerSettings settings)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    }

    protected override void Load(ContainerBuilder builder)
    {
        // The registration is keyed, so consumers get this handler by resolving IOutputHandler
        // with the key "FileSystem"; each resolve runs the lambda and creates a new handler.
        builder
            .Register(ctx => new FileSystemOutputHandler(
                _settings,
                ctx.Resolve<ITemplateProcessor>(),
                ctx.Resolve<IPdfCreator>(),
                ctx.Resolve<IFieldSettingsResolver>()
            ))
            .Keyed<IOutputHandler>("FileSystem");
    }
}

/*
 * Registers ExcelHandler in Autofac under the key Excel as an IOutputHandler, built from this
 * module's settings plus services resolved from the container.
 */
using Autofac;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Templates;

namespace Correct.Medium.Handlers.Output.Excel.Autofac;

[HandlerModule]
public class HandlerModule : Module
{
    private readonly HandlerSettings _settings;
    
    public HandlerModule(HandlerSettings settings)
    {
        _settings = settings;
    }

    protected override void Load(ContainerBuilder builder)
    {
        // Autofac's default lifetime runs this lambda on each resolve, so every resolve creates a
        // new handler that shares one settings object.
        builder.Register(ctx =>
        {
            var fieldsSettingsResolver = ctx.Resolve<IFieldSettingsResolver>();
            var processor = ctx.Resolve<ITemplateProcessor>();
            return new ExcelHandler(_settings, fieldsSettingsResolver, processor);
        }).Keyed<IOutputHandler>("Excel");
    }
}

/*
 * Registers the file-system input handler in Autofac under the key "FileSystem", built from these
 * settings plus a field settings resolver and a template processor taken from the container.
 */
using Autofac;
using Correct.Medium.Domain.Handlers;


namespace Correct.Medium.Handlers.Input.FileSystem.Autofac
{
    [Domain.HandlerModule]
    public class HandlerModule : Module
    {
        private readonly HandlerSettings _settings;

        public HandlerModule(HandlerSettings settings)
        {
            // A null settings object fails when the module is created, not later at resolve time.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new FileSystemInputHandler(_settings, ctx.Resolve<Domain.Configuration.Fields.IFieldSettingsResolver>(), ctx.Resolve<Domain.Templates.ITemplateProcessor>())).Keyed("FileSystem", typeof(IInputHandler));
        }
    }
}

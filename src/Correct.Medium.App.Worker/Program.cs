/*
 * Runs the worker as a Windows service hosted by the generic host, with Autofac as the container.
 * At container build time it reads appsettings.json and assemblies.json from the base directory
 * and hands both to WorkerModule. On start, Worker validates the configuration and calls Restore
 * in a fresh lifetime scope. It then loops, resolving ProcessingService in a new scope each pass
 * and waiting the configured interval between runs. A FatalException at any of these points is
 * logged and rethrown.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Correct.Medium.App.Worker.Autofac;
using Correct.Medium.App.Worker.Settings;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Services;
using Correct.Medium.Domain.Validation;
using Correct.Medium.Domain.Validation.Services;
using Correct.InfraCore.Logging;
using Newtonsoft.Json;

namespace Correct.Medium.App.Worker
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService() //Только Windows, под Linux есть свой вариант
                .UseServiceProviderFactory(new AutofacServiceProviderFactory(builder =>
                {
                    // Both files are required; a missing file makes ReadAllText throw and the
                    // container is never built.
                    var appCfg = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json"));
                    var assembliesCfg = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assemblies.json"));

                    var settings = JsonConvert.DeserializeObject<AppSettings>(appCfg);
                    var assemblies = JsonConvert.DeserializeObject<AssembliesConfig>(assembliesCfg);

                    builder.RegisterModule(new WorkerModule(settings, assemblies));
                }))
                .ConfigureServices((hostContext, services) => {
                    services.AddHostedService<Worker>();
                });
    }

    public class Worker : BackgroundService //https://dotnet.microsoft.com/ru-ru/learn/aspnet/windows-service
    {
        private readonly ILifetimeScope _lifetimeScope;

        public Worker(ILifetimeScope lifetimeScope) 
        { 
            _lifetimeScope = lifetimeScope;
        }

        public override Task StartAsync(CancellationToken cancellationToken)
        {
            LogManager.GetLogger().Info("Служба запускается...");

            //Валидация перед запуском службы
            using (var scope = _lifetimeScope.BeginLifetimeScope())
            {
                var validationService = scope.Resolve<IValidationService>();
                var processingService = scope.Resolve<IProcessingService>();

                var validationRes = validationService.Validate();

                // Warning logs each warning and then jumps into the Success branch. Error logs
                // each error and throws FatalException, so the host fails to start and
                // ExecuteAsync never runs.
                switch (validationRes.State)
                {
                    case ValidationStates.Warning:
                        foreach (var warning in validationRes.Warnings)
                        {
                            LogManager.GetLogger().Warning(warning.Message);
                        }
                        goto case ValidationStates.Success;
                    case ValidationStates.Error:
                        foreach (var error in validationRes.Errors)
                        {
                            LogManager.GetLogger().Error(error.Message);
                        }

                        LogManager.GetLogger().Fatal("Конфигурационный файл не прошел валидацию. Работа службы будет остановлена");

                        throw new FatalException("Конфигурационный файл не прошел валидацию. Работа службы будет остановлена");
                    case ValidationStates.Success:
                        // Restore runs once before the loop starts. A FatalException aborts
                        // startup, while any other exception is only logged and startup goes on.
                        try
                        {
                            processingService.Restore();
                        }
                        catch (FatalException fex)
                        {
                            LogManager.GetLogger().Fatal("Произошла фатальная ошибка. Работа службы будет остановлена. Подробности приведены во внутреннем исключении", fex);

                            throw;
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetLogger().Error("Неизвестная ошибка при обработке файлов", ex);
                        }

                        LogManager.GetLogger().Info("Служба запущена");
                        // Returning base.StartAsync is what launches ExecuteAsync. The scope is
                        // disposed after this returns, so it covers only validation and Restore.
                        return base.StartAsync(cancellationToken);
                    // Reached only for a state value outside the three handled ones.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(validationRes.State), validationRes.State, "Произошла непредвиденная ошибка при попытке запуска службы. Пожалуйста, обратитесь в техподдержку");
                }
            }
        }

        /// <summary>
        /// Each pass opens its own lifetime scope, and await using disposes it at the end of the
        /// pass. ProcessingService and CommonSettings are therefore resolved anew every time, while
        /// singletons such as TemplateProcessor are shared.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await using var scope = _lifetimeScope.BeginLifetimeScope();
                var processingService = scope.Resolve<IProcessingService>();
                var settings = scope.Resolve<CommonSettings>();

                try
                {
                    LogManager.GetLogger().Debug("Вызывается основной метод обработки файлов...");

                    await processingService.ProcessAsync();

                    LogManager.GetLogger().Debug($"Основной метод обработки файлов завершил работу. Следующий запуск через {settings.WorkerIntervalInSeconds} сек.");
                }
                catch (FatalException fex)
                {
                    LogManager.GetLogger().Fatal("Произошла фатальная ошибка. Работа службы будет остановлена. Подробности приведены во внутреннем исключении", fex);
                    // Rethrowing ends ExecuteAsync with the exception, so no further passes run.
                    // Other exceptions are only logged and the loop continues after the delay.
                    throw;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger().Error("Неизвестная ошибка при обработке файлов", ex);
                }
                // The delay is in milliseconds, so WorkerIntervalInSeconds = 30 waits 30000 ms and
                // 0 does not wait. A stop request cancels the wait with an exception, because this
                // call sits outside the try block.
                await Task.Delay(settings.WorkerIntervalInSeconds * 1000, stoppingToken);

            }
        }

        /// <summary>
        /// base.StopAsync cancels the stopping token and waits for ExecuteAsync to finish, or for
        /// the host's own token to fire.
        /// </summary>
        public override async Task StopAsync(CancellationToken stoppingToken)
        {
            LogManager.GetLogger().Info("Служба останавливается...");

            await base.StopAsync(stoppingToken);

            LogManager.GetLogger().Info("Служба остановлена...");
        }
    }
}

/*
 * Integration test of the Serilog module. With Info as the minimum level, it writes the Info and
 * Error entries, including the exception text, to one dated file in a temporary directory and
 * drops the Debug entry. The test also checks that the module's constructor throws
 * ArgumentException for settings holding only a default ConsoleLogDestination.
 */
using Autofac;
using Correct.InfraCore.Logging;
using Correct.InfraCore.Logging.Destinations;
using Correct.InfraCore.Logging.Serilog.Module;
using Correct.InfraCore.Logging.Settings;
using Xunit;

namespace Correct.Medium.Tests;

[Collection("Worker")]
public class LoggingTests
{
    [Fact]
    public void Serilog_module_writes_the_rolling_file_at_the_level_set_and_refuses_no_destination()
    {
        using var worker = new TempWorker();
        // Mail is enabled at Fatal, which is above every entry logged below.
        var settings = new LoggerSettings
        {
            MinimumLevel = LogLevels.Info,
            File = new FileLogDestination { IsEnabled = true, BaseDirectory = worker.Dir, FileNameTemplate = "worker-{Date}.log" },
            Mail = new MailLogDestination { IsEnabled = true, MinimumLevel = LogLevels.Fatal }
        };
        var builder = new ContainerBuilder();
        builder.RegisterModule(new SerilogLoggingModule(settings));
        using (builder.Build())
        {
            LogManager.GetLogger().Debug("hidden {Value}", 1);
            LogManager.GetLogger().Info("shown {Value}", 2);
            LogManager.GetLogger().Error("failed", new InvalidOperationException("boom"));
        }

        var file = Assert.Single(Directory.GetFiles(worker.Dir, "worker-*.log"));
        // FileShare.ReadWrite lets the file be opened for reading even if a writer still holds it
        // open.
        using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        var text = reader.ReadToEnd();
        Assert.DoesNotContain("hidden", text);
        Assert.Contains("[Information] shown 2", text);
        Assert.Contains("[Error] failed", text);
        Assert.Contains("InvalidOperationException: boom", text);

        Assert.Throws<ArgumentException>(() => new SerilogLoggingModule(new LoggerSettings { Console = new ConsoleLogDestination() }));
    }
}

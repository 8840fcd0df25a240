/*
 * Converts the library's own LogLevels values into Serilog's LogEventLevel, so a level chosen by
 * callers can be handed straight to Serilog.
 */
using SerilogLogEventLevel = Serilog.Events.LogEventLevel;

namespace Correct.InfraCore.Logging.Serilog
{
  internal static class LogLevelsExtensions
  {
    public static SerilogLogEventLevel ToSerilogLevel(this LogLevels level)
    {
      switch (level)
      {
        case LogLevels.Debug:
          return SerilogLogEventLevel.Debug;
        case LogLevels.Info:
          return SerilogLogEventLevel.Information;
        case LogLevels.Warning:
          return SerilogLogEventLevel.Warning;
        case LogLevels.Error:
          return SerilogLogEventLevel.Error;
        case LogLevels.Fatal:
          return SerilogLogEventLevel.Fatal;
        // Any value not matched above, such as an integer cast to LogLevels, falls back to Debug
        // instead of throwing.
        default:
          return SerilogLogEventLevel.Debug;
      }
    }
  }
}

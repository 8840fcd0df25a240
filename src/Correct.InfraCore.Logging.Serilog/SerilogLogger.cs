/*
 * Adapts a Serilog logger to the library's ILogger interface by forwarding each call with its
 * template and values unchanged. The wrapped logger is set once in the constructor and never
 * replaced.
 */
using System;
using Sl = Serilog;

namespace Correct.InfraCore.Logging.Serilog
{
  internal class SerilogLogger : ILogger
  {
    private readonly Sl.ILogger _logger;
    public SerilogLogger(Sl.ILogger logger) => _logger = logger;
    public void Debug(string template, params object[] values)
    {
      _logger.Debug(template, values);
    }
    public void Info(string template, params object[] values)
    {
      _logger.Information(template, values);
    }
    public void Warning(string template, Exception exception = null, params object[] values)
    {
      // Serilog takes the exception as a separate leading argument, so a null exception selects
      // the overload without it. Error and Fatal repeat the same split.
      if (exception == null)
        _logger.Warning(template, values);
      else
        _logger.Warning(exception, template, values);
    }
    public void Error(string template, Exception exception = null, params object[] values)
    {
      if (exception == null)
        _logger.Error(template, values);
      else
        _logger.Error(exception, template, values);
    }
    public void Fatal(string template, Exception exception = null, params object[] values)
    {
      if (exception == null)
        _logger.Fatal(template, values);
      else
        _logger.Fatal(exception, template, values);
    }
  }
}

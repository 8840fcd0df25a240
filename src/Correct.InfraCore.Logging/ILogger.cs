/*
 * Logging contract with five severity methods that take a message template and values; Warning,
 * Error and Fatal also take an optional exception.
 */
using System;

namespace Correct.InfraCore.Logging
{
    public interface ILogger
	{
		void Debug(string template, params object[] values);
		void Info(string template, params object[] values);
		void Warning(string template, Exception exception = null, params object[] values);
		void Error(string template, Exception exception = null, params object[] values);
		void Fatal(string template, Exception exception = null, params object[] values);
	}
}

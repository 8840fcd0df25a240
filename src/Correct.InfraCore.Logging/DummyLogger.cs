/*
 * A logger whose five methods ignore their arguments and do nothing; LogManager hands it out when
 * no real logger has been set.
 */
using System;

namespace Correct.InfraCore.Logging
{
    internal class DummyLogger : ILogger
	{
		public void Debug(string template, params object[] values)
		{
		}

		public void Info(string template, params object[] values)
		{
		}

		public void Warning(string template, Exception exception = null, params object[] values)
		{
		}

		public void Error(string template, Exception exception, params object[] values)
		{
		}

		public void Fatal(string template, Exception exception, params object[] values)
		{
		}
    }
}

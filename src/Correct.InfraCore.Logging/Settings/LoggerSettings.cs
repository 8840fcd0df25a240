/*
 * Gathers the global minimum level, application parameters and one optional settings object for
 * each destination kind, any of which may be null.
 */
using System;
using System.Collections.Generic;
using Correct.InfraCore.Logging.Destinations;

namespace Correct.InfraCore.Logging.Settings
{
    public class LoggerSettings
	{
        public LogLevels MinimumLevel { get; set; }
        public Dictionary<string, string> ApplicationParameters { get; set; }
        public ConsoleLogDestination Console { get; set; }
		public DebugOutputLogDestination Debug { get; set; }
		public FileLogDestination File { get; set; }
		public SeqLogDestination Seq { get; set; }
		public MailLogDestination Mail { get; set; }
		/// <summary>
		/// True if at least one destination is non-null and enabled; comparing with == true makes a
		/// null destination count as disabled, so Console null and File enabled gives true.
		/// </summary>
		public bool HasEnabledDestinations => Console?.IsEnabled == true ||
		                                      Debug?.IsEnabled == true ||
		                                      File?.IsEnabled == true ||
		                                      Seq?.IsEnabled == true ||
		                                      Mail?.IsEnabled == true;
	}
}

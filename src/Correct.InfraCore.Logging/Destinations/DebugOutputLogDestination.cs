/*
 * Holds debug-output destination settings: a message template plus the inherited enable and level
 * fields.
 */
namespace Correct.InfraCore.Logging.Destinations
{
    public class DebugOutputLogDestination : LogDestination
	{
		public string MessageTemplate { get; set; }
	}
}

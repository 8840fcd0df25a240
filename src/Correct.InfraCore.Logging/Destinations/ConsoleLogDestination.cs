/*
 * Holds console destination settings: a message template plus the inherited enable and level
 * fields.
 */
namespace Correct.InfraCore.Logging.Destinations
{
    public class ConsoleLogDestination : LogDestination
	{
		public string MessageTemplate { get; set; }
	}
}

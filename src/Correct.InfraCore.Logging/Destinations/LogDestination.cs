/*
 * Base settings for destinations: an enabled switch and an optional minimum level.
 */
namespace Correct.InfraCore.Logging.Destinations
{
    public abstract class LogDestination
	{
		public bool IsEnabled { get; set; }
		public LogLevels? MinimumLevel { get; set; }
	}
}

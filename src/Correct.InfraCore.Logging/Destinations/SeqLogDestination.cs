/*
 * Holds Seq destination settings: the server URL plus the inherited enable and level fields.
 */
namespace Correct.InfraCore.Logging.Destinations
{
    public class SeqLogDestination : LogDestination
	{
		public string SeqUrl { get; set; }
	}
}

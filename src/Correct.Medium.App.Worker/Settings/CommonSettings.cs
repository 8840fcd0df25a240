/*
 * Holds the pause, in seconds, between processing passes.
 */
namespace Correct.Medium.App.Worker.Settings
{
    public class CommonSettings
    {
        public int WorkerIntervalInSeconds { get; set; }
    }
}

/*
 * Severity levels in rising order, with implicit values Debug 0 through Fatal 4.
 */
namespace Correct.InfraCore.Logging
{
    public enum LogLevels
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}

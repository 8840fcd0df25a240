/*
 * Holds one shared logger; until SetInstance supplies a real one, GetLogger creates and keeps a
 * do-nothing DummyLogger.
 */
namespace Correct.InfraCore.Logging
{
    public static class LogManager
	{
        internal static ILogger Instance { get; set; }

        public static void SetInstance(ILogger instance) => Instance = instance;

        public static ILogger GetLogger()
        {
            if (Instance == null)
            {
                Instance = new DummyLogger();
            }

            return Instance;
        }
    }
}

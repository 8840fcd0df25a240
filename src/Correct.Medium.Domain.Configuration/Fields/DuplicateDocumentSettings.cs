/*
 * Holds two column names with defaults and a day count convertible to a TimeSpan.
 */
namespace Correct.Medium.Domain.Configuration.Fields
{
    public class DuplicateDocumentSettings
    {
        public string NameOfColumnWithDateReceived { get; set; } = "ReceivedAt";
        
        public int MonitoringPeriodInDays { get; set; }

        public string ColumnNameWithDuplicateFlag { get; set; } = "IsDuplicate";

        /// <summary>
        /// Zero days yields TimeSpan.Zero; 7 yields a seven-day span.
        /// </summary>
        public TimeSpan GetMonitoringPeriod()
        {
            return TimeSpan.FromDays(MonitoringPeriodInDays);
        }
    }
}

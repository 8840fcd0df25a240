/*
 * Wraps the collection of sheets; Sheets is null unless assigned.
 */
namespace Correct.Medium.Domain.Configuration.Sheets
{
    public class SheetsSettings
    {
        public IEnumerable<Sheet> Sheets { get; set; }
    }
}

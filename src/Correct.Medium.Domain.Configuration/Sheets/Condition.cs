/*
 * Pairs a field name with a regular expression string.
 */
namespace Correct.Medium.Domain.Configuration.Sheets
{
    public class Condition
    {
        public string Field { get; set; }
        public string Regex { get; set; }
    }
}

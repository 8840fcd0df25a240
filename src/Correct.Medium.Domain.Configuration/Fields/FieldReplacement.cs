/*
 * Pairs a From string with a To string for one replacement.
 */
namespace Correct.Medium.Domain.Configuration.Fields
{
    public class FieldReplacement
    {
        public string From { get; set; }

        public string To { get; set; }
    }
}

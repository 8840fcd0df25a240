/*
 * Collects confidence levels; Levels stays null unless set, having no initializer.
 */
namespace Correct.Medium.Domain.Configuration.Fields
{
    public class ConfidenceSettings
    {
        public IEnumerable<ConfidenceLevel> Levels { get; set; }
    }
}

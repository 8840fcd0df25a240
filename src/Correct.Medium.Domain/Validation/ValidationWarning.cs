/*
 * A warning with a settable message, unlike ValidationError's read-only one.
 */
namespace Correct.Medium.Domain.Validation
{
    public class ValidationWarning
    {
        public string Message { get; set; }
    }
}

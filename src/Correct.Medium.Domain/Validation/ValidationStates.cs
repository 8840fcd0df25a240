/*
 * Severity levels a validation can report: success, warning or error.
 */
namespace Correct.Medium.Domain.Validation;

public enum ValidationStates
{
    Success,
    Warning,
    Error
}

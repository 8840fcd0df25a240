/*
 * Holds the warnings and errors from a validation run and derives an overall state from them: any
 * error gives Error, otherwise any warning gives Warning, else Success. Merge returns a new result
 * and leaves both operands unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace Correct.Medium.Domain.Validation
{
    public class ValidationError
    {
        public string Message { get; }
        public ValidationError(string message)
        {
            Message = message;
        }
    }

    public class ValidationResult
    {
        /// <summary>
        /// Null collections count as empty here.
        /// </summary>
        public ValidationStates State => Errors?.Any() == true
            ? ValidationStates.Error
            : Warnings?.Any() == true
                ? ValidationStates.Warning
                : ValidationStates.Success;

        public IEnumerable<ValidationWarning> Warnings { get; }
        public IEnumerable<ValidationError> Errors { get; }

        public ValidationResult(IEnumerable<ValidationWarning> warnings, IEnumerable<ValidationError> errors)
        {
            Warnings = warnings;
            Errors = errors;
        }

        public ValidationResult Merge(ValidationResult other)
        {
            // This side is copied now, but Concat is deferred, so other's sequence is read only
            // when enumerated.
            var warnings = new List<ValidationWarning>(Warnings).Concat(other.Warnings);
            var errors = new List<ValidationError>(Errors).Concat(other.Errors);
            return new ValidationResult(warnings, errors);
        }
    }
}

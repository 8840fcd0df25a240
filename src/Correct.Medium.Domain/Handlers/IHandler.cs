/*
 * Members shared by input and output handlers: a key, an error callback and self-validation.
 */
using Correct.Medium.Domain.Validation;

namespace Correct.Medium.Domain.Handlers;

public interface IHandler
{
    string Key { get; }
    void OnError(InputData data);
    ValidationResult Validate();
}

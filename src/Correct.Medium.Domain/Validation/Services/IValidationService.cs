/*
 * Abstracts a parameterless validation run returning one combined ValidationResult.
 */
namespace Correct.Medium.Domain.Validation.Services
{
    public interface IValidationService
    {
        ValidationResult Validate();
    }
}

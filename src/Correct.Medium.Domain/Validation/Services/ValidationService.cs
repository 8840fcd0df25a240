/*
 * Asks the factory for the handler instances behind every input and output metadata entry, runs
 * each handler's Validate, and folds the results into one ValidationResult. Inputs are merged
 * before outputs, so their warnings and errors come first in the sequences. Both dependencies are
 * required by the constructor.
 */
using Correct.Medium.Domain.Handlers;
using System;
using System.Linq;

namespace Correct.Medium.Domain.Validation.Services
{
    public class ValidationService : IValidationService
    {
        private readonly HandlersMetadata _handlers;
        private readonly IHandlersFactory _factory;

        public ValidationService(HandlersMetadata handlers, IHandlersFactory factory)
        {
            _handlers = handlers ?? throw new ArgumentNullException(nameof(handlers));
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public ValidationResult Validate()
        {
            // One metadata entry can yield several handlers, and SelectMany flattens them into a
            // single list.
            var inputHandlers = _handlers.Handlers
                .Where(h => h.Type == HandlerTypes.Input)
                .Select(h => _factory.GetInputHandlers(h.Key)).SelectMany(e => e.Select(h => h))
                .ToList();

            var outputHandlers = _handlers.Handlers
                .Where(h => h.Type == HandlerTypes.Output)
                .Select(h => _factory.GetOutputHandlers(h.Key)).SelectMany(e => e.Select(h => h))
                .ToList();

            // Starting from empty sequences means Merge always has something to concatenate onto,
            // and with no handlers the State is Success.
            var validationResult = new ValidationResult(Enumerable.Empty<ValidationWarning>(), Enumerable.Empty<ValidationError>());

            validationResult = inputHandlers
                .Aggregate(validationResult, (current, handler) => current.Merge(handler.Validate()));

            validationResult = outputHandlers
                .Aggregate(validationResult, (current, handler) => current.Merge(handler.Validate()));

            return validationResult;
        }
    }
}

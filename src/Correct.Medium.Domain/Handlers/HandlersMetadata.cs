/*
 * Wraps the handler metadata sequence that HandlersFactory scans on every lookup; the sequence
 * reference is stored as given, not copied.
 */
using System.Collections.Generic;

namespace Correct.Medium.Domain.Handlers;

public class HandlersMetadata
{
    public IEnumerable<HandlerMetadata> Handlers { get; }

    public HandlersMetadata(IEnumerable<HandlerMetadata> handlers)
    {
        Handlers = handlers;
    }
}

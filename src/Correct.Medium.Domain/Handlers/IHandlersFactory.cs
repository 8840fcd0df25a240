/*
 * Contract for getting every handler registered under a key, separately for each role.
 */
using System.Collections.Generic;

namespace Correct.Medium.Domain.Handlers;

public interface IHandlersFactory
{
    IEnumerable<IInputHandler> GetInputHandlers(string key);
    IEnumerable<IOutputHandler> GetOutputHandlers(string key);
}

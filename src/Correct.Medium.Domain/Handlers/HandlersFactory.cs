/*
 * Resolves all handlers registered under a key from an Autofac lifetime scope, one method per
 * role. Before resolving, it checks the metadata list. An unknown key, or a key registered only
 * for the other role, fails with HandlerException instead of being resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;

namespace Correct.Medium.Domain.Handlers;

public class HandlersFactory : IHandlersFactory
{
    private readonly ILifetimeScope _scope;
    private readonly HandlersMetadata _handlers;

    public HandlersFactory(ILifetimeScope scope, HandlersMetadata handlers)
    {
        _scope = scope;
        // Only the metadata is null-checked; a null scope is accepted here and only shows up when
        // a handler is resolved.
        _handlers = handlers ?? throw new ArgumentNullException(nameof(handlers));
    }

    public IEnumerable<IInputHandler> GetInputHandlers(string key)
    {
        // For example, a key listed only with type Output throws here, even though
        // GetOutputHandlers would accept it.
        if (!_handlers.Handlers.Any(h => h.Key == key && h.Type == HandlerTypes.Input))
        {
            throw new HandlerException($"Обработчик с ключом {key} не найден");
        }
            
        return _scope.ResolveKeyed<IEnumerable<IInputHandler>>(key);
    }

    public IEnumerable<IOutputHandler> GetOutputHandlers(string key)
    {
        if (!_handlers.Handlers.Any(h => h.Key == key && h.Type == HandlerTypes.Output))
        {
            throw new HandlerException($"Обработчик с ключом {key} не найден");
        }
            
        return _scope.ResolveKeyed<IEnumerable<IOutputHandler>>(key);
    }
}

/*
 * Each pass gets new files from input handlers and sends them for recognition. It records the
 * returned package IDs in a static dictionary that all instances share, then asks for results on
 * every pending ID. Recognized results go to output handlers, and input handlers are then told
 * whether that worked. Restore refills the same dictionary from input handlers that can resume
 * earlier work. Every handler call goes through a CallSafe wrapper, which turns a non-fatal
 * exception into a log entry plus the handler's OnError and yields the default value.
 */
using Correct.InfraCore.Logging;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Correct.Medium.Domain.Services;

public class ProcessingService : IProcessingService
{
    private readonly IHandlersFactory _factory;
    private readonly IRecognitionService _recognitionService;
    private readonly HandlersMetadata _handlers;

    /// <summary>
    /// Maps a package ID to the input data sent under it. Entries stay until a result arrives in
    /// the Recognized or Error state. Add throws if the ID is already present.
    /// </summary>
    private static Dictionary<int, InputData> _unprocessedInputData = new();

    public ProcessingService(IHandlersFactory factory, IRecognitionService recognitionService, HandlersMetadata handlers)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _recognitionService = recognitionService ?? throw new ArgumentNullException(nameof(recognitionService));
        _handlers = handlers ?? throw new ArgumentNullException(nameof(handlers));
    }

    /// <summary>
    /// Returns the delegate's value, or default(T) after OnCatch has handled a non-fatal exception.
    /// For bool that default is false, which the output loop relies on to detect a failed handler.
    /// </summary>
    private T CallSafe<T>(Func<T> method, IHandler handler, InputData data,
        string logOnError, params object[] additionalLogParams)
    {
        try
        {
            return method();
        }
        catch (Exception ex)
        {
            OnCatch(ex, handler, data, logOnError, additionalLogParams);
        }

        return default;
    }

    /// <summary>
    /// Awaiting inside the try means faults of the returned task are caught too. For the int
    /// package ID, the default is 0, which ProcessAsync reads as "not sent".
    /// </summary>
    private async Task<T> CallSafeAsync<T>(Func<Task<T>> method, IHandler handler, InputData data,
        string logOnError, params object[] additionalLogParams)
    {
        try
        {
            return await method();
        }
        catch (Exception ex)
        {
            OnCatch(ex, handler, data, logOnError, additionalLogParams);
        }

        return default;
    }

    private void CallSafe(Action method, IHandler handler, InputData data,
        string logOnError, params object[] additionalLogParams)
    {
        try
        {
            method();
        }
        catch (Exception ex)
        {
            OnCatch(ex, handler, data, logOnError, additionalLogParams);
        }
    }

    /// <summary>
    /// ex may be null when ProcessAsync reports a failure that has no exception. `null is
    /// FatalException` is false, so such calls log and then reach OnError.
    /// </summary>
    private void OnCatch(Exception ex, IHandler handler, InputData data,
        string logOnError, params object[] additionalLogParams)
    {
        // A FatalException is rethrown out of every wrapper, so it ends Restore or ProcessAsync.
        if (ex is FatalException)
        {
            throw ex;
        }
        
        const string onErrorMethodName = "OnError";

        if (handler == null)
        {
            LogManager.GetLogger().Error($"{logOnError}", ex, additionalLogParams);
        }
        else
        {
            // Arguments are ordered to match the template: handler name, then additionalLogParams,
            // then "OnError". For example, logOnError "… ID пакета: {@id}" with id 42 gives [Name,
            // 42, "OnError"].
            LogManager.GetLogger().Error($"{{@handler}}: {logOnError}. " +
                $"Будет вызван метод {{@onError}}", ex,
                new object[] { handler.GetType().Name }.Concat(additionalLogParams ?? Array.Empty<object>()).Append(onErrorMethodName).ToArray());

            // An exception thrown by OnError itself is logged and swallowed here, whatever its
            // type.
            try
            {
                handler.OnError(data);
                LogManager.GetLogger().Debug("{@handler}: метод {@onError} был успешно выполнен",
                    handler.GetType().Name, onErrorMethodName);
            }
            catch (Exception ex2)
            {
                LogManager.GetLogger().Error("{@handler}: неизвестная ошибка при выполнении метода {@onError}", ex2,
                    handler.GetType().Name, onErrorMethodName);
            }
        }
    }

    /// <summary>
    /// For each input handler, resuming wins over restarting. Resumed pairs are added to the
    /// pending dictionary, so the next ProcessAsync pass asks for their results.
    /// </summary>
    public void Restore()
    {
        var restorableInputHandlers = _handlers.Handlers
            .Where(h => h.Type == HandlerTypes.Input)
            .Select(h => _factory.GetInputHandlers(h.Key))
            .SelectMany(e => e.Select(h => h))
            .ToList();

        foreach (var handler in restorableInputHandlers)
        {
            if (handler.CanRestoreAndContinue)
            {
                var restored = CallSafe(() => handler.RestoreAndContinue(), handler, null,
                    "неизвестная ошибка при восстановлении файлов для обработки при запуске");

                // restored is null when CallSafe swallowed an exception.
                if (restored?.Any() == true)
                {
                    LogManager.GetLogger().Debug("{@handler}: при запуске сервиса восстановлены файлы для обработки. " +
                        "Обработка данных файлов будет продолжена. Файлы: {@data}", handler.GetType().Name, restored);

                    foreach (var (id, data) in restored)
                    {
                        // This Add is outside CallSafe, so an ID that is already pending throws
                        // out of Restore.
                        _unprocessedInputData.Add(id, data);
                    }
                }
            }
            else if (handler.CanRestoreAndRestart)
            {
                CallSafe(() => handler.RestoreAndRestart(), handler, null,
                    "неизвестная ошибка при перезапуске файлов для обработки при запуске");
            }
        }
    }

    public async Task ProcessAsync()
    {
        var inputHandlers = _handlers.Handlers
            .Where(h => h.Type == HandlerTypes.Input)
            .Select(h => _factory.GetInputHandlers(h.Key))
            .SelectMany(e => e.Select(h => h))
            .ToList();

        LogManager.GetLogger().Debug($"Получены Input-обработчики: {inputHandlers.Count} шт.");

        var outputHandlers = _handlers.Handlers
            .Where(h => h.Type == HandlerTypes.Output)
            .Select(h => _factory.GetOutputHandlers(h.Key))
            .SelectMany(e => e.Select(h => h))
            .ToList();
        
        LogManager.GetLogger().Debug($"Получены Output-обработчики: {outputHandlers.Count} шт.");

        foreach(var handler in inputHandlers)
        {
            var inputData = CallSafe(() => handler.Handle(), handler, null,
                "неизвестная ошибка при получении новых файлов для обработки");

            // Skips handlers whose Handle failed, which gives null, and handlers that returned no
            // files.
            if (inputData?.Files?.Any() != true)
            {
                continue;
            }
            
            LogManager.GetLogger().Info("{@handler}: получены новые файлы для обработки: {@data}", 
                handler.GetType().Name, inputData);

            var id = await CallSafeAsync(() => _recognitionService.SendToRecognitionAsync(inputData), handler, inputData,
                "неизвестная ошибка при отправке файлов на распознавание");

            // The ID is 0 after a failed send, and OnError has then already run. Such data is not
            // tracked.
            if (id != 0)
            {
                _unprocessedInputData.Add(id, inputData);
                
                LogManager.GetLogger().Info("{@handler}: файлы отправлены на распознавание. ID пакета: {@id}",
                    handler.GetType().Name, id);
                
                // The entry is already recorded before OnSuccess runs, so a failing OnSuccess does
                // not cancel polling for this package.
                CallSafe(() =>
                {
                    handler.OnSuccess(id, inputData);
                    LogManager.GetLogger().Info("{@handler}: метод {@onSuccess} был успешно выполнен",
                        handler.GetType().Name, nameof(handler.OnSuccess));
                },
                    handler, inputData,
                    "неизвестная ошибка при обработке успешной отправки файлов на распознвание");
            }
        }

        // Finished IDs are collected here rather than removed during the foreach, because changing
        // a Dictionary while enumerating it throws.
        var processedInputData = new List<int>();

        foreach (var (id, inputData) in _unprocessedInputData)
        {
            // With a null handler, a failure here is only logged. result stays null, so the entry
            // remains pending and is asked for again next pass.
            var result = await CallSafeAsync(() => _recognitionService.GetResultAsync(id, inputData.Files), null, null,
                "Неизвестная ошибка при получении результатов распознавания. ID пакета: {@id}", id);

            if (result != null)
            {
                switch (result.State)
                {
                    case RecognitionStates.Recognized:
                        var success = true;
                        
                        // `&=` still evaluates every handler. For example, with three handlers
                        // where the second throws: true & false & true gives false.
                        foreach(var handler in outputHandlers)
                            success &= CallSafe(() =>
                            {
                                handler.Handle(inputData, result);
                                LogManager.GetLogger().Debug("{@handler}: результаты распознавания успешно обработаны. " +
                                    "ID пакета: {@id}", handler.GetType().Name, id);

                                return true;
                            },
                                handler, inputData,
                                "неизвестная ошибка при обработке результатов распознавания. ID пакета: {@id}", id);

                        // When any output handler failed, every input handler gets OnError through
                        // OnCatch, with no exception, instead of OnOutputSuccess.
                        foreach (var handler in inputHandlers)
                        {
                            if (success)
                                CallSafe(() =>
                                {
                                    handler.OnOutputSuccess(id, inputData, result);
                                    LogManager.GetLogger().Debug("{@handler}: пост-обработчик успешного распознавания выполнен. " +
                                        "ID пакета: {@id}", handler.GetType().Name, id);
                                },
                                    handler, inputData,
                                    "неизвестная ошибка пост-обработки результатов распознавания. ID пакета: {@id}", id);
                            else
                                OnCatch(null, handler, inputData,
                                    "произошла ошибок при обработке результатов распознавания одним или более Output-обработчками");
                        }
                        
                        // The package is removed even if output handling failed, so it is not
                        // retried.
                        processedInputData.Add(id);
                        break;

                    case RecognitionStates.Error:
                        // A recognition error reaches OnError on every output handler and then
                        // every input handler.
                        foreach (var handler in outputHandlers.Concat<IHandler>(inputHandlers))
                            OnCatch(null, handler, inputData,
                                "неизвестная ошибка при получении результатов распознавания. ID пакета: {@id}", id);

                        processedInputData.Add(id);
                        break;

                    // Still recognizing: the entry is left pending for a later pass.
                    case RecognitionStates.Recognizing:
                        break;
                    default:
                        // Thrown outside any CallSafe wrapper, so it ends the pass before the
                        // dictionary is rebuilt.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        // Replaces the shared dictionary with a copy that has no finished IDs.
        _unprocessedInputData = _unprocessedInputData
            .Where(u => !processedInputData.Contains(u.Key))
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        // Handlers come from the factory on each pass and are disposed here when the pass
        // completes normally.
        foreach (var handler in inputHandlers.OfType<IDisposable>())
            handler.Dispose();

        foreach (var handler in outputHandlers.OfType<IDisposable>())
            handler.Dispose();
    }
}

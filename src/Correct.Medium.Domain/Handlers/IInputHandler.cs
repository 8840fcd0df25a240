/*
 * Input-side handler contract: it produces InputData and gets success callbacks after sending and
 * after output. It may also restore interrupted work by restarting or by continuing.
 */
using System.Collections.Generic;
using Correct.Medium.Domain.Recognition;

namespace Correct.Medium.Domain.Handlers;

public interface IInputHandler : IHandler
{
    /// <summary>
    /// Capability flags, one for each of the two restore methods below.
    /// </summary>
    bool CanRestoreAndRestart { get; }
    bool CanRestoreAndContinue { get; }
    void RestoreAndRestart();
    Dictionary<int, InputData> RestoreAndContinue();
    InputData Handle();
    void OnSuccess(int packageId, InputData data);
    void OnOutputSuccess(int packageId, InputData data, RecognitionResult recognitionResult);
}

/*
 * Output-side handler contract: it receives input data together with its recognition result and
 * gets a success callback.
 */
using Correct.Medium.Domain.Recognition;

namespace Correct.Medium.Domain.Handlers;

public interface IOutputHandler : IHandler
{
    void Handle(InputData data, RecognitionResult recognitionResult);
    void OnSuccess(InputData inputData, RecognitionResult recognitionResult);
}

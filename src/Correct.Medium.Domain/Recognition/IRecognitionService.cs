/*
 * Asynchronous recognition contract: sending input data returns an int id, which is later passed
 * with the input files to fetch the result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Correct.Medium.Domain.Handlers;

namespace Correct.Medium.Domain.Recognition;

public interface IRecognitionService
{
    Task<int> SendToRecognitionAsync(InputData data);
    Task<RecognitionResult> GetResultAsync(int id, IReadOnlyCollection<InputFile> inputFiles);
}

/*
 * Mutable outcome of recognizing one package: its id, state, recognized documents, unrecognized
 * pages and raw bytes.
 */
using System.Collections.Generic;

namespace Correct.Medium.Domain.Recognition;

public class RecognitionResult
{
    public int PackageId { get; set; }
    public RecognitionStates State { get; set; }
    public IEnumerable<RecognizedDocument> Documents { get; set; }
    public UnrecognizedPages Unrecognized { get; set; }
    public byte[] Raw { get; set; }
}

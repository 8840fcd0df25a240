/*
 * Immutable pairing of an input file with a recognition id, both set once in the constructor.
 */
namespace Correct.Medium.Domain.Handlers;

public class DocumentPage
{
    public InputFile InputFile { get; }
    public int RecognitionId { get; }

    public DocumentPage(InputFile inputFile, int recognitionId)
    {
        InputFile = inputFile;
        RecognitionId = recognitionId;
    }
}

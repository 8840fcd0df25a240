/*
 * Status of a recognition result: recognized, still recognizing, or error.
 */
namespace Correct.Medium.Domain.Recognition;

public enum RecognitionStates
{
    Recognized,
    Recognizing,
    Error
}

/*
 * Result of checking one stamp: whether it corresponds, with a confidence and a message.
 */
namespace Correct.Medium.Domain.Recognition;

public class Stamp
{
    public bool Corresponds { get; set; }
    public float Confidence { get; set; }
    public string Message { get; set; }
}

/*
 * Simple type/value pair attached to a recognized document.
 */
namespace Correct.Medium.Domain.Recognition;

public class Code
{
    public string Type { get; set; }
    public string Value { get; set; }
}

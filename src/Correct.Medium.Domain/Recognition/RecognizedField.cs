/*
 * One extracted key/value with optional table position, field index, confidence and extra
 * entities; the nullable members may be absent.
 */
namespace Correct.Medium.Domain.Recognition;

public class RecognizedField
{
    public string Key { get; set; }
    public string Value { get; set; }
    public int? TableIndex { get; set; }
    public int? TableRow { get; set; }
    public float? Confidence { get; set; }
    public int? FieldIndex { get; set; }
    public Entities Entities { get; set; }
}

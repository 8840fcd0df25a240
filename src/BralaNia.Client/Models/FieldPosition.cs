/*
 * Describes a field's rectangle as offsets and size; the mapper does not copy it.
 */
namespace BralaNia.Client.Models;

public class FieldPosition
{
    public int LeftOffset { get; set; }

    public int TopOffset { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    public int BottomOffset { get; set; }

    public int RightOffset { get; set; }
}

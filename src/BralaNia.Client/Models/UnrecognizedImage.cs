/*
 * A page image that no document claimed; the mapper uses only Id to match it against image ids.
 * Stamps, Codes and TextLines have no setter and start empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace BralaNia.Client.Models;

public class UnrecognizedImage: IImage
{
    public int Id { get; set; }

    public int PackageId { get; set; }

    public IEnumerable<RecognizedField> Fields { get; set; }

    public IEnumerable<object> Stamps { get; } = Enumerable.Empty<object>();
    public IEnumerable<object> Codes { get; } = Enumerable.Empty<object>();
    public IEnumerable<object> TextLines { get; } = Enumerable.Empty<object>();
}

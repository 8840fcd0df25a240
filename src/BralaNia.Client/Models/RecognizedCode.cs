/*
 * A barcode read from a document; the mapper copies Format into Code.Type.
 */
namespace BralaNia.Client.Models;

public class RecognizedCode
{
    public string Format { get; set; }

    public string Value { get; set; }
}

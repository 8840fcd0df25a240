/*
 * Id-only image types; the mapper reads Id through IImage to find pages.
 */
namespace BralaNia.Client.Models;

public class RecognizedDocumentImage: IImage
{
    public int Id { get; set; }
}

public class RecognizedDocumentFile: IImage
{
    public int Id { get; set; }
}

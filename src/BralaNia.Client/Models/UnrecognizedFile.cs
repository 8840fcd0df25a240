/*
 * An unrecognized file; the mapper matches its Id against file ids.
 */
namespace BralaNia.Client.Models;

public class UnrecognizedFile: IImage
{
    public int Id { get; set; }
}

/*
 * Pairs an image id with the id of its package.
 */
namespace BralaNia.Client.Models;

public class PackageImage
{
    public int Id { get; set; }

    public int PackageId { get; set; }
}

/*
 * Wraps a read-only collection of package images.
 */
using System.Collections.Generic;

namespace BralaNia.Client.Models;

public class PackageImages
{
    public IReadOnlyCollection<PackageImage> Images { get; set; }
}

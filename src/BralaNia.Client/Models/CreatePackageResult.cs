/*
 * Holds the package id that the service returns when SaasClient creates a package.
 */
namespace BralaNia.Client.Models;

public class CreatePackageResult
{
    public int PackageId { get; set; }
}

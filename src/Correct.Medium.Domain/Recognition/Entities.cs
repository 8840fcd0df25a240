/*
 * Extra data for a recognized field, holding a single VinCode string.
 */
namespace Correct.Medium.Domain.Recognition;

public class Entities
{
    public string VinCode { get; set; }
}

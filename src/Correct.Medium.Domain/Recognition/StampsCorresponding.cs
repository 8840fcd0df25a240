/*
 * Groups the stamp check results for the contractor and for the customer.
 */
namespace Correct.Medium.Domain.Recognition;

public class StampsCorresponding
{
    public Stamp ContractorStamp { get; set; }
    public Stamp CustomerStamp { get; set; }
}

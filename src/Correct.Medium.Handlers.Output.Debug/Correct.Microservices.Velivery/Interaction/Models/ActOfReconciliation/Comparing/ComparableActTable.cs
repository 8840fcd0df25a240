/*
 * Holds the ordered parts that make up one act's table.
 */
namespace Correct.Microservices.Velivery.Interaction.Models.ActOfReconciliation.Comparing
{
    public class ComparableActTable
    {
        public IEnumerable<ComparableActTablePartDto>? Parts { get; set; }
    }
}

/*
 * Data shape sent to the reconciliation-act compare endpoint, wrapping one table.
 */
namespace Correct.Microservices.Velivery.Interaction.Models.ActOfReconciliation.Comparing
{
    public class ComparableActDto
    {
        public ComparableActTable? Table { get; set; }
    }
}

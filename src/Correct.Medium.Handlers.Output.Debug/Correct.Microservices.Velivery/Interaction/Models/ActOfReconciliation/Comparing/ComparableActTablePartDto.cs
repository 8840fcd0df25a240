/*
 * One contract-level part of an act table, carrying its contract number, date and the Left and
 * Right side data.
 */
namespace Correct.Microservices.Velivery.Interaction.Models.ActOfReconciliation.Comparing
{
    public class ComparableActTablePartDto
    {
        public string? CauseNumber { get; set; }
        public DateTime? CauseDate { get; set; }
        public ComparableActTableDataDto? Left { get; set; }
        public ComparableActTableDataDto? Right { get; set; }
    }
}

/*
 * One operation row of a reconciliation act, with parsed dates and amounts. The required Id may
 * still be null, but GetParts always sets it from the row index and a document postfix.
 */
namespace Correct.Microservices.Velivery.Interaction.Models.ActOfReconciliation.Comparing
{
    public class ComparableActRowDto
    {
        public required string? Id { get; set; }

        public DateTime? Date { get; set; }
        public string? OperationText { get; set; }
        public string? OperationType { get; set; }
        public string? OperationNumber { get; set; }
        public DateTime? OperationDate { get; set; }
        public decimal? Debit { get; set; }
        public decimal? Credit { get; set; }
    }
}

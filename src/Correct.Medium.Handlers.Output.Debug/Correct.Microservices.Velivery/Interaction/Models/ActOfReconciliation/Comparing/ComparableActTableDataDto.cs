/*
 * Amounts and rows for one side of a table part. Any balance or turnover is null when the source
 * text is missing or does not parse as a decimal.
 */
namespace Correct.Microservices.Velivery.Interaction.Models.ActOfReconciliation.Comparing
{
    public class ComparableActTableDataDto
    {
        public decimal? StartBalanceDebit { get; set; }
        public decimal? StartBalanceCredit { get; set; }
        public IEnumerable<ComparableActRowDto>? Rows { get; set; }
        public decimal? FinalBalanceDebit { get; set; }
        public decimal? FinalBalanceCredit { get; set; }
        public decimal? TurnoverDebit { get; set; }
        public decimal? TurnoverCredit { get; set; }
    }
}

/*
 * Registers an output handler under the key "Debug". The handler turns the first two recognized
 * documents of a result into reconciliation-act payloads and posts them to a local compare
 * endpoint twice, once in each direction. GetParts groups one document's fields by table index
 * into parts, and within each part groups them by table row into rows. It parses numbers and dates
 * along the way and falls back to non-table fields for the contract number and date. Handle needs
 * at least two documents, and OnError, OnSuccess and Validate report nothing.
 */
using Autofac;
using Correct.Microservices.Velivery.Interaction.Models.ActOfReconciliation.Comparing;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using RestSharp;

namespace Correct.Medium.Handlers.Output.Debug
{
    [HandlerSettings]
    public class HandlerSettings
    {
    }

    [HandlerModule]
    public class HandlerModule : Autofac.Module
    {
        /// <summary>
        /// The settings type has no members, so the constructor keeps nothing from it.
        /// </summary>
        public HandlerModule(HandlerSettings settings)
        {
        }

        protected override void Load(ContainerBuilder builder)
        {
            // The factory lambda builds a new handler on each resolution, and the key matches the
            // handler's Key property.
            builder.Register<DebugOutputHandler>(_ => new DebugOutputHandler()).Keyed<IOutputHandler>("Debug");
        }
    }

    public class DebugOutputHandler : IOutputHandler, IHandler
    {
        public string Key => "Debug";

        public void OnError(InputData data)
        {
        }

        public Domain.Validation.ValidationResult Validate()
        {
            // Both lists are empty, so validation always passes with no warnings.
            return new Domain.Validation.ValidationResult(Enumerable.Empty<Domain.Validation.ValidationWarning>(), Enumerable.Empty<Domain.Validation.ValidationError>());
        }

        public void Handle(InputData data, RecognitionResult recognitionResult)
        {
            // Each Handle call creates its own client bound to a fixed local port.
            var client = new RestClient("http://localhost:12297");
            var firstDoc = recognitionResult.Documents.First();
            // Skip(1).First() throws InvalidOperationException when the result holds fewer than
            // two documents; any documents past the second are ignored.
            var secondDoc = recognitionResult.Documents.Skip(1).First();

            {
                // The postfixes keep row Ids distinct between the two payloads, so row index 0
                // becomes "0_first" in one and "0_second" in the other.
                var mediumDto = new ComparableActDto()
                {
                    Table = new ComparableActTable
                    {
                        Parts = GetParts(firstDoc, "_first")
                    }
                };
                var ncpDto = new ComparableActDto()
                {
                    Table = new ComparableActTable
                    {
                        Parts = GetParts(secondDoc, "_second")
                    }
                };
                // The same two payloads are posted with main and toCompare swapped, so the
                // comparison runs in both directions. The responses are not read here.
                var request1 = new RestRequest("api/ActOfReconciliation/compare", Method.POST);
                request1.AddJsonBody(new
                {
                    main = mediumDto,
                    toCompare = ncpDto,
                });
                client.Execute(request1);

                var request2 = new RestRequest("api/ActOfReconciliation/compare", Method.POST);
                request2.AddJsonBody(new
                {
                    main = ncpDto,
                    toCompare = mediumDto,
                });
                client.Execute(request2);
            }
            
        }

        /// <summary>
        /// Builds one part per distinct table index, filling only the Left side with that table's
        /// balances and rows.
        /// </summary>
        private static IEnumerable<ComparableActTablePartDto> GetParts(RecognizedDocument doc, string rowIdPostfix)
        {
            // These document-level fields serve as fallbacks when a table has no contract number
            // or date of its own.
            var nonTableFields = doc.Fields.Where(f => f.TableIndex == null).ToList();
            // GroupBy keeps the order of first appearance, so sorting first yields parts in
            // ascending table index; for example, indices 2, 0, 1 give parts for 0, 1, 2.
            return doc.Fields.Where(f => f.TableIndex != null)
                    .OrderBy(f => f.TableIndex)
                    .GroupBy(f => f.TableIndex).Select(g =>
                    {
                        // The table's own value wins over the document-level one, and
                        // SingleOrDefault throws if the key occurs more than once in either place.
                        var contractDateString = g.SingleOrDefault(f => f.Key == "ContractDate")?.Value ?? nonTableFields.SingleOrDefault(f => f.Key == "ContractDate")?.Value;

                        // TryParse on a null or unparsable string yields false and therefore null.
                        // Parsing uses the current culture's number format.
                        var finalBalanceCreditString = g.SingleOrDefault(f => f.Key == "FinalBalanceCredit1")?.Value;
                        var finalBalanceDebitString = g.SingleOrDefault(f => f.Key == "FinalBalanceDebit1")?.Value;


                        var initialBalanceCreditString = g.SingleOrDefault(f => f.Key == "InitialBalanceCredit1")?.Value;
                        var initialBalanceDebitString = g.SingleOrDefault(f => f.Key == "InitialBalanceDebit1")?.Value;


                        return new ComparableActTablePartDto()
                        {
                            CauseNumber = g.SingleOrDefault(f => f.Key == "ContractNumber")?.Value ?? nonTableFields.SingleOrDefault(f => f.Key == "ContractNumber")?.Value,
                            CauseDate = DateTime.TryParse(contractDateString, out var dt) ? dt : null,
                            Left = new ComparableActTableDataDto
                            {
                                FinalBalanceCredit = decimal.TryParse(finalBalanceCreditString, out var fbc) ? fbc : null,
                                FinalBalanceDebit = decimal.TryParse(finalBalanceDebitString, out var fbd) ? fbd : null,
                                StartBalanceCredit = decimal.TryParse(initialBalanceCreditString, out var sbc) ? sbc : null,
                                StartBalanceDebit = decimal.TryParse(initialBalanceDebitString, out var sbd) ? sbd : null,

                                Rows = g.Where(q => q.TableRow != null).OrderBy(q => q.TableRow).GroupBy(q => q.TableRow).Select((row, i) =>
                                {
                                    // Rows are grouped by table row in ascending order, and a key
                                    // repeated within one row makes SingleOrDefault throw.
                                    var debitField = row.SingleOrDefault(f => f.Key == "Debit1");
                                    var creditField = row.SingleOrDefault(f => f.Key == "Credit1");
                                    var opNumField = row.SingleOrDefault(f => f.Key == "CauseNum1");
                                    var opDateField = row.SingleOrDefault(f => f.Key == "CauseDate1");
                                    var textField = row.SingleOrDefault(f => f.Key == "Name1");
                                    var dateField = row.SingleOrDefault(f => f.Key == "Date1");

                                    // A row with no credit, debit or text is dropped later by the
                                    // null filter. The index i still counts it, so Ids can skip;
                                    // rows 0, 1, 2 with row 1 empty give "0_first" and "2_first".
                                    if(creditField == null && debitField == null && textField == null)
                                    {
                                        return null;
                                    }

                                    return new ComparableActRowDto
                                    {
                                        Id = i.ToString() + rowIdPostfix,

                                        Credit = decimal.TryParse(creditField?.Value, out var cre) ? cre : null,
                                        Debit = decimal.TryParse(debitField?.Value, out var deb) ? deb : null,
                                        OperationNumber = opNumField?.Value,
                                        OperationDate = DateTime.TryParse(opDateField?.Value, out var opDate) ? opDate : null,
                                        OperationText = textField?.Value,
                                        Date = DateTime.TryParse(dateField?.Value, out var dt) ? dt : null,
                                    };
                                }).Where(d => d != null).ToList()!
                            },
                        };
                    }).ToList();
        }

        /// <summary>
        /// Success needs no extra action, because all output happens in Handle.
        /// </summary>
        public void OnSuccess(InputData inputData, RecognitionResult recognitionResult)
        {
        }
    }
}

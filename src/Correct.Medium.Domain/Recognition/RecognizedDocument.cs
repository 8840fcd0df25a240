/*
 * One recognized document with its type, pages, extracted fields, codes and stamp checks.
 */
using System.Collections.Generic;
using Correct.Medium.Domain.Handlers;


namespace Correct.Medium.Domain.Recognition;

public class RecognizedDocument
{
    /// <summary>
    /// Each document carries its own PDF creator, so its pages can be rendered without a separate
    /// dependency.
    /// </summary>
    public IPdfCreator PdfCreator { get; set; }
    public string DocType { get; set; }
    public IEnumerable<DocumentPage> Pages { get; set; }
    public IEnumerable<RecognizedField> Fields { get; set; }
    public IEnumerable<Code> Codes { get; set; }
    public StampsCorresponding StampsCorresponding { get; set; }
}

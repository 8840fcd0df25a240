/*
 * Enumerable wrapper over unrecognized pages, carrying a settable PDF creator alongside.
 */
using System.Collections;
using System.Collections.Generic;
using Correct.Medium.Domain.Handlers;

namespace Correct.Medium.Domain.Recognition;

public class UnrecognizedPages : IEnumerable<DocumentPage>
{
    private readonly IEnumerable<DocumentPage> _pages;
    public IPdfCreator PdfCreator { get; set; }

    public UnrecognizedPages(IEnumerable<DocumentPage> pages)
    {
        // The sequence is kept as given, not copied, so a null argument fails only when
        // enumeration starts.
        _pages = pages;
    }

    public IEnumerator<DocumentPage> GetEnumerator()
    {
        return _pages.GetEnumerator();
    }

    /// <summary>
    /// Non-generic enumeration just forwards to the generic enumerator above.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

/*
 * Builds a PDF from the chosen document pages by sending their RecognitionId values to
 * SaasClient's createPdf call. It blocks on Result, so a failure arrives wrapped in an
 * AggregateException.
 */
using System.Collections.Generic;
using System.Linq;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;

namespace BralaNia.Client.Services;

public class PdfCreator : IPdfCreator
{
    private readonly SaasClient _saasClient;

    public PdfCreator(SaasClient saasClient)
    {
        _saasClient = saasClient;
    }

    public byte[] GetPdf(int packageId, IEnumerable<DocumentPage> pages)
    {
        return _saasClient.GetPdfInternalAsync(packageId, pages.Select(p => p.RecognitionId)).Result;
    }
}

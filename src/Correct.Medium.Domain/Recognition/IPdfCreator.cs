/*
 * Builds PDF bytes for given pages, taking the package id as well.
 */
using System.Collections.Generic;
using Correct.Medium.Domain.Handlers;

namespace Correct.Medium.Domain.Recognition;

public interface IPdfCreator
{
    byte[] GetPdf(int packageId, IEnumerable<DocumentPage> pages);
}

/*
 * One recognized document: its type, image ids for pages and files, fields, barcodes and stamp
 * checks. Any list may arrive null, and the mapper substitutes empty sequences.
 */
using System.Collections.Generic;

namespace BralaNia.Client.Models;

public class RecognizedDocument
{
    public string DocType { get; set; }

    public IEnumerable<RecognizedDocumentImage> Pages { get; set; }

    public IEnumerable<RecognizedDocumentImage> Files { get; set; }

    public IEnumerable<RecognizedField> Fields { get; set; }

    public IEnumerable<RecognizedCode> Codes { get; set; }
    public RecognizedStampsCorresponding StampsCorresponding { get; set; }
}

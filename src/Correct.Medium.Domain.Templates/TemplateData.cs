/*
 * Holds what a template can refer to: the package id, the receipt time, the document and named
 * custom variables.
 */
using System;
using System.Collections.Generic;
using Correct.Medium.Domain.Recognition;

namespace Correct.Medium.Domain.Templates;

public class TemplateData
{
    public int PackageId { get; }

    public RecognizedDocument Document { get; }

    public IDictionary<string, string> CustomVariables { get; }

    public DateTimeOffset ReceivedAt { get; }

    public string DefaultDatetimeFormat { get; } = "YMTHD";

    public TemplateData(int packageId, DateTimeOffset receivedAt, RecognizedDocument document = null, IDictionary<string, string> customVariables = null)
    {
        PackageId = packageId;
        ReceivedAt = receivedAt;
        Document = document;
        // A null dictionary becomes an empty one, so ProcessVariable can look names up without a
        // null check.
        CustomVariables = customVariables ?? new Dictionary<string, string>();
    }
}

using System.Text.Json.Serialization;
using Correct.Medium.Domain.Configuration;
using Correct.Medium.Domain.Configuration.System;

namespace Correct.Medium.Domain.Templates
{
    public enum TemplateSystemVariables
    {
        PackageId,
        ReceivedAt,
        DocType,
        SourceFileName,
        Barcode,
        CurrentFileNameWithExtension
    }
}

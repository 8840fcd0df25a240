/*
 * Built-in placeholder names that ProcessVariable recognizes; Enum.TryParse matches them ignoring
 * case.
 */
using System.Text.Json.Serialization;
using Correct.Medium.Domain.Configuration;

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

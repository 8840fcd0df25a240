/*
 * Wraps each document in TemplateData with the package id and the current time; because the Select
 * is lazy, the time is read as each item is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Correct.Medium.Domain.Recognition;

namespace Correct.Medium.Domain.Templates
{
    public static class RecognitionResultExtensions
    {
        public static IEnumerable<TemplateData> ToTemplateData(this RecognitionResult recognitionResult)
        {
            return recognitionResult.Documents.Select(doc => new TemplateData(recognitionResult.PackageId, DateTimeOffset.Now, doc, null));
        }
    }
}

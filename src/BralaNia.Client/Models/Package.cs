/*
 * Mirrors the package JSON returned by GET packages/{id}: documents, unrecognized images and
 * files, and the recognition state. The empty array defaults cover properties the JSON omits, but
 * an explicit null still replaces them.
 */
using System;
using System.Collections.Generic;
using BralaNia.Client.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BralaNia.Client.Models;

public class Package
{
    public int Id { get; set; }

    public DateTimeOffset CreatedAt { get; set; }

    public IEnumerable<RecognizedDocument> Documents { get; set; } = Array.Empty<RecognizedDocument>();

    public IEnumerable<UnrecognizedImage> UnrecognizedPages { get; set; } = Array.Empty<UnrecognizedImage>();

    public IEnumerable<UnrecognizedFile> UnrecognizedFiles { get; set; } = Array.Empty<UnrecognizedFile>();

    /// <summary>
    /// The state arrives as its name and is parsed with StringEnumConverter.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public PackageRecognitionStates State { get; set; }
}

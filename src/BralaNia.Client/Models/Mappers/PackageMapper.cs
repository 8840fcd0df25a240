/*
 * Turns a Package read from the recognition service into the domain RecognitionResult. Packages
 * that are not yet Recognized return early with only the id and the state. Otherwise each
 * document's pages and files become DocumentPage entries tied back to the caller's InputFile. The
 * link is made through the id lists that SendToRecognitionAsync stored on each file. Fields, codes
 * and stamp checks are copied into their domain types.
 */
using System.Collections.Generic;
using System.Linq;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using BralaNia.Client.Models.Enums;
using Domain = Correct.Medium.Domain;

namespace BralaNia.Client.Models.Mappers;

internal static class PackageMapper
{
    /// <summary>
    /// raw is the response body and ends up in Raw. inputFiles must carry the RecognitionFilesIds
    /// and RecognitionImagesIds filled when the package was sent, or every page gets a null file.
    /// </summary>
    public static RecognitionResult ToRecognitionResult(this Package package, byte[] raw, IReadOnlyCollection<InputFile> inputFiles)
    {
        // Any state other than Recognizing or Recognized, including unknown future values, maps to
        // Error.
        var state = package.State switch
        {
            PackageRecognitionStates.Recognizing => RecognitionStates.Recognizing,
            PackageRecognitionStates.Recognized => RecognitionStates.Recognized,
            _ => RecognitionStates.Error
        };

        // For Recognizing and Error, Raw, Documents and Unrecognized keep their defaults.
        if (state != RecognitionStates.Recognized)
        {
            return new RecognitionResult
            {
                PackageId = package.Id,
                State = state
            };
        }

        // isFile picks which id list is searched. Ids are compared as strings, so image 17 matches
        // the entry "17". SingleOrDefault gives null when no input file lists the id, and it
        // throws if two input files list the same id.
        DocumentPage ToPage(IImage p, bool isFile) => new DocumentPage(isFile
                ? inputFiles.SingleOrDefault(f => f.RecognitionFilesIds.Contains(p.Id.ToString()))
                : inputFiles.SingleOrDefault(f => f.RecognitionImagesIds.Contains(p.Id.ToString())),
            p.Id);

        // A null collection from the JSON becomes empty. Unrecognized images are looked up among
        // image ids and unrecognized files among file ids.
        var unrecognizedPages = package.UnrecognizedPages?.Select(f => ToPage(f, false)) ?? Enumerable.Empty<DocumentPage>();
        var unrecognizedFiles = package.UnrecognizedFiles?.Select(f => ToPage(f, true)) ?? Enumerable.Empty<DocumentPage>();

        // Unrecognized holds the unrecognized images first and then the unrecognized files.
        return new RecognitionResult
        {
            PackageId = package.Id,
            Raw = raw,
            State = state,
            Documents = package.Documents.Select(d =>
            {
                // In each document, its page images come first and its files follow in the same
                // list.
                var pages = (d.Pages?.Select(p => ToPage(p, false)) ?? Enumerable.Empty<DocumentPage>()).Concat(
                    d.Files?.Select(p => ToPage(p, true)) ?? Enumerable.Empty<DocumentPage>());

                // The doc type "Invoice" is replaced by its Russian name and other types pass
                // through unchanged. FieldValue is turned into text with ToString, and a null
                // value stays null. Of the nomenclature entities, only Vin is copied. Fields and
                // Codes stay lazy queries, while Pages is materialized. A missing stamp side stays
                // null.
                return new Domain.Recognition.RecognizedDocument
                {
                    Pages = pages.ToList(),
                    DocType = d.DocType == "Invoice" ? "Счет" : d.DocType,
                    Fields = d.Fields?.Select(f => new Domain.Recognition.RecognizedField
                    {
                        Key = f.FieldKey,
                        Value = f.FieldValue?.ToString(),
                        TableRow = f.TableRow,
                        Confidence = f.Confidence,
                        TableIndex = f.TableIndex,
                        FieldIndex = f.FieldIndex,
                        Entities = new Domain.Recognition.Entities
                        {
                            VinCode = f.Nomenclature?.Entities?.Vin
                        }
                    }) ?? Enumerable.Empty<Domain.Recognition.RecognizedField>(),
                    Codes = d.Codes?.Select(c => new Code
                    {
                        Value = c.Value,
                        Type = c.Format
                    }) ?? Enumerable.Empty<Code>(),
                    StampsCorresponding = d.StampsCorresponding == null
                        ? null
                        : new StampsCorresponding
                        {
                            ContractorStamp = d.StampsCorresponding.ContractorStamp == null
                                ? null
                                : new Stamp
                                {
                                    Confidence = d.StampsCorresponding.ContractorStamp.Confidence,
                                    Corresponds = d.StampsCorresponding.ContractorStamp.Corresponds,
                                    Message = d.StampsCorresponding.ContractorStamp.Message
                                },
                            CustomerStamp = d.StampsCorresponding.CustomerStamp == null
                                ? null
                                : new Stamp
                                {
                                    Confidence = d.StampsCorresponding.CustomerStamp.Confidence,
                                    Corresponds = d.StampsCorresponding.CustomerStamp.Corresponds,
                                    Message = d.StampsCorresponding.CustomerStamp.Message
                                }
                        }
                };
            })
                .ToList(),
            Unrecognized = new UnrecognizedPages(unrecognizedPages.Concat(unrecognizedFiles).ToList()), 
        };
    }
}

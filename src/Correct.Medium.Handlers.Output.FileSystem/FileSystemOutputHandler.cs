/*
 * Writes a recognition package to disk. Template data built from the recognition result, plus
 * documents made from unrecognized pages, is each rendered to a PDF by the PDF creator. Each PDF
 * is saved to a path that the template processor builds from the settings. Afterwards the raw
 * recognition result may be written too. Save failures are collected across all documents and
 * thrown together. In that case the raw result is not written. Existing files are never
 * overwritten, because a numeric suffix is added instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Configuration.Fields;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using Correct.Medium.Domain.Templates;
using Correct.Medium.Domain.Validation;
using Correct.InfraCore.Logging;

namespace Correct.Medium.Handlers.Output.FileSystem;

[HandlerSettings]
public class HandlerSettings
{
    /// <summary>
    /// Путь для сохранения отдельного документа в формате PDF
    /// </summary>
    public string DocumentFilePathTemplate { get; set; } = null!;

    /// <summary>
    /// Путь к файлу с сохранением результата распознавания
    /// </summary>
    public string? RecognitionResultFilePathTemplate { get; set; } = null!;

    /// <summary>
    /// Путь для групп нераспознанных страниц
    /// </summary>
    public string UnrecognizedFilePathTemplate { get; set; } = null!;

    /// <summary>
    /// Значение нераспознанных полей для шаблона имени файла
    /// </summary>
    public string UnrecognizedFieldTemplate { get; set; } = null!;

    /// <summary>
    /// Single turns each unrecognized page into its own document; MultiFile groups unrecognized
    /// pages by input file name; any other value makes Handle throw.
    /// </summary>
    public FileGroupTypes UnrecognizedFilesGroupType { get; set; } = FileGroupTypes.Single;
}

public class FileSystemOutputHandler : IOutputHandler
{
    private readonly HandlerSettings _settings;
    private readonly ITemplateProcessor _templateProcessor;
    private readonly IPdfCreator _pdfCreator;
    private readonly IFieldSettingsResolver _fieldSettingsResolver;

    public FileSystemOutputHandler(
        HandlerSettings settings,
        ITemplateProcessor templateProcessor,
        IPdfCreator pdfCreator,
        IFieldSettingsResolver fieldSettingsResolver)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _templateProcessor = templateProcessor ?? throw new ArgumentNullException(nameof(templateProcessor));
        _pdfCreator = pdfCreator;
        _fieldSettingsResolver = fieldSettingsResolver;
    }

    public void Handle(InputData inputData, RecognitionResult recognitionResult)
    {
        // Taken once so that every path built in this call, the raw-result path included, uses the
        // same time.
        var now = DateTimeOffset.Now;
        var templateData = recognitionResult.ToTemplateData().ToList();
        // A null or empty Unrecognized collection adds no documents.
        if (recognitionResult.Unrecognized?.Any() == true)
        {
            // Example: pages from a.tif, a.tif and b.tif give three documents under Single and two
            // under MultiFile. Their null DocType later selects UnrecognizedFilePathTemplate.
            IEnumerable<TemplateData> unrecognizedTemplateData = _settings.UnrecognizedFilesGroupType switch
            {
                FileGroupTypes.Single => recognitionResult.Unrecognized.Select(u =>
                {
                    RecognizedDocument rd = new RecognizedDocument()
                    {
                        Fields = Enumerable.Empty<RecognizedField>(),
                        DocType = null,
                        Pages = new [] {u}.ToList()

                    };
                    return new TemplateData(recognitionResult.PackageId, now,
                        rd
                    );
                }).ToList(),
                    FileGroupTypes.MultiFile => recognitionResult.Unrecognized
                    .GroupBy(u => u.InputFile.Name)
                    .Select(u => {
                        RecognizedDocument rd = new RecognizedDocument()
                        {
                            Fields = Enumerable.Empty<RecognizedField>(),
                            DocType = null,
                            Pages = u.ToList()
                        };
                        return new TemplateData(recognitionResult.PackageId, now, rd
                        );
                    }).ToList(),
                _ => throw new ArgumentOutOfRangeException($"Неизвестное значение перечисления типов группировки файлов: {_settings.UnrecognizedFilesGroupType}"),
            };
            templateData.AddRange(unrecognizedTemplateData);
        }
        var saveErrors = new List<Exception>();
        foreach (var data in templateData)
        {
            var template = data.Document.DocType == null
                ? _settings.UnrecognizedFilePathTemplate
                : _settings.DocumentFilePathTemplate;

            // A document whose template is blank is skipped without an error or any log entry.
            if (string.IsNullOrWhiteSpace(template))
            {
                continue;
            }
            var filePath =
                _templateProcessor.Process(template, data, _settings.UnrecognizedFieldTemplate, _fieldSettingsResolver);

            LogManager.GetLogger().Debug($"Документ {data.Document.DocType} пакета {recognitionResult.PackageId} будет сохранен в папку {filePath}");
            // A document with no pages still gets its path computed and logged, but no file is
            // written.
            if (data.Document.Pages.Any())
            {
                try
                {                    
                    var document = _pdfCreator.GetPdf(recognitionResult.PackageId, data.Document.Pages);
                    Save(filePath, document);
                }
                catch (Exception e)
                {
                    // The loop continues so that one failed document does not stop the rest from
                    // being saved.
                    saveErrors.Add(e);
                    continue;
                }
            }
        }
        if (saveErrors.Any())
        {
            // Throwing here also means the raw recognition result is not written for this package.
            throw new AggregateException($"Не удалось сохранить документы пакета {recognitionResult.PackageId}", saveErrors);
        }
        // Writing the raw result is optional and happens only when its template is set.
        if (string.IsNullOrWhiteSpace(_settings.RecognitionResultFilePathTemplate))
        {
            return;
        }

        // Built from only the package id and the timestamp, so this path template cannot draw on
        // any document's fields.
        var resultData = new TemplateData(recognitionResult.PackageId, now);
        var dataFilePath = _templateProcessor.Process(_settings.RecognitionResultFilePathTemplate, resultData,
            _settings.UnrecognizedFieldTemplate, _fieldSettingsResolver);

        Save(dataFilePath, recognitionResult.Raw);
    }

    public void OnSuccess(InputData inputData, RecognitionResult recognitionResult)
    {
        //ничего не делаем
    }

    public string Key => "FileSystem";

    public void OnError(InputData inputData)
    {
    }

    public ValidationResult Validate()
    {
        return new ValidationResult(Enumerable.Empty<ValidationWarning>(), Enumerable.Empty<ValidationError>());
    }

    static void Save(string filePath, byte[] content)
    {
        // Double quotes become single quotes and question marks are removed, before the directory
        // is derived from the path.
        filePath = filePath.Replace("\"", "'").Replace("?", string.Empty);
        var directory = Path.GetDirectoryName(filePath);

        // Creates the whole missing directory chain so that the write below has a target folder.
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory!);
        }

        var i = 1;
        var resultFilePath = filePath;
        // Example: if report.pdf exists, report_1.pdf and then report_2.pdf are tried. Each
        // candidate comes from the original name, so suffixes never stack as report_1_2.pdf.
        while (File.Exists(resultFilePath))
        {
            resultFilePath = Path.Combine(directory!, $"{Path.GetFileNameWithoutExtension(filePath)}_{i}{Path.GetExtension(filePath)}");
            i++;
        }
        File.WriteAllBytes(resultFilePath, content);
    }
}

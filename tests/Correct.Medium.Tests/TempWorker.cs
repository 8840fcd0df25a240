/*
 * Gives each test its own temporary folder and a worker container built through WorkerModule from
 * settings JSON. The input, processing, success, error and norequired folders all sit inside that
 * temporary folder. Tests write page files with Drop, run one pass with ProcessAsync and list
 * results with Names. Doc and Field build the page JSON that the StandInServer recognition reads,
 * and StandInFixture keeps that server running for the whole Worker collection.
 */
using Autofac;
using Correct.Medium.App.Worker.Autofac;
using Correct.Medium.App.Worker.Settings;
using Correct.Medium.Domain.Services;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using StandInServer;
using Xunit;

namespace Correct.Medium.Tests;

/// <summary>The stand-in server, in-process on localhost:12297, for the tests that run the worker's jobs.</summary>
public sealed class StandInFixture : IAsyncLifetime
{
    /// <summary>
    /// The app is built with no arguments and started once, so every class in the Worker collection
    /// reaches the same app and its registered services.
    /// </summary>
    public WebApplication App { get; } = StandInServer.Program.Build([]);
    public Task InitializeAsync() => App.StartAsync();
    public async Task DisposeAsync() => await App.DisposeAsync();
}

/// <summary>ProcessingService keeps unprocessed packages in a static field: these classes run one after another.</summary>
[CollectionDefinition("Worker")]
public class WorkerCollection : ICollectionFixture<StandInFixture>;

/// <summary>A temporary folder and a container built the way Program builds it, from settings in JSON.</summary>
public sealed class TempWorker : IDisposable
{
    public string Dir { get; } = Directory.CreateTempSubdirectory("medium-").FullName;

    public string Path(string relative) => System.IO.Path.Combine(Dir, relative);

    /// <summary>
    /// outputs is a JSON array placed into Handlers.Outputs after {dir} is replaced with Dir.
    /// inputDirectory swaps only the input folder, which lets a test point it at an uncreatable
    /// path. The caller owns the returned container and disposes it.
    /// </summary>
    public IContainer Build(string outputs, string inputDirectory = null, int maxFiles = 5, string apiKey = RecognitionStandIn.DefaultApiKey, bool recursive = false)
    {
        // InvoiceNumber is the one required field and the one compared for duplicates; files whose
        // documents lack it go to the norequired folder.
        var settings = JsonConvert.DeserializeObject<AppSettings>($$"""
            {
              "CommonSettings": { "WorkerIntervalInSeconds": 1 },
              "RecognitionServiceSettings": { "BaseUrl": "{{StandInServer.Program.DefaultUrl}}/", "ApiKey": "{{apiKey}}" },
              "LogSettings": { "MinimumLevel": "Warning", "Console": { "IsEnabled": true } },
              "Handlers": {
                "Inputs": [ { "Type": "FileSystem", "Settings": {
                  "SearchPattern": "*.txt", "InputDirectory": "{{inputDirectory ?? Path("in")}}", "ProcessingDirectory": "{{Path("processing")}}",
                  "SuccessDirectory": "{{Path("success")}}", "ErrorDirectory": "{{Path("error")}}", "MaxFilesInPackage": {{maxFiles}}, "RecursiveSearch": {{(recursive ? "true" : "false")}},
                  "UseDirectoryForDocumentsWithoutRequiredFields": true, "DocumentsWithoutRequiredFieldsDirectory": "{{Path("norequired")}}" } } ],
                "Outputs": {{outputs.Replace("{dir}", Dir)}}
              },
              "Fields": {
                "DocType": {}, "InvoiceNumber": { "Required": true, "UseToCompareForDuplicate": true }, "Amount": {},
                "ReceivedAt": { "Template": "{ReceivedAt:D.MTH.Y}" }, "IsDuplicate": {}
              }
            }
            """);
        // assemblies.json is read from AppContext.BaseDirectory, beside the test assembly.
        var assemblies = JsonConvert.DeserializeObject<AssembliesConfig>(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "assemblies.json")));

        var builder = new ContainerBuilder();
        builder.RegisterModule(new WorkerModule(settings, assemblies));
        return builder.Build();
    }

    public static async Task ProcessAsync(IContainer container)
    {
        // A new lifetime scope per pass, disposed afterwards, keeps scoped services from carrying
        // over between passes of one container.
        await using var scope = container.BeginLifetimeScope();
        await scope.Resolve<IProcessingService>().ProcessAsync();
    }

    public void Drop(string name, params string[] pages)
    {
        var file = Path($"in/{name}");
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
        // The form feed separates pages, so each entry of pages becomes one page of the file.
        File.WriteAllText(file, string.Join("\f", pages));
    }

    /// <summary>
    /// Returns relative paths found recursively, in ordinal order, and an empty array when the
    /// folder does not exist, so a folder that was never created counts as empty.
    /// </summary>
    public string[] Names(string folder) =>
        Directory.Exists(Path(folder)) ? Directory.GetFiles(Path(folder), "*", SearchOption.AllDirectories).Select(f => System.IO.Path.GetRelativePath(Path(folder), f)).Order(StringComparer.Ordinal).ToArray() : [];

    /// <summary>
    /// Confidence defaults to 0.9, above the 50 thresholds used in the outputs; a null table or row
    /// is written as JSON null.
    /// </summary>
    public static string Field(string key, string value, double confidence = 0.9, int? table = null, int? row = null) =>
        JsonConvert.SerializeObject(new { fieldKey = key, fieldValue = value, confidence, tableIndex = table, tableRow = row });

    public static string Doc(string docType, params string[] fields) => $$"""{"docType": "{{docType}}", "fields": [{{string.Join(",", fields)}}]}""";

    /// <summary>
    /// The recursive delete removes everything the worker wrote under Dir.
    /// </summary>
    public void Dispose() => Directory.Delete(Dir, true);
}

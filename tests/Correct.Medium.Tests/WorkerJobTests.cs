/*
 * Drives the worker pipeline through TempWorker containers with an empty outputs array or a Debug
 * output to check how folders are handled. The cases cover start-up validation and restoring
 * leftover files, how the input handler picks and sorts files, and where input files end up when
 * an output fails. The last case calls the recognition client directly against the StandInServer
 * app and checks how a recognized package maps to documents, pages and unrecognized parts.
 */
using System.Text;
using Autofac;
using Correct.Medium.App.Worker;
using Correct.Medium.Domain;
using Correct.Medium.Domain.Handlers;
using Correct.Medium.Domain.Recognition;
using Correct.Medium.Domain.Services;
using Correct.Medium.Domain.Validation;
using Correct.Medium.Domain.Validation.Services;
using Xunit;
using static Correct.Medium.Tests.TempWorker;

namespace Correct.Medium.Tests;

[Collection("Worker")]
public class WorkerJobTests
{
    [Fact]
    public async Task Start_refuses_an_uncreatable_input_folder_and_restores_left_files_to_error()
    {
        using var worker = new TempWorker();
        File.WriteAllText(worker.Path("blocker"), "");
        // blocker is a file, so blocker/in cannot be created; validation reports Error and
        // Worker.StartAsync refuses to start with FatalException.
        using (var invalid = worker.Build("[]", inputDirectory: worker.Path("blocker/in")))
        {
            Assert.Equal(ValidationStates.Error, invalid.Resolve<IValidationService>().Validate().State);
            await Assert.ThrowsAsync<FatalException>(() => new Worker(invalid).StartAsync(CancellationToken.None));
        }

        using var container = worker.Build("[]");
        Assert.Equal(ValidationStates.Success, container.Resolve<IValidationService>().Validate().State);
        // processing exists once the valid container is built and validated, so this write needs
        // no CreateDirectory.
        File.WriteAllText(worker.Path("processing/left.txt"), "left");
        // Restore moves whatever is left in processing to error, keeping the plain name without
        // the suffix that processed files get.
        container.Resolve<IProcessingService>().Restore();
        Assert.Equal(["left.txt"], worker.Names("error"));
    }

    [Fact]
    public async Task Input_takes_matching_files_up_to_the_package_size_and_sorts_them_by_required_fields()
    {
        using var worker = new TempWorker();
        // maxFiles 2 caps one package at two of the three .txt files. Which two is not fixed, so
        // the loop below checks only the ones that were taken.
        using var container = worker.Build("[]", maxFiles: 2);
        worker.Drop("a.txt", Doc("Act", Field("InvoiceNumber", "A-1")));
        worker.Drop("b.txt", Doc("Act", Field("Amount", "5")));
        worker.Drop("c.txt", Doc("Act", Field("Amount", "6")));
        // d.dat does not match the *.txt pattern and stays in the input folder.
        worker.Drop("d.dat", Doc("Act", Field("InvoiceNumber", "D-1")));

        await ProcessAsync(container);

        var left = worker.Names("in");
        Assert.Equal(2, left.Length);
        Assert.Contains("d.dat", left);
        foreach (var name in new[] { "a", "b", "c" }.Where(n => !left.Contains($"{n}.txt")))
        {
            // a has the required InvoiceNumber and goes to success; b and c lack it and go to
            // norequired.
            var folder = name == "a" ? "success" : "norequired";
            Assert.Single(worker.Names(folder), f => f.StartsWith($"{name}_") && f.EndsWith(".txt"));
        }
        // Every taken file has left processing by the end of the pass.
        Assert.Empty(worker.Names("processing"));
    }

    [Fact]
    public async Task Input_keeps_apart_same_named_files_from_subfolders()
    {
        using var worker = new TempWorker();
        // The recursive search finds scan.txt in each of five subfolders, and the default package
        // size of 5 lets all five fit in one package.
        using var container = worker.Build("[]", recursive: true);
        foreach (var folder in new[] { "1", "2", "3", "4", "5" })
            worker.Drop($"{folder}/scan.txt", Doc("Act", Field("InvoiceNumber", folder)));

        await ProcessAsync(container);

        // Same-named files from different folders do not overwrite each other, so all five reach
        // success.
        Assert.Equal(5, worker.Names("success").Length);
        Assert.Empty(worker.Names("error"));
    }

    [Fact]
    public async Task Input_files_go_to_the_error_folder_when_an_output_fails()
    {
        using var worker = new TempWorker();
        // The Debug output fails with a single document, so the whole package goes to error.
        using var container = worker.Build("""[ { "Type": "Debug", "Settings": {} } ]""");
        worker.Drop("single.txt", Doc("Act", Field("InvoiceNumber", "A-1")));

        await ProcessAsync(container);

        Assert.Single(worker.Names("error"), f => f.StartsWith("single_"));
        Assert.Empty(worker.Names("success"));
    }

    [Fact]
    public async Task Recognition_client_refuses_a_wrong_key_and_maps_a_recognized_package()
    {
        using var worker = new TempWorker();
        using (var wrongKey = worker.Build("[]", apiKey: "wrong"))
        {
            // The wrong key already fails while IProcessingService is resolved, and the exception
            // text carries the client's authorization message.
            var error = Assert.ThrowsAny<Exception>(() => wrongKey.Resolve<IProcessingService>());
            Assert.Contains("Не удалось авторизоваться на сервисе распознавания", error.ToString());
        }

        using var container = worker.Build("[]");
        var recognition = container.Resolve<IRecognitionService>();
        var page = """
            {"docType": "Invoice", "fields": [{"fieldKey": "InvoiceNumber", "fieldValue": "INV-7", "confidence": 0.75, "tableIndex": 1, "tableRow": 2}],
             "codes": [{"format": "CODE_128", "value": "BC-1"}],
             "stampsCorresponding": {"contractorStamp": {"corresponds": true, "confidence": 0.5, "message": "ok"}}}
            """;
        // The form feed splits scan.txt into a document page and a page that is not JSON;
        // other.txt holds no document at all.
        var file = new InputFile("scan.txt", Encoding.UTF8.GetBytes(page + "\fnot a document"), "scan.txt");
        var other = new InputFile("other.txt", Encoding.UTF8.GetBytes("nothing"), "other.txt");

        var id = await recognition.SendToRecognitionAsync(new InputData([file, other]));
        var result = await recognition.GetResultAsync(id, [file, other]);

        Assert.Equal(RecognitionStates.Recognized, result.State);
        var document = Assert.Single(result.Documents);
        // docType Invoice is mapped to another name rather than passed through.
        Assert.Equal("Счет", document.DocType);
        var field = Assert.Single(document.Fields);
        Assert.Equal(("InvoiceNumber", "INV-7", 0.75f, 1, 2), (field.Key, field.Value, field.Confidence, field.TableIndex, field.TableRow));
        // The format of the codes entry maps to Code.Type.
        Assert.Equal(("CODE_128", "BC-1"), (Assert.Single(document.Codes).Type, document.Codes.Single().Value));
        Assert.True(document.StampsCorresponding.ContractorStamp.Corresponds);
        // A stamp left out of the response maps to null.
        Assert.Null(document.StampsCorresponding.CustomerStamp);
        // The page keeps the very InputFile instance that was sent.
        Assert.Same(file, Assert.Single(document.Pages).InputFile);
        // Unrecognized pages keep the order of the files: the second page of scan.txt, then
        // other.txt.
        Assert.Equal([file, other], result.Unrecognized.Select(p => p.InputFile));
        Assert.Contains("\"Recognized\"", Encoding.UTF8.GetString(result.Raw));
    }
}

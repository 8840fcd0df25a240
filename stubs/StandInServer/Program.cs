// Stand-in server for the services that can't be had on this machine: the BralaNia recognition API,
// the Google Sheets API v4, the reconciliation comparison service and Seq's ingestion endpoint.
// Not the real services: it does only what the worker's calls need, in memory, on localhost.
namespace StandInServer;

public static class Program
{
    public const string DefaultUrl = "http://localhost:12297";

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls(DefaultUrl);
        }
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddRequestDecompression();
        builder.Services.AddSingleton(new RecognitionStandIn(builder.Configuration["ApiKey"] ?? RecognitionStandIn.DefaultApiKey));
        builder.Services.AddSingleton<SheetsStandIn>();
        builder.Services.AddSingleton<ReconciliationStandIn>();

        var app = builder.Build();
        app.UseRequestDecompression();
        app.Use(async (context, next) =>
        {
            await next();
            Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString} -> {context.Response.StatusCode}");
        });

        app.MapRecognition();
        app.MapSheets();
        app.MapReconciliation();
        app.MapSeq();

        var recognition = app.Services.GetRequiredService<RecognitionStandIn>();
        Console.WriteLine($"Recognition stand-in: ApiKey \"{recognition.ApiKey}\", token for AuthToken \"{recognition.Token}\"");
        return app;
    }
}

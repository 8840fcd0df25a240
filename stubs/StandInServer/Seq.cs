// Stand-in for Seq's ingestion endpoint used by the Seq log destination: prints the events it receives.
namespace StandInServer;

public static class SeqEndpoints
{
    public static void MapSeq(this WebApplication app)
    {
        app.MapPost("api/events/raw", async (HttpRequest request) =>
        {
            using var reader = new StreamReader(request.Body);
            var count = 0;
            while (await reader.ReadLineAsync() is { } line)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                Console.WriteLine($"Seq: {line}");
                count++;
            }
            return Results.Json(new { received = count }, statusCode: 201);
        });
    }
}

// Stand-in for the reconciliation comparison service that the Debug output posts to.
// It prints and keeps the two acts it received; the Debug output ignores the answer.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace StandInServer;

public class ReconciliationStandIn
{
    public readonly ConcurrentQueue<JsonObject> Received = new();
}

public static class ReconciliationEndpoints
{
    public static void MapReconciliation(this WebApplication app)
    {
        var standIn = app.Services.GetRequiredService<ReconciliationStandIn>();

        app.MapPost("api/ActOfReconciliation/compare", (JsonObject body) =>
        {
            standIn.Received.Enqueue(body);
            Console.WriteLine($"Compare: main {body["main"]?.ToJsonString()}");
            Console.WriteLine($"Compare: toCompare {body["toCompare"]?.ToJsonString()}");
            return Results.Ok();
        });
    }
}

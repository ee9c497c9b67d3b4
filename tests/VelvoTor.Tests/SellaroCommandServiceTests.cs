using System.Text.Json;
using VelvoTor.Services;
using Xunit;

namespace VelvoTor.Tests;

public class SellaroCommandServiceTests
{
    [Fact]
    public void DequeueAllGivesTheQueuedCommandsInOrderThenEmptiesTheQueue()
    {
        // The queue is static, so the count below needs it empty at the start; the assembly runs
        // tests one at a time.
        SellaroCommandService.EnqueueOpenUrl("https://game-portal.example/vote");
        SellaroCommandService.EnqueueNotification("Vous pouvez voter");

        var commands = JsonDocument.Parse(SellaroCommandService.DequeueAllAsJson()).RootElement;

        Assert.Equal(2, commands.GetArrayLength());
        Assert.Equal("openUrl", commands[0].GetProperty("type").GetString());
        Assert.Equal("https://game-portal.example/vote", commands[0].GetProperty("url").GetString());
        Assert.Equal("notification", commands[1].GetProperty("type").GetString());
        Assert.Equal("Vous pouvez voter", commands[1].GetProperty("message").GetString());
        // The dequeue emptied the queue, and an empty queue gives "[]".
        Assert.Equal("[]", SellaroCommandService.DequeueAllAsJson());
    }
}

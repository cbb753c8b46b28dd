using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Events;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services;

namespace ZalsaTor.Tests;

/// <summary>
/// The commander hands each request to IWebSocketService.SendMessageInternalAsync, which sends it
/// serialised with JsonConvert; this socket service keeps what would go on the wire.
/// </summary>
internal class SentMessages : IWebSocketService
{
    public List<(JObject Json, bool Outdial)> Sent { get; } = new();
    public event EventHandler? ResetLoginRequested { add { } remove { } }
    public event EventHandler<MessageReceivedEventArgs>? MessageReceived { add { } remove { } }
    public event Func<ContactMethodResponse, Task<ContactMethodSelection?>?>? ContactMethodSelectionRequested { add { } remove { } }
    public void ConnectWebSocket(string username, string password, string companyId) { }
    public void SetSessionContactMethod(ContactMethod contactMethod, string? contactNumber) { }
    public Task DisconnectAsync(bool finalDisconnect = false) => Task.CompletedTask;
    public void Dispose() { }

    /// <summary>A send that fails with this, as a closed socket's does.</summary>
    public Exception? Failure { get; set; }

    public Task SendMessageInternalAsync(object message, bool outdialRequest = false)
    {
        if (Failure != null) return Task.FromException(Failure);
        Sent.Add((JObject.Parse(JsonConvert.SerializeObject(message)), outdialRequest));
        return Task.CompletedTask;
    }
}

public class WebSocketCommanderTests
{
    private readonly SentMessages _socket = new();
    private readonly WebSocketCommander _commander;

    public WebSocketCommanderTests() => _commander = new WebSocketCommander(_socket);

    private JObject Only() => Assert.Single(_socket.Sent).Json;

    [Fact]
    public async Task StatusUpdateSendsTheNumericStatus()
    {
        await _commander.SendStatusUpdateAsync(225);

        JObject json = Only();
        Assert.Equal("updateStatus", (string?)json["type"]);
        Assert.Equal(225, (int)json["status"]!);
        Assert.True((int)json["id"]! > 0);
    }

    [Fact]
    public async Task ChannelToggleSendsEachChannelIdWithItsAvailability()
    {
        await _commander.SendToggleChannelAsync(new List<Channel>
        {
            new Channel { id = ChannelType.CALLS, available = true },
            new Channel { id = ChannelType.SMS, available = false }
        });

        JObject json = Only();
        Assert.Equal("channelToggle", (string?)json["type"]);
        Assert.True(JToken.DeepEquals(JArray.Parse("[{\"id\":0,\"available\":true},{\"id\":4,\"available\":false}]"), json["channelAvailability"]));
    }

    [Fact]
    public async Task QueueToggleSendsTheQueueIdAndItsRequestedAvailability()
    {
        await _commander.SendToggleQueueAsync(new Queue { id = 17, name = "Reception", available = true });

        JObject json = Only();
        Assert.Equal("queueToggle", (string?)json["type"]);
        Assert.Equal(17, (long)json["queue"]!);
        Assert.True((bool)json["active"]!);
    }

    [Fact]
    public async Task HoldUnholdAndMuteEachNameTheirRequestType()
    {
        await _commander.SendHoldCallAsync("c1");
        await _commander.SendUnHoldCallAsync("c1");
        await _commander.SendToggleMuteCallAsync(true, "c1");

        Assert.Equal(new[] { "holdCall", "unholdCall", "muteCall" }, _socket.Sent.Select(s => (string?)s.Json["type"]));
        Assert.All(_socket.Sent, s => Assert.Equal("c1", (string?)s.Json["callId"]));
        Assert.True((bool)_socket.Sent[2].Json["mute"]!);
    }

    [Fact]
    public async Task ClassificationAndWrapUpSendTheirPayloadsAsOutdialRequests()
    {
        await _commander.ClassifyCall("c2", 3);
        await _commander.ExitTimedStatus("c2", 3, "7");
        await _commander.ExtendAgentStatustime("Inbound");

        var (classify, exit, extend) = (_socket.Sent[0].Json, _socket.Sent[1].Json, _socket.Sent[2].Json);
        Assert.Equal("classifyCall", (string?)classify["type"]);
        Assert.Equal(3, (int)classify["data"]!["value"]!);
        Assert.Equal("exitTimedStatus", (string?)exit["type"]);
        Assert.Equal("c2", (string?)exit["callId"]);
        Assert.Equal(3, (int)exit["data"]!["classification"]!);
        Assert.Equal("7", (string?)exit["data"]!["secondClassification"]);
        Assert.Equal("extendAgentStatusTime", (string?)extend["type"]);
        Assert.Equal("Inbound", (string?)extend["extensionCallType"]);
        Assert.All(_socket.Sent, s => Assert.True(s.Outdial));
    }

    [Fact]
    public async Task LeavingWrapUpAndHangingUpShareOneShapeWithDifferentTypes()
    {
        await _commander.ExitWrapupAsync("c3");
        await _commander.DisconnectCallAsync("c3");

        Assert.Equal(new[] { "disconnect", "status" }, _socket.Sent.Select(s => (string?)s.Json["type"]));
        Assert.All(_socket.Sent, s => Assert.Equal("c3", (string?)s.Json["callId"]));
    }
}

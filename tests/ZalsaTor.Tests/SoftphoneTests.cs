using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json.Linq;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Services;
using Xunit;

namespace ZalsaTor.Tests;

/// <summary>
/// The softphone as App joins it (CallService over WebRTCWebSocketService and WebRTCWebSocketCommander),
/// against a WebRTC signalling socket served on 127.0.0.1. A call itself opens the Windows audio
/// device, so call signals are checked where the call hands them on: at the commander.
/// </summary>
public sealed class SoftphoneTests : IAsyncLifetime
{
    private readonly HttpListener _listener = new();
    private readonly WebRTCWebSocketService _socketService;
    private readonly CallService _callService;
    private WebSocket _server = null!;

    public SoftphoneTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");

        var authentication = new AuthenticationService();
        authentication.SetAuthenticatedSession("agent", "token-1", DateTime.Now, null!, null!);
        _socketService = new WebRTCWebSocketService(new LocalEndpoint($"ws://127.0.0.1:{port}/"), authentication, new DefaultSettingsProvider());
        _callService = new CallService(new WebRTCWebSocketCommander(_socketService), _socketService);
    }

    public async Task InitializeAsync()
    {
        _listener.Start();
        var accepted = _listener.GetContextAsync();
        await _callService.StartService(preferThisWebRtcClient: true);
        _server = (await (await accepted).AcceptWebSocketAsync(null)).WebSocket;
    }

    public async Task DisposeAsync()
    {
        await _callService.StopService();
        _listener.Close();
    }

    [Fact]
    public async Task StartRegistersAsPreferredAndTakesOneIceServerPerUrlOffered()
    {
        var registration = await Receive();
        Assert.Equal("connect", (string?)registration["@type"]);
        Assert.Equal("token-1", (string?)registration["authenticationData"]!["token"]);
        Assert.Equal("true", (string?)registration["authenticationData"]!["preferred"]);

        await Send("""{"@type":"authenticationResponse","success":true,"iceServers":[{"urls":["stun:a.example","turn:b.example"],"username":"u","credential":"c"}]}""");

        for (int i = 0; i < 100 && _callService.IceServers.Count < 2; i++)
            await Task.Delay(20);
        Assert.Equal(["stun:a.example", "turn:b.example"], _callService.IceServers.Select(s => s.urls));
        Assert.All(_callService.IceServers, s => Assert.Equal(("u", "c"), (s.username, s.credential)));
    }

    [Fact]
    public async Task KeepAliveIsAnsweredWithItsRequestUuid()
    {
        await Receive();

        await Send("""{"@type":"socketKeepAlive","requestUuid":"r-7","version":2}""");

        var reply = await Receive();
        Assert.Equal("webSocketKeepAliveResponse", (string?)reply["@type"]);
        Assert.Equal("r-7", (string?)reply["requestUuid"]);
    }

    [Fact]
    public async Task AnswerDeclineAndEndReachTheServerAsCallResultsAndCleardown()
    {
        await Receive();
        var commander = new WebRTCWebSocketCommander(_socketService);

        await commander.SendWebRTCAnswerAsync("call-1", "v=0");
        var answer = await Receive();
        await commander.SendWebRTCDeclineAsync("call-2");
        var decline = await Receive();
        await commander.SendWebRTCEndCallAsync("call-1");
        var cleardown = await Receive();

        Assert.Equal(("createCallResult", "call-1", true, "v=0"), ((string?)answer["@type"], (string?)answer["callId"], (bool)answer["accepted"]!, (string?)answer["answerSdp"]));
        Assert.Equal(("createCallResult", "call-2", false), ((string?)decline["@type"], (string?)decline["callId"], (bool)decline["accepted"]!));
        Assert.Equal(("callCleardown", "call-1"), ((string?)cleardown["@type"], (string?)cleardown["callId"]));
    }

    [Fact]
    public async Task ACallThatCannotStartLeavesTheSoftphoneRunning()
    {
        await Receive();

        // No audio device can be opened here, so the call fails as it starts.
        await Send("""{"@type":"createCall","callId":"call-1","offerSdp":"v=0"}""");
        await Send("""{"@type":"socketKeepAlive","requestUuid":"r-8","version":2}""");

        Assert.Equal("r-8", (string?)(await Receive())["requestUuid"]);
        Assert.False(_callService.IncomingCall);
    }

    private Task Send(string json) =>
        _server.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None);

    private async Task<JObject> Receive()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var buffer = new byte[16384];
        int count = 0;
        WebSocketReceiveResult result;
        do
        {
            result = await _server.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), timeout.Token);
            count += result.Count;
        } while (!result.EndOfMessage);
        return JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
    }

    /// <summary>Points the socket at the test's listener; the softphone reads nothing else from it.</summary>
    private sealed class LocalEndpoint(string webSocketAddress) : IEndpointManager
    {
        public string GetWebSocketAddress() => webSocketAddress;
        public DomainInfo? SavedDomain { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public ISettingsProvider SettingsProvider => throw new NotSupportedException();
        public IApplicationVersionProvider ApplicationVersionProvider => throw new NotSupportedException();
        public string GetHttpsAddress() => throw new NotSupportedException();
        public EndPointResult FindWorkingEndpointAndLogin(string userName, string password, string companyId, CancellationToken cancellationToken) => throw new NotSupportedException();
        public EndPointResult FindWorkingEndpointAndLogin(string userName, string password, string companyId, Enums.ContactMethod? contactMethod, string? contactNumber, CancellationToken cancellationToken) => throw new NotSupportedException();
        public DiscoveryConfig? GetDiscoveryConfig(out Exception? discoveryDomainException, CancellationToken cancellationToken) => throw new NotSupportedException();
        public EndPointResult TryLoginWithRetry(string domain, string userName, string password, string companyId, int maxRetries, int timeout, CancellationToken cancellationToken) => throw new NotSupportedException();
        public EndPointResult TryLoginWithRetry(string domain, string userName, string password, string companyId, int maxRetries, int timeout, Enums.ContactMethod? contactMethod, string? contactNumber, CancellationToken cancellationToken) => throw new NotSupportedException();
    }
}

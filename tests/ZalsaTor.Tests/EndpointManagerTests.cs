using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services;
using ZalsaTor.Services.ConnectionStatus;
using ZalsaTor.Services.EmisCommunications;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using ZalsaTor.Services.TPPCommunications;

namespace ZalsaTor.Tests;

/// <summary>
/// Settings as the shipped file gives them, pointed at this machine; IsHttps is false because the
/// test server speaks plain http.
/// </summary>
internal class LocalSettings : ISettingsProvider
{
    public StringCollection? Domains { get; set; }
    public string? DiscoveryEndpoint { get; set; }
    public int DiscoveryTimeout { get; set; } = 5000;
    public int DiscoveryRetries { get; set; } = 1;
    public int LoginTimeout { get; set; } = 5000;
    public int LoginRetries { get; set; } = 1;
    public int ConnectRetryTimeSeconds => AppSettings.ConnectRetryTimeSeconds;
    public int MaxConsecutiveFailures => AppSettings.MaxConsecutiveFailures;
    public int ReconnectGiveUpMillis => AppSettings.ReconnectGiveUpMillis;
    public int WatchdogStallSeconds => AppSettings.WatchdogStallSeconds;
    public int LoginWatchdogMillis => AppSettings.LoginWatchdogMillis;
    public int GarradexInitialiseTimeoutMillis => AppSettings.GarradexInitialiseTimeoutMillis;
    public int ContactMethodSelectionTimeoutMillis { get; set; } = AppSettings.ContactMethodSelectionTimeoutMillis;
    public int NetworkLossGraceMillis => AppSettings.NetworkLossGraceMillis;
    public string? SavedDomainJson { get; set; }
    public string? DiscoveredDomainsJson { get; set; }
    public string? RememberedContactMethodsJson { get; set; }
    public string? DiscoveryEndpointPostfix { get; set; }
    public string? AgentType { get; set; } = AppSettings.DefaultAgentType;
    public string? WebRtcRegistrationSystem { get; set; }
    public string? ContactCentreName { get; set; }
    public string? LogLevel { get; set; }
    public bool TestMode { get; set; }
    public string? EmisTestNumber { get; set; }
    public string? TppTestNumber { get; set; }
    public string? DevTestNumber { get; set; }
    public bool IsHttps { get; set; }
    public Version? WarningClientVersion { get; set; }
    public Version? MinimumClientVersion { get; set; }
}

/// <summary>
/// The version an unpackaged app reports, the assembly's, without the WinRT Package.Current call
/// that ApplicationVersionProvider tries first (its finalizer crashes the test host here).
/// </summary>
internal class AssemblyVersionProvider : IApplicationVersionProvider
{
    private readonly ApplicationVersionProvider _parser = new();
    public Version GetRunningVersion() => typeof(EndpointManager).Assembly.GetName().Version!;
    public Version TryParseOrNull(string versionString, string versionName, NLog.ILogger logger) => _parser.TryParseOrNull(versionString, versionName, logger);
}

/// <summary>
/// A contact-centre server on 127.0.0.1 at a port free at run time: GET answers discovery with
/// this server as the only domain, POST answers the login with what Login decides from the body.
/// </summary>
internal sealed class LoginServer : IDisposable
{
    private readonly HttpListener _listener = new();
    public string Host { get; }
    public Func<JObject, (HttpStatusCode Status, string Json)> Login { get; set; } = _ => (HttpStatusCode.Forbidden, "{}");
    public List<JObject> LoginBodies { get; } = new();

    public LoginServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Host = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://{Host}/");
        _listener.Start();
        _ = ServeAsync();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            (HttpStatusCode status, string json) = (HttpStatusCode.OK, $"{{\"zalsator\":{{\"domains\":[{{\"domain\":\"{Host}/\"}}]}}}}");
            if (context.Request.HttpMethod == "POST")
            {
                JObject body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                lock (LoginBodies) LoginBodies.Add(body);
                (status, json) = Login(body);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

/// <summary>
/// The contact-centre API over TLS on 127.0.0.1 (the app's API client always asks https), with a
/// self-signed certificate: each GET on a path it serves gets its JSON, any other path a 404.
/// </summary>
internal sealed class ApiServer : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly X509Certificate2 _certificate;
    public Dictionary<string, string> Paths { get; } = new();
    public List<string> Asked { get; } = new();
    public string Host => "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;

    public ApiServer()
    {
        using var key = RSA.Create(2048);
        _certificate = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        _listener.Start();
        _ = ServeAsync();
    }

    private async Task ServeAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            using (client)
            using (var tls = new SslStream(client.GetStream()))
            {
                await tls.AuthenticateAsServerAsync(_certificate);
                var reader = new StreamReader(tls);
                string path = (await reader.ReadLineAsync())!.Split(' ')[1];
                while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                lock (Asked) Asked.Add(path);
                string status = Paths.TryGetValue(path, out string? json) ? "200 OK" : "404 Not Found";
                json ??= "{}";
                await tls.WriteAsync(Encoding.UTF8.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {Encoding.UTF8.GetByteCount(json)}\r\nConnection: close\r\n\r\n{json}"));
            }
        }
    }

    public void Dispose() => _listener.Stop();
}

public class EndpointManagerTests : IDisposable
{
    private readonly LoginServer _server = new();
    private readonly LocalSettings _settings = new();
    private readonly EndpointManager _manager;

    public EndpointManagerTests()
    {
        _settings.Domains = new StringCollection { _server.Host };
        _settings.DiscoveryEndpoint = $"http://{_server.Host}/discovery";
        var versions = new AssemblyVersionProvider();
        _manager = new EndpointManager(new HttpService(_settings, versions), _settings, versions);
    }

    public void Dispose() => _server.Dispose();

    [Fact]
    public void LoginFindsTheDiscoveredDomainAndSavesIt()
    {
        _server.Login = _ => (HttpStatusCode.OK, "{\"token\":\"tok-1\",\"loginTime\":1000}");

        EndPointResult result = _manager.FindWorkingEndpointAndLogin("agent", "secret", "acme", CancellationToken.None);

        Assert.True(result.IsSuccess);
        Assert.Equal("tok-1", result.LoginResponse!.token);
        Assert.NotNull(result.HttpWebRequest);
        Assert.Equal(_server.Host + "/", _manager.SavedDomain!.Domain);
        Assert.Contains(_server.Host, _settings.DiscoveredDomainsJson);
        JObject body = Assert.Single(_server.LoginBodies);
        Assert.Equal("agent", (string?)body["username"]);
        Assert.Equal("secret", (string?)body["password"]);
        Assert.Equal("acme", (string?)body["organisationPostfix"]);
        Assert.True((bool)body["supportsContactMethodPrompt"]!);
    }

    [Fact]
    public void AServerAskingForAContactMethodGetsItOnTheNextLogin()
    {
        _server.Login = body => body["contactMethod"] == null
            ? (HttpStatusCode.OK, "{\"requestContactMethod\":true,\"contactMethods\":{\"WEB_RTC\":true,\"FULL_NUMBER\":false}}")
            : (HttpStatusCode.OK, "{\"token\":\"tok-2\",\"loginTime\":1000}");

        EndPointResult asked = _manager.FindWorkingEndpointAndLogin("agent", "secret", "acme", CancellationToken.None);

        Assert.False(asked.IsSuccess);
        Assert.True(asked.IsContactMethodRequired);
        Assert.True(asked.ContactMethodResponse!.ContactMethods[ContactMethod.WEB_RTC]);
        Assert.NotNull(_manager.SavedDomain);

        EndPointResult loggedIn = _manager.FindWorkingEndpointAndLogin("agent", "secret", "acme", ContactMethod.FULL_NUMBER, "07400123456", CancellationToken.None);

        Assert.Equal("tok-2", loggedIn.LoginResponse!.token);
        Assert.Equal("07400123456", (string?)_server.LoginBodies[1]["contactNumber"]);
    }

    [Fact]
    public void ARefusedLoginThrowsTheServersForbiddenAndSavesNoDomain()
    {
        WebException refused = Assert.Throws<WebException>(() => _manager.FindWorkingEndpointAndLogin("agent", "wrong", "acme", CancellationToken.None));

        Assert.Equal(WebExceptionStatus.ProtocolError, refused.Status);
        Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response!).StatusCode);
        Assert.Null(_manager.SavedDomain);
    }

    [Fact]
    public void ALogonsErrorCodeIsReadableWhenItsStatusIsRaised()
    {
        var status = new ConnectionStatusManager();
        HttpStatusCode seen = HttpStatusCode.OK;
        status.OnCcConnectionStatusChange += (_, e) => seen = e.Status == ContactCentreConnectionStatus.HttpStatusCode ? status.HttpStatusCode : seen;

        status.HttpStatusCode = HttpStatusCode.ServiceUnavailable;

        Assert.Equal(HttpStatusCode.ServiceUnavailable, seen);
    }

    [Fact]
    public void AConfiguredDomainThatMakesNoUrlIsRefusedAsTheUrlArgument()
    {
        _settings.DiscoveryEndpoint = null;
        _settings.Domains = new StringCollection { "no such host" };

        ArgumentException bad = Assert.Throws<ArgumentException>(() => _manager.FindWorkingEndpointAndLogin("agent", "secret", "acme", CancellationToken.None));

        Assert.Equal("url", bad.ParamName);
    }

    /// <summary>
    /// WebSocketService over the endpoint manager and the given services, taken without its
    /// constructor, which subscribes to Windows' network events.
    /// </summary>
    private WebSocketService Service(params (string Field, object Value)[] fields)
    {
        var service = (WebSocketService)RuntimeHelpers.GetUninitializedObject(typeof(WebSocketService));
        foreach (var (field, value) in fields.Append(("_endpointManager", _manager)))
            typeof(WebSocketService).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(service, value);
        return service;
    }

    private static async Task<object> Run(WebSocketService service, string method)
    {
        var task = (Task)typeof(WebSocketService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(service, [CancellationToken.None])!;
        await task;
        return task.GetType().GetProperty("Result")!.GetValue(task)!;
    }

    private class TppSurgeryFactory : CommsFactory
    {
        // TPPComms reads the Windows Credential Manager when built, so it is taken without its
        // constructor, with the details path and name that the constructor gives it.
        public override INHSComms GetGARRADEXComms(string GARRADEXProvider)
        {
            if (GARRADEXProvider == Strings.EMIS) return new EmisComms(new FakeEmis());
            var tpp = (TPPComms)RuntimeHelpers.GetUninitializedObject(typeof(TPPComms));
            (tpp.DetailsAPIRequest, tpp.gpSystem) = (Strings.l, Strings.o);
            return tpp;
        }
    }

    [Fact]
    public async Task AContactMethodPromptLeftUnansweredEndsTheLogonAsACancelledChoiceDoes()
    {
        _server.Login = _ => (HttpStatusCode.OK, "{\"requestContactMethod\":true,\"contactMethods\":{\"WEB_RTC\":true}}");
        _settings.ContactMethodSelectionTimeoutMillis = 300;
        var service = Service(("_authenticationService", new AuthenticationService()), ("_contactMethodLock", new object()), ("_username", "agent"), ("_password", "secret"), ("_companyId", "acme"));
        service.ContactMethodSelectionRequested += _ => new TaskCompletionSource<ContactMethodSelection?>().Task;

        object result = await Run(service, "LogonAsync");

        // Fatal and not timed out: the connection loop resets to the login page, which ends the prompt.
        Assert.Equal((true, false), ((bool)result.GetType().GetProperty("Fatal")!.GetValue(result)!, (bool)result.GetType().GetProperty("TimedOut")!.GetValue(result)!));
    }

    [Fact]
    public async Task ATppSurgerysDetailsComeFromTppsOwnPathAndTppGetsTheLink()
    {
        using var api = new ApiServer();
        api.Paths["/" + AppSettings.APIPath + Strings.l] = "{\"tppId\":\"tpp-1\"}";
        _settings.SavedDomainJson = $"{{\"domain\":\"{api.Host}/\"}}";
        ServicePointManager.ServerCertificateValidationCallback = (_, _, _, _) => true;
        var authentication = new AuthenticationService();
        authentication.SetAuthenticatedSession("agent", "t", DateTime.Now, null!, new LoginResponse());
        INHSComms link = new TppSurgeryFactory().Create(GARRADEXCommChannel.Dispatch, ["EMIS", "TPP"]);
        // TPP's start goes through the Credential Manager too, so the link counts as started.
        var status = new ConnectionStatusManager { GARRADEXConnectionStatus = GARRADEXConnectionStatus.Initialised };

        var (obtained, _, _) = ((bool, HttpStatusCode, bool))await Run(Service(("_authenticationService", authentication), ("_garradexComms", link), ("_connectionStatusManager", status)), "GetConnectionDetailsAsync");

        Assert.True(obtained);
        Assert.Equal(["/" + AppSettings.APIPath + Constants.EmisDetails, "/" + AppSettings.APIPath + Strings.l], api.Asked);
        Assert.Equal(Strings.o, link.gpSystem);
    }
}

using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;
using Microsoft.UI.Xaml;
using SIPSorcery.Net;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services;
using ZalsaTor.ViewModels;

namespace ZalsaTor.Tests;

/// <summary>
/// A softphone that is running until it is stopped.
/// </summary>
internal sealed class Softphone : ICallService
{
    public event PropertyChangedEventHandler? PropertyChanged { add { } remove { } }
    public CallDirection? CallDirection { get; set; }
    public bool AutoAnswerIncomingCalls { get; set; }
    public bool IsActive { get; private set; } = true;
    public bool IncomingCall => false;
    public List<RTCIceServer> IceServers { get; set; } = new();
    public Task StartService(bool preferThisWebRtcClient = false) => Task.FromResult(IsActive = true);
    public Task StopService() => Task.FromResult(IsActive = false);
    public Task AnswerCall() => throw new NotSupportedException();
    public Task RejectCall() => throw new NotSupportedException();
    public Task EndCall() => throw new NotSupportedException();
}

/// <summary>
/// MainWindowViewModel over the services App gives it, taken without its constructor (it asks
/// WinUI for the thread's DispatcherQueue, so events are not queued to it here); its private steps
/// are reached as its handlers call them.
/// </summary>
public class MainWindowTests
{
    private readonly MainWindowViewModel _main = (MainWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel));
    private readonly SentMessages _socket = new();
    private readonly Softphone _softphone = new();

    public MainWindowTests()
    {
        Set("_webSocketService", _socket);
        Set("_webSocketCommander", new WebSocketCommander(_socket));
        Set("_settingsProvider", new DefaultSettingsProvider());
        Set("_callService", _softphone);
        _main.Agent = new AgentModel();
    }

    private void Set(string field, object value) =>
        typeof(MainWindowViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(_main, value);

    private object? Run(string method, params object?[] args) =>
        typeof(MainWindowViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(_main, args);

    [Fact]
    public void ACallSetOnTheViewModelRaisesCallAndItsDisplay()
    {
        var raised = new List<string?>();
        ((INotifyPropertyChanged)_main).PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        _main.Call = new CallModel { incomingCallId = "c-1", Cli = new ParsedPhoneNumber("07400123456") };

        Assert.Contains(nameof(MainWindowViewModel.Call), raised);
        Assert.Contains(nameof(MainWindowViewModel.CallDisplay), raised);
    }

    [Fact]
    public async Task TwoMutePressesSendMuteThenUnmute()
    {
        _main.Call = new CallModel { incomingCallId = "c-1" };

        await (Task)Run("MuteMicrophone")!;
        await (Task)Run("MuteMicrophone")!;

        Assert.Equal([true, false], _socket.Sent.Select(s => (bool)s.Json["mute"]!));
    }

    [Fact]
    public void ACallThatEndsIntoWrapUpClosesWithTheAgentStillOnItAndIsKeptForClassification()
    {
        var call = new Call { callId = "c-1", queueId = 17, callState = CallState.Connected, callerInfo = new() { cli = "07400123456" } };
        Run("ApplyAgentLiveState", (long)AgentState.ON_CALL, null, call, false);
        int? stateAtClosing = null;
        _main.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(MainWindowViewModel.CallTimer)) return;
            // The Closing steps end the call as the agent's state says (on a call: hang up; in
            // wrap-up: leave it). They go on to the wrap-up countdown, a WinUI DispatcherTimer that
            // cannot be made here, so they are stopped where the call timer is reset.
            stateAtClosing = _main.Agent.agentState;
            throw new OperationCanceledException();
        };

        call.callState = CallState.Closing;
        Assert.Throws<TargetInvocationException>(() => Run("ApplyAgentLiveState", (long)AgentState.WRAP_UP, null, call, false));
        Run("ApplyAgentLiveState", (long)AgentState.WRAP_UP, null, new Call(), false);

        Assert.Equal(AgentState.ON_CALL, stateAtClosing);
        Assert.Equal("c-1", _main.Call?.incomingCallId);
        Assert.Equal(AgentState.WRAP_UP, (int)_main.Agent.agentState);
    }

    [Fact]
    public void CompletingAWrapUpSendsTheClassificationThenTheExitAndAFailedSendKeepsTheForm()
    {
        _main.Call = new CallModel { incomingCallId = "c-1", queue = new Queue { id = 17 } };
        _main.SelectedClassification = new ClassificationData { id = 5 };
        _socket.Failure = new InvalidOperationException("The socket is closed.");

        Run("CompleteCommandExecute", (object?)null);
        Assert.Equal("The socket is closed.", _main.ErrorMessage);
        Assert.Equal(5, _main.SelectedClassification?.id);

        _socket.Failure = null;
        Run("CompleteCommandExecute", (object?)null);
        Assert.Equal(["classifyCall", "exitTimedStatus"], _socket.Sent.Take(2).Select(s => (string?)s.Json["type"]));
        Assert.Null(_main.SelectedClassification);
    }

    [Fact]
    public void ARegistrationWithNoClassificationsStillSubscribesToTheAgentsLiveState()
    {
        Set("_presenceCts", new CancellationTokenSource());
        var response = Newtonsoft.Json.JsonConvert.DeserializeObject<RegisterResponse>(
            "{status:'success',data:{userId:7,userData:[{id:7,name:'Ann'}],userOwnedItems:{queues:[]},queueData:[],nonVoiceQueueData:[]}}")!;

        Run("HandleRegisterResponse", response);
        ((CancellationTokenSource)typeof(MainWindowViewModel).GetField("_presenceCts", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(_main)!).Cancel();

        Assert.Equal(7, (long)_socket.Sent.First(s => (string?)s.Json["type"] == "request").Json["agents"]![0]!);
    }

    [Fact]
    public void ARefusedLoginLeavesTheCredentialsVisibleAndAConnectedOneLeavesOnlyTheGpRetry()
    {
        var raised = new List<string?>();
        _main.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // As the contact centre's status Refused sets it.
        _main.horizonConnected = false;
        Assert.Equal(Visibility.Visible, _main.LoginCredentialsVisibility);
        Assert.Contains(nameof(MainWindowViewModel.LoginCredentialsVisibility), raised);

        _main.horizonConnected = true;
        _main.gpConnected = false;
        Assert.Equal(Visibility.Collapsed, _main.LoginCredentialsVisibility);
        Assert.Equal(Visibility.Visible, _main.LoginRetryVisibility);
    }

    [Fact]
    public async Task AContactMethodChosenAtLoginBecomesTheAgentsOnItsLiveStatsAndTheSoftphoneStops()
    {
        var choice = new TaskCompletionSource<ContactMethodSelection?>();
        var offer = new ContactMethodResponse { ContactMethods = { [ContactMethod.WEB_RTC] = true, [ContactMethod.DEFAULT_NUMBER] = true }, DefaultNumber = "07400123456" };
        Run("ShowLoginContactMethodSelection", offer, choice);
        _main.SelectedLoginContactMethodOption = _main.LoginContactMethodOptions.Single(o => o.Method == ContactMethod.DEFAULT_NUMBER);
        Run("ConfirmLoginContactMethod", (object?)null);
        Assert.Equal(ContactMethod.DEFAULT_NUMBER, (await choice.Task)!.ContactMethod);

        Run("ApplyLiveStatsContactMethod", new LiveStatsData { agent = new Agent { contactMethod = ContactMethod.DEFAULT_NUMBER, pstn = "07400123456" } });
        await (Task)Run("toggleStartUpService")!;

        Assert.Equal(ContactMethod.DEFAULT_NUMBER, _main.Agent.ContactMethod);
        Assert.False(_softphone.IsActive);
    }
}

using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;
using ZalsaTor.Enums;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Services;
using ZalsaTor.ViewModels;

namespace ZalsaTor.Tests;

/// <summary>
/// The call bar and the wrap-up through MainWindowViewModel over the real commander, taken without
/// its constructor (it asks WinUI for the thread's DispatcherQueue); its private steps are reached
/// as its handlers call them.
/// </summary>
public class CallTests
{
    private readonly MainWindowViewModel _main = (MainWindowViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainWindowViewModel));
    private readonly SentMessages _socket = new();

    public CallTests()
    {
        typeof(MainWindowViewModel).GetField("_webSocketCommander", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(_main, new WebSocketCommander(_socket));
        _main.Agent = new AgentModel();
    }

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
}

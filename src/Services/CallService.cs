using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Requests;
using ZalsaTor.Models.Responses;
using Newtonsoft.Json;
using NLog;
using SIPSorcery.Net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using static ZalsaTor.Services.LogConfiguration;

namespace ZalsaTor.Services;

/// <summary>
/// Call service implementation
/// </summary>
public class CallService : ICallService, INotifyPropertyChanged
{
    private IWebRTCService _currentCall;

    private readonly IWebRTCWebSocketCommnder _webSocketCommander;
    private readonly IWebRTCWebSocketService _webSocketService;

    private CallDirection? _callDirection;
    private bool autoAnswerIncomingCalls;
    private bool isActive;
    private bool isIncomingCall;
    private bool isListening;
    private List<RTCIceServer> iceServers = new List<RTCIceServer>();

    public CallService(IWebRTCWebSocketCommnder webSocketCommander, IWebRTCWebSocketService webSocketService)
    {
        _webSocketCommander = webSocketCommander ?? throw new ArgumentNullException(nameof(webSocketCommander));
        _webSocketService = webSocketService ?? throw new ArgumentNullException(nameof(webSocketService));
    }

    private static readonly ILogger _logger = Logger.GenLogger;

    /// <summary>
    /// Specifies if the call is inbound or outbound
    /// </summary>
    public CallDirection? CallDirection
    {
        get => _callDirection;
        set => _callDirection = value;
    }

    /// <summary>
    /// Specifies if the outbound client should automatically accept the incoming call 
    /// </summary>
    public bool AutoAnswerIncomingCalls
    {
        get => autoAnswerIncomingCalls;
        set => autoAnswerIncomingCalls = value;
    }

    /// <summary>
    /// Indicates that there is an active call
    /// </summary>
    public bool IsActive
    {
        get => isActive;
        // PropertyChanged is raised only when the value actually changes.
        set
        {
            if (isActive != value)
            {
                isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }
    }

    /// <summary>
    /// Indicates if the current call is inbound or outbound (in/out)
    /// </summary>
    public bool IncomingCall
    {
        get => isIncomingCall;
        set
        {
            if (isIncomingCall != value)
            {
                isIncomingCall = value;
                OnPropertyChanged(nameof(IncomingCall));
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    /// <summary>
    /// The ICE servers to use
    /// </summary>
    public List<RTCIceServer> IceServers
    {
        get => iceServers;
        set => iceServers = value;
    }

    /// <summary>
    /// Start the call service, connect to websocket, and start the service for websocket messages for call management
    /// </summary>
    /// <param name="preferThisWebRtcClient">if there are multiple web rtc clients the event host should select this one</param>
    /// <returns></returns>
    public async Task StartService(bool preferThisWebRtcClient = false)
    {
        // A second start while active does nothing, which keeps the preference flag and the socket
        // connection from the first start.
        if (IsActive)
        {
            return;
        }

        _webSocketService.PreferThisWebRtcClient = preferThisWebRtcClient;
        await _webSocketService.ConnectWebSocket();
        // Subscribe only after the connect finishes, so no handler runs against a socket that is
        // still connecting.
        StartListeningToWebsocketMessages();

        // Set last, so if the connect throws the service stays inactive and a later start can
        // retry.
        IsActive = true;
    }

    /// <summary>
    /// Stop the call service and disconnect from websocket
    /// </summary>
    /// <returns></returns>
    public async Task StopService()
    {
        // Stopping also goes ahead when only the subscription is left, so a failed earlier stop
        // can be repeated.
        if (!IsActive && !isListening)
        {
            return;
        }

        try
        {
            _logger.Info("Stopping call service");

            StopListeningToWebsocketMessages();

            await _webSocketService.Disconnect();

            _logger.Info("Call service stopped");
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error stopping call service");

            // The exception is rethrown before IsActive is cleared, so a failed disconnect leaves
            // the service marked active.
            throw;
        }

        IsActive = false;
    }

    /// <summary>
    /// Answer a call
    /// </summary>
    /// <returns></returns>
    public async Task AnswerCall()
    {
        if (_currentCall != null)
        {
            await _currentCall.AnswerCall();

            IncomingCall = false;
        }
    }

    /// <summary>
    /// Reject a call
    /// </summary>
    /// <returns></returns>
    public async Task RejectCall()
    {
        if (_currentCall != null)
        {
            await _currentCall.DeclineCall();
            await _currentCall.EndCall();

            _currentCall = null;

            IncomingCall = false;
        }
    }

    /// <summary>
    /// End the current/active call on the extension
    /// </summary>
    /// <returns></returns>
    public async Task EndCall()
    {
        if (_currentCall != null)
        {
            await _currentCall.HangupCall();
            await _currentCall.EndCall();

            _currentCall = null;

            IncomingCall = false;
        }
    }

    /// <summary>
    /// To listen for websocket messages we need to subscribe to the websocket service message received event
    /// </summary>
    private void StartListeningToWebsocketMessages()
    {
        // Check if we're already listening to avoid double subscription
        if (isListening)
        {
            return;
        }

        // The isListening guard keeps the handler from being subscribed twice, which would process
        // every message twice.
        _webSocketService.MessageReceived += WebSocketService_MessageReceived;
        isListening = true;
    }

    private void StopListeningToWebsocketMessages()
    {
        // Check if we're not listening to avoid unsubscribing when not subscribed
        if (!isListening)
        {
            return;
        }

        _webSocketService.MessageReceived -= WebSocketService_MessageReceived;
        isListening = false;
    }

    /// <summary>
    /// Handle the websocket messages
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private async void WebSocketService_MessageReceived(object? sender, (WebRTCMessageBase, string) args)
    {
        if (args.Item1 == null) return;

        _logger.Debug("Received message: " + args.Item1.type);
        
        var receivedMessage = args.Item1;
        var responseJson = args.Item2;

        switch (receivedMessage.type)
        {
            case ZalsaTorMessageType.AuthenticationResponse:
                var authenticationResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(responseJson);
                if (authenticationResponse != null)
                {
                    _logger.Info($"Received Ice servers list for: {authenticationResponse.iceServers?.Count ?? 0} iceServers ");
                    if (authenticationResponse.iceServers != null)
                    {
                        // A response's list replaces the one before; a call already made keeps
                        // its own.
                        IceServers = new List<RTCIceServer>();
                        foreach (var server in authenticationResponse.iceServers)
                        {
                            if (server.urls != null)
                                foreach (var url in server.urls)
                                {
                                    var ice = new RTCIceServer()
                                    {
                                        urls = url,
                                        username = server.username,
                                        credential = server.credential
                                    };
                                    // Each URL in an entry becomes its own RTCIceServer sharing
                                    // that entry's username and credential, so an entry with 3
                                    // URLs adds 3 servers.
                                    IceServers.Add(ice);
                                }
                        }
                    }
                }
                break;
            case ZalsaTorMessageType.CreateCall:
                var createCall = JsonConvert.DeserializeObject<WebRTCCreateCall>(responseJson);

                if (createCall != null)
                {
                    _logger.Info($"Received call for: {createCall.callId}");

                    // An unset CallDirection falls back to the enum's default value.
                    CallDirection callDirection = CallDirection.GetValueOrDefault();
                    // The auto-answer setting is read when the call is created, so changing it
                    // later does not affect a call already in progress.
                    _currentCall = new WebRTCService(_webSocketCommander, callDirection, AutoAnswerIncomingCalls);
                    // Relay servers come from earlier AUTHENTICATION_RESPONSE messages; if none
                    // has arrived yet, the call starts with an empty list.
                    try
                    {
                        await _currentCall.Initialize(IceServers);

                        await _currentCall.StartCall(createCall.callId, createCall.offerSdp);
                    }
                    catch (Exception e)
                    {
                        // This handler is async void, so a failure must end here: the call is
                        // dropped and its direction cleared as for a call that started.
                        _logger.Error(e, $"Call could not start for: {createCall.callId}");
                        CallDirection = null;
                        break;
                    }

                    // This is bound to the UI so triggers a UI change
                    // If we're outbound, we're ready for call start, otherwise wait for late SDP
                    IncomingCall = callDirection == Enums.CallDirection.inbound;

                    // The direction applies to one call only, so it is cleared once used and each
                    // new call must set it again.
                    CallDirection = null;

                    _logger.Info($"Call created for: {createCall.callId}");
                }
                break;
            case ZalsaTorMessageType.RequestEnd:
                _logger.Info("Received request end");
                if (_currentCall != null)
                {
                    await _currentCall.EndCall();
                    _currentCall = null;
                    IncomingCall = false;
                }
                break;
            default:
                _logger.Debug("Received unknown message type: " + receivedMessage.type);
                break;
        }
    }
}

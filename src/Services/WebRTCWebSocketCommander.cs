using ZalsaTor.Interfaces;
using ZalsaTor.Models.Requests;
using ZalsaTor.Models.Responses;
using System;
using System.Threading.Tasks;

namespace ZalsaTor.Services;

/// <summary>
/// Builds each WebRTC call signal as a message object and hands it to the WebRTC socket service;
/// this class holds no connection state of its own.
/// </summary>
public class WebRTCWebSocketCommander : IWebRTCWebSocketCommnder
{
    private readonly IWebRTCWebSocketService _webSocketService;
    public WebRTCWebSocketCommander(IWebRTCWebSocketService webSocketService)
    {
        _webSocketService = webSocketService ?? throw new ArgumentNullException(nameof(webSocketService));
    }

    public async Task SendMessageAsync(object message, bool outdialRequest = false)
    {
        // The WebRTC socket has no outdial handling, so the flag is not passed on.
        await _webSocketService.SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendWebRTCAnswerAsync(string callId, string sdp)
    {
        var message = new WebRTCCreateCallResult { callId = callId, answerSdp = sdp };
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendWebRTCDeclineAsync(string callId)
    {
        var message = new WebRTCCreateCallResult { callId = callId, accepted = false };
        await SendMessageAsync(message).ConfigureAwait(false);
    }

    public async Task SendWebRTCEndCallAsync(string callId)
    {
        var message = new WebRTCCallCleardown { callId = callId };
        await SendMessageAsync(message).ConfigureAwait(false);
    }
}

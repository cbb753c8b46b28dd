/*
 * Drives a WebRTC call lifecycle, taking ICE servers in Initialize and reporting CallState changes
 * through OnCallState.
 */
using ZalsaTor.Enums;
using SIPSorcery.Net;

namespace ZalsaTor.Interfaces;

public interface IWebRTCService
{
    event Action<CallState>? OnCallState;

    Task StartCall(string callId, string sdp);

    Task AnswerCall();

    Task DeclineCall();

    Task EndCall();

    Task HangupCall();

    Task Initialize(List<RTCIceServer> iceServers);
}

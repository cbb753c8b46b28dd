using System.ComponentModel;
using SIPSorcery.Net;
using ZalsaTor.Enums;

namespace ZalsaTor.Interfaces;

/// <summary>
/// The WebRTC softphone: the signalling socket's service and the call it holds.
/// </summary>
public interface ICallService : INotifyPropertyChanged
{
    CallDirection? CallDirection { get; set; }

    bool AutoAnswerIncomingCalls { get; set; }

    bool IsActive { get; }

    bool IncomingCall { get; }

    List<RTCIceServer> IceServers { get; set; }

    Task StartService(bool preferThisWebRtcClient = false);

    Task StopService();

    Task AnswerCall();

    Task RejectCall();

    Task EndCall();
}

// Stand-in for SIPSorcery (not served here): only the members ZalsaTor calls.
// The peer connection makes no network connections and raises no media or ICE events;
// it only answers the calls the app makes on it, with minimal honest values.

using System.Net;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net
{
    /// <summary>A STUN/TURN server entry as the app builds it from the server's list.</summary>
    public class RTCIceServer
    {
        public string urls { get; set; } = string.Empty;

        public string? username { get; set; }

        public string? credential { get; set; }
    }

    /// <summary>Settings handed to a new peer connection.</summary>
    public class RTCConfiguration
    {
        public List<RTCIceServer> iceServers { get; set; } = [];
    }

    public enum RTCSdpType
    {
        offer,
        answer,
    }

    /// <summary>Whether a peer connection took a session description; only the value the app names.</summary>
    public enum SetDescriptionResultEnum
    {
        OK,
    }

    public class RTCSessionDescriptionInit
    {
        public RTCSdpType type { get; set; }

        public string sdp { get; set; } = string.Empty;
    }

    public class RTCIceCandidate
    {
        public string candidate { get; set; } = string.Empty;

        public ushort sdpMLineIndex { get; set; }

        public string sdpMid { get; set; } = string.Empty;
    }

    public enum RTCPeerConnectionState
    {
        @new,
        connecting,
        connected,
        disconnected,
        failed,
        closed,
    }

    public enum RTCIceConnectionState
    {
        @new,
        checking,
        connected,
        disconnected,
        failed,
        closed,
    }

    public enum RTCIceGatheringState
    {
        @new,
    }

    public enum RTCSignalingState
    {
        stable,
    }

    public enum SDPMediaTypesEnum
    {
        audio,
    }

    public enum MediaStreamStatusEnum
    {
        SendRecv,
    }

    /// <summary>A media track offered on the connection; the stand-in keeps nothing from it.</summary>
    public class MediaStreamTrack
    {
        public MediaStreamTrack(List<AudioFormat> formats, MediaStreamStatusEnum streamStatus)
        {
        }
    }

    /// <summary>A received RTP packet; the stand-in never receives any.</summary>
    public class RTPPacket
    {
        public byte[] Payload { get; set; } = [];
    }

    /// <summary>
    /// A peer connection that stays local: no ICE gathering, no sockets, no media. Its events exist
    /// so the app can subscribe; the stand-in never raises them.
    /// </summary>
    public class RTCPeerConnection : IDisposable
    {
        // A session description with no media and no addresses: all a stand-in can honestly offer.
        private const string EmptySessionSdp = "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=-\r\nt=0 0\r\n";

        public RTCPeerConnection(RTCConfiguration? configuration)
        {
        }

#pragma warning disable CS0067 // Never raised: the stand-in gathers no candidates, changes no state and carries no media.
        public event Action<RTCIceCandidate>? onicecandidate;

        public event Action<RTCPeerConnectionState>? onconnectionstatechange;

        public event Action<RTCIceConnectionState>? oniceconnectionstatechange;

        public event Action<RTCIceGatheringState>? onicegatheringstatechange;

        public event Action? onsignalingstatechange;

        public event Action<List<AudioFormat>>? OnAudioFormatsNegotiated;

        public event Action<IPEndPoint, SDPMediaTypesEnum, RTPPacket>? OnRtpPacketReceived;
#pragma warning restore CS0067

        public RTCSignalingState signalingState => RTCSignalingState.stable;

        public void addTrack(MediaStreamTrack track)
        {
        }

        public RTCSessionDescriptionInit createOffer(object? options) =>
            new() { type = RTCSdpType.offer, sdp = EmptySessionSdp };

        public RTCSessionDescriptionInit createAnswer(object? options) =>
            new() { type = RTCSdpType.answer, sdp = EmptySessionSdp };

        public Task setLocalDescription(RTCSessionDescriptionInit description) => Task.CompletedTask;

        /// <summary>Accepts any description: the stand-in negotiates no media.</summary>
        public SetDescriptionResultEnum setRemoteDescription(RTCSessionDescriptionInit description) =>
            SetDescriptionResultEnum.OK;

        public void restartIce()
        {
        }

        /// <summary>Drops the sample: there is no remote peer to send it to.</summary>
        public void SendAudio(uint durationRtpUnits, byte[] sample)
        {
        }

        public void close()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace ZalsaTor.Enums;

/// <summary>
/// Progress of a call, from the server's call states and from the WebRTC peer connection.
/// </summary>
public enum CallState
{
    Idle,
    Initializing,
    Dialling,
    Ringing,
    Connecting,
    Connected,
    Reconnecting,
    Closing,
    Failed
}

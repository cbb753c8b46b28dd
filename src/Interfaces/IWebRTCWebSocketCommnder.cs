namespace ZalsaTor.Interfaces;

/// <summary>
/// Sends WebRTC call signalling for a known call id over the WebSocket.
/// </summary>
public interface IWebRTCWebSocketCommnder
{
    /// <summary>
    /// Sends a generic JSON-serializable message over the WebSocket. If the socket is not open,
    /// the call returns immediately without sending. Use with caution and ensure that the message
    /// conforms to expected WebSocket API shapes.
    /// </summary>
    /// <param name="message">Any JSON-serializable object to send.</param>
    /// <param name="outdialRequest">Whether this message is part of an outdial flow.</param>
    /// <returns>A task that completes when the send has been attempted.</returns>
    Task SendMessageAsync(object message, bool outdialRequest = false);

    /// <summary>
    /// Sends a WebRTC answer for an incoming call over the WebSocket. This informs the remote
    /// party that the call has been accepted and provides the local SDP answer to establish
    /// the media session.
    /// </summary>
    /// <param name="callId">Unique identifier of the call being answered.</param>
    /// <param name="sdp">Serialized session description (SDP) answer string.</param>
    /// <returns>A task that completes when the answer has been sent.</returns>
    Task SendWebRTCAnswerAsync(string callId, string sdp);

    /// <summary>
    /// Sends a WebRTC decline for an incoming call over the WebSocket. This indicates that the
    /// call has been rejected and the incoming call offer should not proceed.
    /// </summary>
    /// <param name="callId">Unique identifier of the call being declined.</param>
    /// <returns>A task that completes when the decline has been sent.</returns>
    Task SendWebRTCDeclineAsync(string callId);

    /// <summary>
    /// Sends a WebRTC end-call notification over the WebSocket. This informs the remote party
    /// that the call has been terminated/ended so the media session can be shut down and cleaned up
    /// on both sides.
    /// </summary>
    /// <param name="callId">Unique identifier of the call to end.</param>
    /// <returns>A task that completes when the end notification has been sent.</returns>
    Task SendWebRTCEndCallAsync(string callId);
}

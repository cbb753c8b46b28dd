using ZalsaTor.Models.Requests;

namespace ZalsaTor.Interfaces;

/// <summary>
/// Owns the WebRTC signalling socket; each message received comes with its raw JSON.
/// </summary>
public interface IWebRTCWebSocketService : IDisposable
{
    event EventHandler<(WebRTCMessageBase Message, string MessageData)>? MessageReceived;
    /// <summary>
    /// Marks this client as the one to use when more than one WebRTC client is present.
    /// </summary>
    bool PreferThisWebRtcClient { get;set; }
    Task ConnectWebSocket();
    Task Disconnect();

    /// <summary>
    /// Sends a generic JSON-serializable message over the WebSocket. If the socket is not open,
    /// the call returns immediately without sending. Use with caution and ensure that the message
    /// conforms to expected WebSocket API shapes.
    /// </summary>
    /// <param name="message">Any JSON-serializable object to send.</param>
    /// <returns>A task that completes when the send has been attempted.</returns>
    Task SendMessageAsync(object message);
}

using System.Net.WebSockets;
using NLog;
using ConConnect.Services;

namespace ZalsaTor;

internal class WebSocketWrapper : IDisposable
{
    private ClientWebSocket _webSocket;
    private bool? _isElectron = null;
    private static readonly ILogger log = ZalsaTor.Services.Logger.GenLogger;

    // Constructor to initialize websocket
    public WebSocketWrapper()
    {
        // One ClientWebSocket per wrapper; it cannot reconnect after closing, so a new wrapper is
        // needed for each new connection.
        _webSocket = new ClientWebSocket();
    }

    // Get state of websocket
    public WebSocketState State => _webSocket.State;

    // Dispose of the websocket
    public void Dispose()
    {
        // Disposing aborts any open connection.
        _webSocket.Dispose();
    }

    // Save data before connecting to websocket
    public Task ConnectAsync(Uri uri, HttpWebRequestResponseData requestResponseData, CancellationToken cancellationToken)
    {
        // Create websocket helper
        WebSocketHelper webSocketHelper = new WebSocketHelper(requestResponseData);

        // Apply headers and cookies
        webSocketHelper.SetClientWebSocketHeadersAndCookies(_webSocket);

        // Connect websocket session
        return _webSocket.ConnectAsync(uri, cancellationToken);
    }

    // Send message
    public Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
    {
        return _webSocket.SendAsync(buffer, messageType, endOfMessage, cancellationToken);
    }

    // Receive message
    public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
    {
        return _webSocket.ReceiveAsync(buffer, cancellationToken);
    }

    // Close websocket
    public Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
    {
        return _webSocket.CloseAsync(closeStatus, statusDescription, cancellationToken);
    }
}

using ZalsaTor.Enums;
using ZalsaTor.Models.Events;
using ZalsaTor.Models.Responses;

namespace ZalsaTor.Interfaces;

/// <summary>
/// Defines methods and events for managing a WebSocket connection, including connection handling and message
/// exchange.
/// </summary>
/// <remarks>Implementations of this interface enable real-time communication with a server using the WebSocket
/// protocol. Event handlers can be used to respond to incoming messages or connection state changes. The interface
/// extends IDisposable, so implementations should release resources as expected when disposed.</remarks>
public interface IWebSocketService : IDisposable
{
    /// <summary>
    /// Raised when the service needs the login flow to start again from the beginning.
    /// </summary>
    event EventHandler? ResetLoginRequested;

    /// <summary>
    /// Event which is triggered upon receiving a message from the server over the WebSocket connection.
    /// The event handler provides a MessageReceivedEventArgs object containing the message data.
    /// </summary>
    event EventHandler<MessageReceivedEventArgs>? MessageReceived;

    /// <summary>
    /// The handler may return null, meaning no contact method was chosen; the login must handle
    /// that result.
    /// </summary>
    event Func<ContactMethodResponse, Task<ContactMethodSelection?>?>? ContactMethodSelectionRequested;

    /// <summary>
    /// Initiates a connection to the WebSocket server and returns the result.
    /// </summary>
    /// <remarks>The method prepares and attempts to establish a WebSocket connection using the provided
    /// credentials. Subscribe to the <see cref="MessageReceived"/> event to process incoming messages after a
    /// successful connection.</remarks>
    /// <param name="username">The username to use for authentication.</param>
    /// <param name="password">The password associated with the provided username.</param>
    /// <param name="companyId">The identifier of the company requesting the connection.</param>
    void ConnectWebSocket(string username, string password, string companyId);

    /// <summary>
    /// Sets the contact method and number for the session to be included in HTTP login headers.
    /// </summary>
    /// <param name="contactMethod">The contact method to use (e.g., WEB_RTC, LOGIN_ACCOUNT_NUMBER).</param>
    /// <param name="contactNumber">Optional contact number for methods that require it.</param>
    void SetSessionContactMethod(ContactMethod contactMethod, string? contactNumber);

    /// <summary>
    /// Disconnects the WebSocket connection asynchronously and, if final, logs out the associated GARRADEX session and
    /// resets the domain to null.
    /// </summary>
    /// <remarks>If finalDisconnect is true, both the WebSocket connection and the GARRADEX session are terminated, and
    /// the domain setting is cleared. If finalDisconnect is false, an attempt to reconnect is automatically made after the
    /// disconnection. After calling Disconnect, further method calls on the service may throw an ObjectDisposedException
    /// if the object has been disposed.</remarks>
    /// <param name="finalDisconnect">Specifies whether the disconnection is final. If true, the WebSocket and GARRADEX sessions are closed and the
    /// service is disposed; if false, a reconnection attempt is made after disconnecting.</param>
    /// <returns>A task that represents the asynchronous disconnect operation.</returns>
    Task DisconnectAsync(bool finalDisconnect = false);

    /// <summary>
    /// Sends a message to the server over the WebSocket connection if it is open; otherwise, the message is not sent.
    /// </summary>
    /// <param name="message">The message to send to the server. Must be a serializable object.</param>
    Task SendMessageInternalAsync(object message, bool outdialRequest = false);
}

namespace ZalsaTor.Services.ConnectionStatus;

/// <summary>
/// Provides states of the WebRTC / contact centre connection process.
/// </summary>
public enum ContactCentreConnectionStatus
{
    /// <summary>
    /// Status before any connection attempt has been made.
    /// </summary>
    None,
    /// <summary>
    /// The client is currently attempting to connect.
    /// </summary>
    Connecting,
    /// <summary>
    /// The application has either exceeded its connection attempts or the authentication sent is incorrect.
    /// </summary>
    Failed,
    /// <summary>
    /// The remote party rejected the websocket.
    /// </summary>
    HttpStatusCode,
    /// <summary>
    /// We reached the maximum number of attempts to connect.
    /// </summary>
    TimedOut,
    /// <summary>
    /// We reached the remote party.
    /// </summary>
    Connected,
    /// <summary>
    /// Could not find endpoint.
    /// </summary>
    CouldNotObtainConnectionDetails,
    /// <summary>
    /// The endpoint refused to authenticate us.
    /// </summary>
    Refused,
    /// <summary>
    /// No connection properties for given domain name from clinical system.
    /// </summary>
    NoValidDomain
}

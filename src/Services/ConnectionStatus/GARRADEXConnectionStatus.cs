namespace ZalsaTor.Services.ConnectionStatus;
/// <summary>
/// Provides states of the clinical (i.e. EMIS/TPP) connection process.
/// </summary>
public enum GARRADEXConnectionStatus
{
    /// <summary>
    /// We have not attempted an initialisation.
    /// </summary>
    NotStarted,
    /// <summary>
    /// Application is unable to find the appropriate element of the connection (eg Initialisation XML).
    /// </summary>
    MissingConnectionDetails,
    /// <summary>
    /// The client cannot reach the clinical system.
    /// </summary>
    ConnectionFailed,
    /// <summary>
    /// The client is initialising and has log in baggage filled in.
    /// </summary>
    Initialising,
    /// <summary>
    /// Unable to authenticate with the clinical system
    /// </summary>
    InitialisationFailed,
    /// <summary>
    /// We are able to communicate with the clinical system.
    /// </summary>
    Initialised
}

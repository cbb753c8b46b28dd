namespace ZalsaTor.Services;

/// <summary>
/// Identifies the source of a log entry.
/// </summary>
public enum LoggingEventFrom
{
    /// <summary>
    /// Log is related to the contact centre.
    /// </summary>
    CONTACT, 
    /// <summary>
    /// Log is related to the GARRADEX communications.
    /// </summary>
    GARRADEX,
    /// <summary>
    /// Log is related to user interactions.
    /// </summary>
    USER 
}

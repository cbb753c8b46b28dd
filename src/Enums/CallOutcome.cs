namespace ZalsaTor.Enums;

/// <summary>
/// Outcome of a call in the call history; the names are the server's JSON strings.
/// </summary>
public enum CallOutcome
{
    answered,
    noPickup,
    callerCleared,
    failed,
    transferred,
    outboundAnswered,
    outboundNotAnswered,
    callbackNotAnswered
}

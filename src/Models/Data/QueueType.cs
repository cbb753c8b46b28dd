namespace ZalsaTor.Models.Data;

/// <summary>
/// Represents the possible queue entities as described by the C# SDK
/// I have enum-ified WorkItems instead of having a WorkItem object in the codebase
/// </summary>
public enum QueueType
{
    /// <summary>
    /// Work items are a value here rather than a separate type. No numbers are set, so the order of
    /// the members fixes their values.
    /// </summary>
    WorkItem,
    EmailQueue,
    ChatQueue,
    SMSQueue,
    PayByLinkQueue,
    WhatsAppQueue,
    CallQueue
}

namespace ZalsaTor.Models.Data;

/// <summary>
/// Defines the different types of communication channels available in the system.
/// </summary>
public enum ChannelType
{
    /// <summary>
    /// The numbers are set explicitly, so changing one changes what is sent to or read from the
    /// server.
    /// </summary>
    CALLS = 0,
    EMAIL = 1,
    WORK_ITEMS = 2,
    CHAT = 3,
    SMS = 4,
    PAY_BY_LINK = 5,
    WHATSAPP = 6
}

namespace ZalsaTor.Enums;

/// <summary>
/// How the contact centre reaches the agent; the names are the server's JSON keys.
/// </summary>
public enum ContactMethod
{
    WEB_RTC,
    LOGIN_ACCOUNT_NUMBER,
    EXTENSION_NUMBER,
    DEFAULT_NUMBER,
    WORK_FROM_HOME_NUMBER,
    FULL_NUMBER
}

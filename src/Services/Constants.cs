namespace ZalsaTor.Services;

/// <summary>
/// Fixed values of the GP-system link.
/// </summary>
public static class Constants
{
    /// <summary>
    /// API path, after the base API path, that returns the EMIS connection details.
    /// </summary>
    public const string EmisDetails = "EmisDetails";

    /// <summary>
    /// Date format of the appointment window sent to EMIS.
    /// </summary>
    public const string DateFormat = "dd/MM/yyyy";

    public const string OverflowsInt = " overflows an int";

    /// <summary>
    /// Start of the Windows credential name under which the login is remembered; the Windows user
    /// name follows it.
    /// </summary>
    public const string CredentialTargetBase = "ZalsaTor:";
}

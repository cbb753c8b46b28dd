namespace ZalsaTor.Services.EmisCommunications.EmisErrors;

/// <summary>
/// Defines constant values that represent standard outcome codes for Emis API operations.
/// </summary>
/// <remarks>Use these constants to indicate the result of Emis-related methods, such as success, failure, or no
/// result. These values help ensure consistent error handling and interpretation across methods that communicate with
/// the Emis system.</remarks>
public static class EmisOutcomeValues
{
    /// <summary>
    /// The values are not in sequence (-1, 1, 3), so compare against these constants, never against
    /// ordinal positions.
    /// </summary>
    public const int Failed = -1;

    public const int Success = 1;

    /// <summary>
    /// The call succeeded but gave no data, which is different from Failed.
    /// </summary>
    public const int NoResult = 3;
}

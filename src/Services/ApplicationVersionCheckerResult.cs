namespace ZalsaTor.Services;

/// <summary>
/// Provides outcome/results of checking application version against Zendarex's version.
/// </summary>
public enum ApplicationVersionCheckerResult 
{
    /// <summary>
    /// This client is up to date with Zendarex.
    /// </summary>
    UpToDate,

    /// <summary>
    /// Client needs updating as its version is not the same as Zendarex's version.
    /// While the application will continue to operate with the current version, the user <b>MUST</b> update before the next day they log in.
    /// </summary>
    UpdateRequired,
    
    /// <summary>
    /// Client needs updating as its version is not the same as Zendarex's version and the update period has expired.
    /// The application will <b>NOT be usable until it is updated</b>.
    /// </summary>
    UpdateRecommended
}

using ZalsaTor.Enums;
using NLog;
using System.Collections.Specialized;
namespace ZalsaTor.Interfaces;

public interface ISettingsProvider
{
    /// <summary>
    /// Domains to try in turn when finding a reachable login endpoint.
    /// </summary>
    StringCollection? Domains { get; set; }


    string? DiscoveryEndpoint { get; set; }

    /// <summary>
    /// Timeouts in this interface are in the units their callers pass on; the names ending in
    /// Millis or Seconds state their unit.
    /// </summary>
    int DiscoveryTimeout { get; set; }

    int DiscoveryRetries { get; set; }

    int LoginTimeout { get; set; }

    int LoginRetries { get; set; }

    /// <summary>
    /// The values below have getters only, so they are read from configuration and never changed at
    /// run time.
    /// </summary>
    int ConnectRetryTimeSeconds { get; }

    int MaxConsecutiveFailures { get; }

    int ReconnectGiveUpMillis { get; }

    int WatchdogStallSeconds { get; }

    int LoginWatchdogMillis { get; }

    int GarradexInitialiseTimeoutMillis { get; }

    int ContactMethodSelectionTimeoutMillis { get; }

    int NetworkLossGraceMillis { get; }

    /// <summary>
    /// Stored as JSON text so complex values can be kept in flat settings storage.
    /// </summary>
    string? SavedDomainJson { get; set; }

    string? DiscoveredDomainsJson { get; set; }

    string? RememberedContactMethodsJson { get; set; }

    string? DiscoveryEndpointPostfix { get;set;  }

    string? AgentType { get; set; }

    string? WebRtcRegistrationSystem { get; set; }

    string? ContactCentreName { get; set; }

    string? LogLevel { get;set; }

    bool TestMode { get; set; }

    /// <summary>
    /// If in TestMode, by default the EMIS windows service is called with this number
    /// </summary>
    string? EmisTestNumber { get; set; }

    /// <summary>
    /// If in TestMode, by default the TPP windows service is called with this number
    /// </summary>
    string? TppTestNumber { get; set; }

    /// <summary>
    /// If in TestMode, by default the TPP mock file server at devnet is called with this number
    /// </summary>
    string? DevTestNumber { get; set; }
    
    /// <summary>
    /// Decides whether GetHttpsAddress returns a secure address or an empty string.
    /// </summary>
    bool IsHttps { get; set; }

    /// <summary>
    /// Clients older than WarningClientVersion are warned; clients older than MinimumClientVersion
    /// are blocked.
    /// </summary>
    Version? WarningClientVersion { get; set; }
    
    Version? MinimumClientVersion { get;set; }
}

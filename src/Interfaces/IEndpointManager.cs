using ZalsaTor.Enums;
using ZalsaTor.Models;
using ZalsaTor.Services;
using PhoneNumbers;
using SIPSorcery.Net;

namespace ZalsaTor.Interfaces;

/// <summary>
/// Defines methods for managing and resolving domain endpoints for authentication and communication.
/// </summary>
public interface IEndpointManager
{
    /// <summary>
    /// Gets or sets the domain saved for connecting.
    /// </summary>
    DomainInfo? SavedDomain { get; set; }

    /// <summary>
    /// Settings and version provider are exposed so callers share the instance that endpoint
    /// resolution uses.
    /// </summary>
    ISettingsProvider SettingsProvider { get; }

    IApplicationVersionProvider ApplicationVersionProvider { get; }

    /// <summary>
    /// Retrieves the WebSocket address currently associated with the domain.
    /// </summary>
    /// <remarks>Call this method to obtain the active WebSocket address for communications. Ensure that the
    /// underlying service is initialized before calling this method to avoid exceptions.</remarks>
    /// <returns>A string containing the WebSocket address.</returns>
    string GetWebSocketAddress();

    /// <summary>
    /// Retrieves the HTTPS address of the current authentication domain configuration.
    /// </summary>
    /// <returns>A string containing the HTTPS URL if the service is configured to use secure communication; otherwise, an
    /// empty string.</returns>
    string GetHttpsAddress();

    /// <summary>
    /// Finds a reachable authentication or security domain from the configured list and attempts to log in using the
    /// provided credentials.
    /// </summary>
    /// <remarks>If the provided domain is reachable but the login attempt fails, the result will indicate
    /// failure without attempting other domains. If the specified domain is unreachable, the method will try the
    /// alternative domain if available. This method is typically used to determine the correct domain and authenticate
    /// a user in environments with multiple authentication endpoints.</remarks>
    /// <param name="userName">The user name to use for authentication. Cannot be null or empty.</param>
    /// <param name="password">The password associated with the specified user name. Cannot be null or empty.</param>
    /// <returns>An EndPointResult indicating the outcome of the endpoint discovery and login attempt. The result includes the
    /// domain used, reachability status, login status, and any relevant error information.</returns>
    EndPointResult FindWorkingEndpointAndLogin(string userName, string password, string companyId, CancellationToken cancellationToken);

    /// <summary>
    /// Finds a reachable authentication or security domain from the configured list and attempts to log in with the
    /// specified credentials, optional contact method, and optional contact number.
    /// </summary>
    /// <remarks>
    /// The overload allows passing a contact method and/or contact number that will be included
    /// in HTTP login headers. If a contact method is provided without a number (for contact
    /// methods that do not require one), an empty string is sent for the number.
    /// </remarks>
    /// <param name="userName">The user name to use for authentication. Cannot be null or empty.</param>
    /// <param name="password">The password associated with the specified user name. Cannot be null or empty.</param>
    /// <param name="companyId">The company identifier for authentication. Cannot be null or empty.</param>
    /// <param name="contactMethod">Optional contact method (e.g., WEB_RTC, LOGIN_ACCOUNT_NUMBER). If not provided, attempts to retrieve from server or uses cached value.</param>
    /// <param name="contactNumber">Optional contact number. If not provided with a contact method, attempts to retrieve from server or uses cached value.</param>
    /// <returns>An EndPointResult indicating the outcome of the endpoint discovery and login attempt.</returns>
    EndPointResult FindWorkingEndpointAndLogin(string userName, string password, string companyId, ContactMethod? contactMethod, string? contactNumber,
        CancellationToken cancellationToken);

    /// <summary>
    /// Attempts to retrieve discovery configuration data for the most appropriate domain endpoint.
    /// </summary>
    /// <remarks>If the saved domain is not reachable, the method will attempt to use the fallback domain to
    /// retrieve discovery configuration. Other operations may be performed on the same instance while this method is in
    /// progress, as it uses a cloned instance for asynchronous operations.</remarks>
    /// <param name="discoveryDomainException">When this method returns, contains any exception that occurred during the retrieval attempt, or null if the
    /// operation was successful.</param>
    /// <returns>A DiscoveryConfig object containing discovery settings and domains if the operation succeeds; otherwise, null.</returns>
    DiscoveryConfig? GetDiscoveryConfig(out Exception? discoveryDomainException, CancellationToken cancellationToken);

    /// <summary>
    /// Attempts to log in to the given domain, retrying up to the given number of times.
    /// </summary>
    /// <param name="domain">Supplier ID</param>
    /// <param name="userName">Login username</param>
    /// <param name="password">Login password</param>
    /// <param name="companyId">Company identifier</param>
    /// <param name="maxRetries">Maximum number of retries.</param>
    /// <param name="timeout">Timeout of each attempt.</param>
    /// <param name="cancellationToken">Token to cancel the operation</param>
    EndPointResult TryLoginWithRetry(string domain, string userName, string password, string companyId,
        int maxRetries, int timeout, CancellationToken cancellationToken);

    /// <summary>
    /// Resolves the working endpoint and logs in, including contact method and optional contact number.
    /// </summary>
    /// <remarks>
    /// This overload allows the caller to explicitly specify the contact method to include in
    /// the login request. If not provided, the login method will auto-select from available
    /// options or use a cached value.
    /// </remarks>
    /// <param name="domain">Domain.</param>
    /// <param name="userName">User name.</param>
    /// <param name="password">Password.</param>
    /// <param name="companyId">Company id.</param>
    /// <param name="contactMethod">Optional contact method. If not provided, auto-select or cached value is used.</param>
    /// <param name="contactNumber">Optional number for contact methods that require it.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    EndPointResult TryLoginWithRetry(string domain, string userName, string password, string companyId,
        int maxRetries, int timeout, ContactMethod? contactMethod, string? contactNumber,
        CancellationToken cancellationToken);
}

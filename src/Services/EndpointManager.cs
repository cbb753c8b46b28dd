/*
 * Picks a server domain and logs in to it. A login call first checks any saved domain against the
 * allow lists. The discovered list comes from a discovery config fetched over HTTP, or from its
 * cache, and the hardcoded list comes from the configured domains. The login then tries the saved
 * domain, then the discovered domains, then any configured domains not yet attempted. Each domain
 * list is tried in parallel rounds. The first success or contact-method prompt is stored as
 * SavedDomain, which is JSON kept in the settings provider next to the cached discovered domains
 * and the retry and timeout settings.
 */
using AdysTech.CredentialManager;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ZalsaTor.Services;

public class EndpointManager : IEndpointManager
{
    #region Fields
    /// <summary>
    /// Collaborators used by every member; the shorter constructors fill in default implementations
    /// for the ones not passed.
    /// </summary>
    private readonly IHttpService httpService;
    private readonly ISettingsProvider settingsProvider;
    private readonly IApplicationVersionProvider applicationVersionProvider;

    #endregion

    #region Constructors

    public EndpointManager()
    : this(new HttpService(), new DefaultSettingsProvider(), new ApplicationVersionProvider())
    {
    }
    public EndpointManager(IHttpService httpService)
        : this(httpService, new DefaultSettingsProvider(), new ApplicationVersionProvider())
    {
    }
    public EndpointManager(IHttpService httpService, ISettingsProvider settingsProvider)
        : this(httpService, settingsProvider, new ApplicationVersionProvider())
    {
    }
    /// <summary>
    /// Arguments are stored as given, so a null collaborator only fails when a member first uses
    /// it.
    /// </summary>
    public EndpointManager(IHttpService httpService, ISettingsProvider settingsProvider, IApplicationVersionProvider applicationVersionProvider)
    {
        this.httpService = httpService;
        this.settingsProvider = settingsProvider;
        this.applicationVersionProvider = applicationVersionProvider;
    }

    #endregion

    #region Support Properties & Methods

    private static readonly ILogger _logger = Logger.GenLogger;
    /// <summary>
    /// Each read deserializes the stored JSON again, so every get returns a new object and changing
    /// it does not change the stored value until it is assigned back.
    /// </summary>
    public DomainInfo SavedDomain
    {
        get
        {
            // A null or empty stored string means no domain is saved, and malformed JSON below is
            // treated the same way after a warning.
            if (string.IsNullOrEmpty(this.settingsProvider.SavedDomainJson))
                return null;

            try
            {
                return JsonConvert.DeserializeObject<DomainInfo>(this.settingsProvider.SavedDomainJson);
            }
            catch (Exception ex)
            {
                _logger.Warn("Received malformed SavedDomain: " + ex.Message);
                return null;
            }
        }
        set
        {
            if (value != null)
            {
                // This changes the caller's object before it is serialized, so the caller's object
                // also ends up with the filled-in Description.
                if (string.IsNullOrWhiteSpace(value.Description))
                {
                    value.Description = value.Domain;
                    _logger.Debug("Supplying missing Description replacing with Domain: " + value.Domain);
                }

                _logger.Debug("Setting SavedDomain: " + value.Domain + ", with Description: " + value.Description);
            }
            else
            {
                _logger.Debug("Clearing SavedDomain to NULL");
            }

            // Assigning null stores null, which the getter then reads back as no saved domain.
            this.settingsProvider.SavedDomainJson = value != null ? JsonConvert.SerializeObject(value) : null;
        }
    }
    public ISettingsProvider SettingsProvider => this.settingsProvider;
    public IApplicationVersionProvider ApplicationVersionProvider => this.applicationVersionProvider;
    public string GetWebSocketAddress() => "wss://" + this.SavedDomain?.Domain;
    public string GetHttpsAddress() => "https://" + this.SavedDomain?.Domain;
    /// <summary>
    /// Reads the discovered domains cached by GetDiscoveryConfig; a missing, empty, null-valued or
    /// malformed cache all give an empty list rather than null.
    /// </summary>
    private List<DomainInfo> GetDiscoveredDomains()
    {
        if (string.IsNullOrEmpty(this.settingsProvider.DiscoveredDomainsJson))
            return new List<DomainInfo>();

        try
        {
            return JsonConvert.DeserializeObject<List<DomainInfo>>(this.settingsProvider.DiscoveredDomainsJson) ?? new List<DomainInfo>();
        }
        catch
        {
            return new List<DomainInfo>();
        }
    }

    #endregion

    #region Login

    public EndPointResult FindWorkingEndpointAndLogin(string userName, string password, string companyId, CancellationToken cancellationToken)
        => this.FindWorkingEndpointAndLogin(userName, password, companyId, null, null, cancellationToken);
    /// <summary>
    /// Order of attempts: saved domain, then discovered domains, then untried configured domains. A
    /// success or a contact-method request at any stage returns at once; otherwise the last
    /// failure's exception is thrown.
    /// </summary>
    public EndPointResult FindWorkingEndpointAndLogin(string userName, string password, string companyId, ContactMethod? contactMethod, string contactNumber, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This check runs before discovery, so an empty configured list stops login even when a
        // discovery endpoint could supply domains.
        if (this.settingsProvider.Domains.Count == 0)
        {
            throw new InvalidOperationException("No domains available to login");
        }

        DiscoveryConfig discoveryConfig = null;

        // Get discovery config if endpoint is provided
        if (!string.IsNullOrWhiteSpace(this.settingsProvider.DiscoveryEndpoint))
        {
            // The discovery exception is not used here; a null config means the fetch failed and
            // no cached domains were available.
            discoveryConfig = this.GetDiscoveryConfig(out Exception e, cancellationToken);
        }
        else
        {
            // Clear discovered domains when discovery endpoint is removed
            this.settingsProvider.DiscoveredDomainsJson = null;
        }

        // When discoveryConfig is null this falls back to the cached discovered list, so an
        // earlier cache can still restrict which domains are allowed.
        List<string> discoveredAllowed = GetDiscoveredDomainList(discoveryConfig);
        List<string> hardcodedAllowed = GetHardcodedDomainList(this.settingsProvider);

        // The discovered list takes precedence, and the configured list applies only when no
        // discovered domains exist. If both are empty, the saved domain is kept. Example: saved
        // "a", discovered ["b"] clears it; with discovered [] and configured ["a/"] it stays,
        // because configured names are compared after trimming the trailing slash.
        if (this.SavedDomain != null)
        {
            if (discoveredAllowed.Any() && !discoveredAllowed.Contains(this.SavedDomain.Domain))
            {
                string disallowedDomain = this.SavedDomain.Domain;
                this.SavedDomain = null;
                _logger.Warn(string.Format("Saved domain {0} is no longer allowed and has been cleared", disallowedDomain));
            }
            else if (!discoveredAllowed.Any() && hardcodedAllowed.Any() && !hardcodedAllowed.Contains(this.SavedDomain.Domain))
            {
                string disallowedDomain = this.SavedDomain.Domain;
                this.SavedDomain = null;
                _logger.Warn(string.Format("Saved domain {0} is no longer allowed and has been cleared", disallowedDomain));
            }
        }

        EndPointResult endPointResult = null;

        // The saved domain is not added to attemptedThisRun, so it can be tried again below if it
        // also appears in a list.
        if (this.SavedDomain != null)
        {
            endPointResult = this.TryLoginInternal(
                this.SavedDomain,
                userName,
                password,
                companyId,
                this.GetEffectiveRetries(discoveryConfig),
                this.GetEffectiveTimeout(discoveryConfig),
                contactMethod,
                contactNumber,
                cancellationToken);

            if (endPointResult.IsSuccess || endPointResult.IsContactMethodRequired)
            {
                return endPointResult;
            }
        }

        // Collects trimmed domain names tried in the list rounds, so configured domains already
        // tried as discovered ones are skipped later.
        var attemptedThisRun = new HashSet<string>();

        // Try discovery domains
        if (discoveredAllowed.Any())
        {
            // Uses the cached list, which GetDiscoveryConfig has just rewritten after a successful
            // fetch, filtered to the allowed names.
            var domains = this.GetDiscoveredDomains()
                .Where(d => discoveredAllowed.Contains(d.Domain))
                .ToList();

            endPointResult = this.TryLoginWithSpecifiedDomains(
                domains,
                userName,
                password,
                companyId,
                this.GetEffectiveRetries(discoveryConfig),
                this.GetEffectiveTimeout(discoveryConfig),
                attemptedThisRun,
                contactMethod,
                contactNumber,
                cancellationToken);

            // && binds tighter than ||, so each side checks for null before reading the flag.
            if (endPointResult != null && endPointResult.IsSuccess || endPointResult != null && endPointResult.IsContactMethodRequired)
            {
                return endPointResult;
            }
        }

        // Try hardcoded domains if not already attempted
        var hardcodedUntried = hardcodedAllowed
            .Where(h => !attemptedThisRun.Contains(h.TrimEnd('/')))
            .ToList();

        // Configured domains use the settings' retries and timeout directly, never the discovery
        // overrides.
        if (hardcodedUntried.Any())
        {
            var domains = hardcodedUntried.Select(d => new DomainInfo { Domain = d }).ToList();

            endPointResult = this.TryLoginWithSpecifiedDomains(
                domains,
                userName,
                password,
                companyId,
                this.settingsProvider.LoginRetries,
                this.settingsProvider.LoginTimeout,
                attemptedThisRun,
                contactMethod,
                contactNumber,
                cancellationToken);

            if (endPointResult != null && endPointResult.IsSuccess || endPointResult != null && endPointResult.IsContactMethodRequired)
            {
                return endPointResult;
            }
        }

        // When neither list produced a result, endPointResult may still be the saved domain's
        // failure, and its exception is the one thrown.
        throw endPointResult?.ResponseException ?? new WebException("Unable to find a working endpoint or login with provided credentials");
    }
    /// <summary>
    /// A discovery value above zero wins; otherwise the settings value applies. Example: discovery
    /// LoginRetries 0 with settings 3 gives 3. GetEffectiveTimeout follows the same rule.
    /// </summary>
    private int GetEffectiveRetries(DiscoveryConfig discoveryConfig)
    {
        int retries = discoveryConfig?.LoginRetries ?? 0;
        return retries > 0 ? retries : this.settingsProvider.LoginRetries;
    }
    private int GetEffectiveTimeout(DiscoveryConfig discoveryConfig)
    {
        int timeout = discoveryConfig?.LoginTimeout ?? 0;
        return timeout > 0 ? timeout : this.settingsProvider.LoginTimeout;
    }
    /// <summary>
    /// Runs maxRetries rounds, and in each round every domain is tried once in parallel (per-domain
    /// retries are 1). A maxRetries of 0 runs no round and returns null.
    /// </summary>
    private EndPointResult TryLoginWithSpecifiedDomains(List<DomainInfo> domains,
        string userName,
        string password,
        string companyId,
        int maxRetries,
        int timeout,
        HashSet<string> attemptedThisRun,
        ContactMethod? contactMethod,
        string contactNumber,
        CancellationToken cancellationToken)
    {
        EndPointResult lastResult = null;

        for (int attempt = 0; attempt < maxRetries; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            List<EndPointResult> attemptResults;

            try
            {
                // AsOrdered keeps the result list aligned with the domains list, which the index
                // lookup below depends on.
                attemptResults = domains
                    .AsParallel()
                    .AsOrdered()
                    .WithCancellation(cancellationToken)
                    .Select(domain =>
                    {
                        // PLINQ runs this selector on several threads, and HashSet is not
                        // thread-safe, so adds are serialized.
                        lock (attemptedThisRun)
                        {
                            attemptedThisRun.Add(domain.Domain?.TrimEnd('/'));
                        }

                        // A success here already writes SavedDomain from inside the parallel
                        // query.
                        return this.TryLoginInternal(
                            domain,
                            userName,
                            password,
                            companyId,
                            1,
                            timeout,
                            contactMethod,
                            contactNumber,
                            cancellationToken);
                    })
                    .ToList();
            }
            catch (AggregateException ae) when (ae.Flatten().InnerExceptions.All(e => e is OperationCanceledException))
            {
                // Turns a PLINQ aggregate made only of cancellations back into a single
                // cancellation for callers.
                throw new OperationCanceledException("Login operation was cancelled.", ae, cancellationToken);
            }

            // The results keep the domains' order, so when several domains succeed in the same
            // round the first listed wins, and it is saved again over the round's racing saves.
            int successIndex = attemptResults.FindIndex(a => a != null && (a.IsSuccess || a.IsContactMethodRequired));
            if (successIndex >= 0)
            {
                this.SavedDomain = domains[successIndex];
                return attemptResults[successIndex];
            }

            // Only the last non-null result of the final round is kept, so the exception that gets
            // thrown later comes from the last listed failing domain.
            lastResult = attemptResults.LastOrDefault(a => a != null);
        }

        return lastResult;
    }
    /// <summary>
    /// Makes up to DiscoveryRetries fetch attempts. A 200 response is validated, cached and
    /// returned. A transient status or transient network error leads to another attempt with no
    /// delay, and any other failure stops the loop. After that the cached domains are used, or null
    /// is returned. With DiscoveryRetries 0 no request is made and only the cache is consulted.
    /// </summary>
    public DiscoveryConfig GetDiscoveryConfig(out Exception discoveryDomainException, CancellationToken cancellationToken)
    {
        discoveryDomainException = null;

        for (int discoveryRetries = 0; discoveryRetries < this.settingsProvider.DiscoveryRetries; discoveryRetries++)

        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Reset on each attempt so the out value reflects only the latest attempt; a
                // transient status leaves it null.
                discoveryDomainException = null;

                string discoveryUrl = this.settingsProvider.DiscoveryEndpoint;
                // An empty endpoint returns null at once, without falling back to the cache.
                if (string.IsNullOrWhiteSpace(discoveryUrl))
                    return null;

                string jsonString = this.httpService.Get(
                        discoveryUrl,
                        this.settingsProvider.DiscoveryTimeout,
                        out HttpStatusCode statusCode,
                        out string contentType,
                        cancellationToken);

                if (statusCode == HttpStatusCode.OK)
                {
                    // 255 × 1024 = 261,120 characters.
                    const int MaxDiscoveryChars = 255 * 1024;

                    if (string.IsNullOrWhiteSpace(jsonString))
                        throw new InvalidDataException("Discovery config is empty");

                    if (jsonString.Length > MaxDiscoveryChars)
                        throw new InvalidDataException("Discovery config is too large"); // Exceeds hard limit

                    if (!contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                        throw new JsonReaderException("Discovery config has invalid content type"); // Not JSON

                    DiscoveryConfig result;
                    try
                    {
                        // The config is read from the wrapper's XConn property; a missing property
                        // yields null, which the Domains check below rejects.
                        result = JsonConvert.DeserializeObject<DiscoveryConfigWrapper>(jsonString)?.XConn; // Invalid JSON
                    }
                    catch
                    {
                        throw new JsonReaderException("Discovery config has invalid JSON format");
                    }

                    if (result?.Domains == null || !result.Domains.Any())
                        throw new InvalidDataException("Discovery config is missing Domains or contains no Domains"); // Domains [] empty

                    // Only a fully validated config replaces the cache and the client version
                    // limits.
                    this.settingsProvider.DiscoveredDomainsJson = JsonConvert.SerializeObject(result.Domains);
                    this.settingsProvider.MinimumClientVersion = this.applicationVersionProvider.TryParseOrNull(result.MinimumClientVersion, "MinimumClientVersion", _logger);
                    this.settingsProvider.WarningClientVersion = this.applicationVersionProvider.TryParseOrNull(result.WarningClientVersion, "WarningClientVersion", _logger);

                    return result;
                }

                if (!IsTransientHttpStatus(statusCode))
                    break;
            }
            catch (OperationCanceledException)
            {
                // Rethrown so the general catch below does not record cancellation as a discovery
                // failure.
                throw;
            }
            catch (WebException ex)
            {
                discoveryDomainException = ex;
                if (IsTransientWebException(ex))
                    continue;
                break;
            }
            catch (Exception ex)
            {
                discoveryDomainException = ex;
                break;
            }
        }

        // return last successful config if found
        if (!string.IsNullOrEmpty(this.settingsProvider.DiscoveredDomainsJson))
        {
            try
            {
                var savedDomains = JsonConvert.DeserializeObject<List<DomainInfo>>(this.settingsProvider.DiscoveredDomainsJson);
                if (savedDomains != null && savedDomains.Any())
                {
                    _logger.Debug($"Using cached discovery domains: {savedDomains.Count} entries found");
                    return new DiscoveryConfig
                    {
                        Domains = savedDomains,
                        LoginTimeout = this.settingsProvider.LoginTimeout,
                        LoginRetries = this.settingsProvider.LoginRetries
                    };
                }

                _logger.Debug("Cached discovery domains payload was empty");
            }
            catch (Exception ex)
            {
                _logger.Warn("Failed to deserialize cached domains: " + ex.Message);
            }
        }

        // Logs the last discovery exception, which is null when attempts ended on status codes
        // alone.
        _logger.Warn(discoveryDomainException);
        return null; // no cached domains
    }
    /// <summary>
    /// Saves the domain whenever the login succeeds or asks for a contact method, so later logins
    /// try it first.
    /// </summary>
    private EndPointResult TryLoginInternal(DomainInfo domainInfo, string userName, string password, string companyId, int maxRetries, int timeout, ContactMethod? contactMethod, string contactNumber, CancellationToken cancellationToken)
    {
        EndPointResult result = TryLoginWithRetry(domainInfo.Domain, userName, password, companyId, maxRetries, timeout, contactMethod, contactNumber, cancellationToken);
        if (result != null && result.IsSuccess || result != null && result.IsContactMethodRequired)
        {
            this.SavedDomain = domainInfo;
        }

        return result;
    }
    /// <summary>
    /// Status codes 500–599, 429 and 0 count as transient. Example: 503 gives true and 404 gives
    /// false.
    /// </summary>
    private static bool IsTransientHttpStatus(HttpStatusCode statusCode)
    {
        int code = (int)statusCode;
        if ((code >= 500 && code < 600) || code == 429 || statusCode == 0) return true;
        return false;
    }
    /// <summary>
    /// Only these network-level failures are retried; other statuses, such as trust or protocol
    /// errors, end the attempts.
    /// </summary>
    private static bool IsTransientWebException(WebException ex)
    {
        if (ex == null) return false;
        return ex.Status == WebExceptionStatus.Timeout ||
               ex.Status == WebExceptionStatus.ConnectFailure ||
               ex.Status == WebExceptionStatus.NameResolutionFailure ||
               ex.Status == WebExceptionStatus.ReceiveFailure ||
               ex.Status == WebExceptionStatus.SendFailure;
    }
    public EndPointResult TryLoginWithRetry(string domain, string userName, string password, string companyId, int maxRetries, int timeout, CancellationToken cancellationToken)
    {
        return this.TryLoginWithRetry(domain, userName, password, companyId, maxRetries, timeout, null, null, cancellationToken);
    }
    /// <summary>
    /// Retries only transient statuses and transient network errors, with no delay between
    /// attempts. Any other outcome returns at once. A maxRetries of 0 returns a result with no
    /// response and no exception.
    /// </summary>
    public EndPointResult TryLoginWithRetry(string domain, string userName, string password, string companyId, int maxRetries, int timeout, ContactMethod? contactMethod, string contactNumber, CancellationToken cancellationToken)
    {
        int retry = 0;
        LoginResponse loginResponse;
        Exception lastException = null;

        while (retry < maxRetries)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                string url = $"http{(settingsProvider.IsHttps ? "s" : string.Empty)}://{domain}{AppSettings.LogonPath}";

                string post = LoginJsonHelper.Create(userName, password, companyId, contactMethod, contactNumber);

                string jsonString = httpService.Post(url, post, timeout, out HttpStatusCode statusCode, out string contentType, out HttpWebRequest webRequest, cancellationToken);

                if (statusCode == HttpStatusCode.OK)
                {
                    // Check if the response type is JSON
                    if (!contentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("Logon endpoint did not return JSON data. Verify the endpoint is correct or configured on the server.");
                    using StringReader reader = new(jsonString);
                    using JsonTextReader jsonReader = new(reader);
                    // Parsed once into a token so the same payload can be read as either response
                    // shape.
                    JToken jsonToken = JToken.Load(jsonReader);
                    // --- Check RequestContactMethod first ---
                    var requestResp = jsonToken.ToObject<ContactMethodResponse>();
                    // A contact-method request is returned instead of a login response, and
                    // callers treat it as a stopping point like success.
                    if (requestResp?.RequestContactMethod == true)
                    {
                        return new EndPointResult(null, requestResp, webRequest, null);
                    }
                    else
                    {
                        loginResponse = jsonToken.ToObject<LoginResponse>();

                        if (loginResponse != null)
                        {
                            return new EndPointResult(loginResponse, webRequest, null);
                        }

                        return new EndPointResult(loginResponse, webRequest, null);
                    }
                }

                if (IsTransientHttpStatus(statusCode))
                {
                    retry++;
                    continue;
                }

                // A non-OK, non-transient status gives a result with no exception, so a caller
                // that throws from it falls back to its generic error.
                return new EndPointResult(null, default(HttpWebRequest), null);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (WebException webEx)
            {
                lastException = webEx;
                if (IsTransientWebException(webEx))
                {
                    retry++;
                    continue;
                }

                _logger.Warn(webEx);
                return new EndPointResult(null, default(HttpWebRequest), webEx);
            }
            catch (Exception ex)
            {
                lastException = ex;
                _logger.Warn(ex);
                return new EndPointResult(null, null, ex);
            }
        }

        // Reached only after all retries were transient; lastException is null if every retry was
        // caused by a status code.
        _logger.Warn(lastException);
        return new EndPointResult(null, null, lastException);
    }

    /// <summary>
    /// Falls back to the cache when the config or its Domains is null; discovered names are not
    /// trimmed.
    /// </summary>
    private List<string> GetDiscoveredDomainList(DiscoveryConfig discoveryConfig)
        => discoveryConfig?.Domains?.Select(d => d.Domain).ToList() ?? this.GetDiscoveredDomains().Select(d => d.Domain).ToList();
    /// <summary>
    /// Trailing slashes are trimmed, so "a/" and "a" compare equal to the trimmed names in
    /// attemptedThisRun.
    /// </summary>
    private static List<string> GetHardcodedDomainList(ISettingsProvider settings)
    {
        var list = new List<string>();
        foreach (string s in settings.Domains ?? [])
        {
            list.Add(s.TrimEnd('/'));
        }

        return list;
    }

    #endregion
}

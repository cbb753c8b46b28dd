using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services;
using ZalsaTor.Services.ConnectionStatus;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using ConConnect.Services;

namespace ZalsaTor
{
    /// <summary>
    /// The HTTP side of the connection: logon (with the contact-method prompt), the GP-system
    /// connection details and the token refresh.
    /// </summary>
    public partial class WebSocketService
    {
        /// <summary>
        /// Logs on through the endpoint manager. When the server asks for a contact method, the
        /// subscriber picks one and the logon runs again with it; no pick ends the logon for good.
        /// </summary>
        private async Task<LogonResult> LogonAsync(CancellationToken token)
        {
            ISettingsProvider settings = _endpointManager.SettingsProvider;
            ContactMethodSelection? selection = GetSessionContactMethod();
            try
            {
                EndPointResult endPoint = await WithTimeoutAsync(ct => Task.Run(() => _endpointManager.FindWorkingEndpointAndLogin(_username!, _password!, _companyId!, selection?.ContactMethod, selection?.ContactNumber, ct), ct), settings.LoginWatchdogMillis, token, "Logon").ConfigureAwait(false);
                Logger.StoreLog("Sent login request from user " + _username + " to " + _endpointManager.GetHttpsAddress() + " " + _companyId, LoggingEventFrom.USER);

                if (endPoint.IsContactMethodRequired)
                {
                    Func<ContactMethodResponse, Task<ContactMethodSelection?>?>? handler = ContactMethodSelectionRequested;
                    ContactMethodSelection? chosen = null;
                    try
                    {
                        chosen = handler == null ? null
                            : await WithTimeoutAsync(_ => handler(endPoint.ContactMethodResponse!) ?? Task.FromResult<ContactMethodSelection?>(null), settings.ContactMethodSelectionTimeoutMillis, token, "Contact method selection").ConfigureAwait(false);
                    }
                    catch (TimeoutException ex)
                    {
                        // A choice not made in time ends the logon as a cancelled choice does.
                        _logger.Warn(ex.Message);
                    }
                    if (chosen == null)
                    {
                        _logger.Info("No contact method chosen; logon ended");
                        return new LogonResult(false, true, false, HttpStatusCode.OK, false, false);
                    }
                    SetSessionContactMethod(chosen.ContactMethod, chosen.ContactNumber);
                    return await LogonAsync(token).ConfigureAwait(false);
                }

                LoginResponse? response = endPoint.LoginResponse;
                if (response?.token == null)
                {
                    _logger.Warn("No token in login response");
                    return new LogonResult(false, false, false, HttpStatusCode.OK, false, false);
                }

                _token = response.token;
                // loginTime is milliseconds since the Unix epoch in UTC.
                SetLoginTime(DateTime.UnixEpoch.AddMilliseconds(response.loginTime));
                // Later requests and the socket connect take their cookies and headers from it.
                _logonExtendedResult = new HttpWebRequestResponseData(endPoint.HttpWebRequest!);
                _authenticationService.SetAuthenticatedSession(_username!, _token, _loginTime, _logonExtendedResult, response);
                _logger.Info($"Login time: {_loginTime.ToLocalTime()}");
                return new LogonResult(true, false, false, HttpStatusCode.OK, false, false);
            }
            catch (TimeoutException ex)
            {
                _logger.Warn(ex.Message);
                return new LogonResult(false, false, false, HttpStatusCode.OK, true, false);
            }
            catch (WebException ex)
            {
                _logger.Warn(ex, "Logon failed");
                HttpStatusCode statusCode = (ex.Response as HttpWebResponse)?.StatusCode ?? HttpStatusCode.OK;
                // A 403 refuses the credentials themselves, so retrying cannot help.
                bool refused = statusCode == HttpStatusCode.Forbidden;
                return new LogonResult(false, refused, refused, statusCode, ex.Status == WebExceptionStatus.Timeout, false);
            }
            catch (InvalidOperationException ex)
            {
                // No domain is configured, so retrying cannot help.
                _logger.Warn(ex);
                return new LogonResult(false, true, false, HttpStatusCode.OK, false, true);
            }
            catch (ArgumentException ex)
            {
                // HttpService refuses a domain that makes no valid URL.
                _logger.Warn(ex);
                return new LogonResult(false, true, false, HttpStatusCode.OK, false, false);
            }
        }

        /// <summary>
        /// Fetches the GP-system connection details with the session token and hands them to the
        /// GP-system link, which is then initialised unless it already is. Each GP system has its
        /// own details path: the link names the next one when a system refuses its details, until
        /// the first path comes round again.
        /// </summary>
        private async Task<(bool Obtained, HttpStatusCode StatusCode, bool TimedOut)> GetConnectionDetailsAsync(CancellationToken token)
        {
            AuthenticatedApiClient apiClient = new AuthenticatedApiClient(_endpointManager, _authenticationService);
            string firstPath = _garradexComms.DetailsAPIRequest;
            bool accepted;
            do
            {
                string? details = null;
                try
                {
                    details = await WithTimeoutAsync(ct => apiClient.GetAsync(_garradexComms.DetailsAPIRequest, ct), AppSettings.LogonTimeoutMillis, token, "Connection details").ConfigureAwait(false);
                }
                catch (TimeoutException ex)
                {
                    _logger.Warn(ex.Message);
                    return (false, HttpStatusCode.OK, true);
                }
                catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {
                    // The server serves no details on this system's path.
                    _logger.Info("No connection details at " + _garradexComms.DetailsAPIRequest);
                }
                catch (WebException ex)
                {
                    _logger.Warn(ex, "Connection details request failed");
                    return (false, (ex.Response as HttpWebResponse)?.StatusCode ?? HttpStatusCode.OK, ex.Status == WebExceptionStatus.Timeout);
                }
                accepted = _garradexComms.GARRADEXAuthDetailsObtainedCorrectly(details);
            }
            while (!accepted && _garradexComms.DetailsAPIRequest != firstPath);

            if (!accepted)
            {
                _connectionStatusManager.GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus.MissingConnectionDetails);
                return (false, HttpStatusCode.OK, false);
            }
            _connectionDetailsReady = true;

            if (_connectionStatusManager.GARRADEXConnectionStatus != GARRADEXConnectionStatus.Initialised)
            {
                _connectionStatusManager.GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus.Initialising);
                GARRADEXOutcome outcome;
                try
                {
                    outcome = await WithTimeoutAsync(_ => _garradexComms.InitialiseGARRADEXAsync(), _endpointManager.SettingsProvider.GarradexInitialiseTimeoutMillis, token, "GARRADEX initialise").ConfigureAwait(false);
                }
                catch (TimeoutException ex)
                {
                    _logger.Warn(ex.Message);
                    outcome = new GARRADEXOutcome();
                }
                Logger.StoreLog("GARRADEX initialised: " + outcome.success, LoggingEventFrom.GARRADEX);
                _connectionStatusManager.GARRADEXConnectionStatusChanged(outcome.success ? GARRADEXConnectionStatus.Initialised : GARRADEXConnectionStatus.InitialisationFailed);
            }
            return (true, HttpStatusCode.OK, false);
        }

        /// <summary>
        /// Swaps the session token for a new one. A 403 means the token is no longer accepted, so
        /// the service logs on again; if that fails too the session ends.
        /// </summary>
        private async Task<bool> RefreshTokenAsync(CancellationToken token)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_endpointManager.GetHttpsAddress() + AppSettings.RefreshPath);
                request.Method = Strings.MethodPost;
                request.ContentType = Strings.ContentType;
                request.Timeout = AppSettings.LogonTimeoutMillis;
                request.Headers.Add(Strings.HeaderAuthorization, Strings.AuthBearer + _token);
                request.CookieContainer = _logonExtendedResult?.CookieContainer;
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { filterReseller = (string?)null, filterCompany = (string?)null }));
                request.ContentLength = body.Length;
                using (token.Register(request.Abort))
                {
                    using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                    {
                        await stream.WriteAsync(body, 0, body.Length, token).ConfigureAwait(false);
                    }
                    using (HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        LoginResponse? result = JsonConvert.DeserializeObject<LoginResponse>(await reader.ReadToEndAsync(token).ConfigureAwait(false));
                        if (result?.token == null)
                        {
                            _logger.Warn("No token in refresh response");
                            return false;
                        }
                        _token = result.token;
                    }
                }
                _authenticationService.SetAuthenticatedSession(_username!, _token, _loginTime, _logonExtendedResult!, _authenticationService.LoginResponse);
                return true;
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
            {
                LogonResult logon = await LogonAsync(token).ConfigureAwait(false);
                if (logon.Success)
                {
                    return true;
                }
                _connectionStatusManager.ContactCentreConnectionStatusChanged(logon.TimedOut ? ContactCentreConnectionStatus.TimedOut : ContactCentreConnectionStatus.Failed);
                if (!logon.TimedOut)
                {
                    _connectionStatusManager.HttpStatusCode = logon.StatusCode;
                }
                m_tokenExpired = true;
                _logger.Warn(ex, "Token refused and logon failed; ending session");
                try
                {
                    _sessionCts?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    _logger.Debug("Session token source already disposed");
                }
                return false;
            }
            catch (Exception ex)
            {
                // Cancelling aborts the request, which surfaces as a WebException.
                token.ThrowIfCancellationRequested();
                _logger.Warn(ex, "Token refresh failed");
                return false;
            }
        }

        /// <summary>
        /// Cancellations are how the session's loops end, so only a task cancelled by something
        /// else is reported.
        /// </summary>
        private static bool IsReportableException(Exception exception)
        {
            return exception is not OperationCanceledException || exception is TaskCanceledException;
        }
    }
}

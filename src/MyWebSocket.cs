/*
 * Keeps one agent session alive against a contact-centre service. It logs in over HTTPS for a
 * bearer token, fetches GARRADEX connection details, then opens a WebSocket, registers with the
 * token and runs receive, heartbeat and token-refresh loops until one of them ends. Connect starts
 * ConnectionManagerAsync on a background task, which repeats login, details and
 * SetupWebSocketAsync with a retry delay and reports each outcome through ConnectionStatusManager.
 * Incoming JSON goes through HandleMsgAsync, which records the user id, outbound queues, agent
 * state and current call in m_ctx. m_cts scopes one attempt and m_ctsConnectionManager the whole
 * loop; DisconnectAsync cancels the first and, on a final disconnect, the second.
 */
using ZalsaTor.Services;
using ZalsaTor.Services.ConnectionStatus;
using ConConnect.Services;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Logger = ZalsaTor.Services.Logger;

namespace ZalsaTor
{
    /// <summary>
    /// Owns the socket, token, cookies and both cancellation sources for one session. A single
    /// background manager task drives it, while public methods such as sendMessageAsync,
    /// DisconnectAsync and DisconnectCall may be called from other threads at the same time.
    /// </summary>
    public class MyWebSocket : IDisposable
    {
        private static readonly ILogger Log = Logger.GenLogger;

        /// <summary>
        /// Wraps the request used by the last login, and its cookie container is reused by the
        /// details request, the refresh POST and the WebSocket connect. LogOnAndGetToken must
        /// therefore have run once before any of those calls.
        /// </summary>
        private HttpWebRequestResponseData httpWebRequestResponseData;
        /// <summary>
        /// Set by the first Connect and never cleared here, so a second Connect on the same
        /// instance is refused even after the loop has ended.
        /// </summary>
        private Task m_ConnectionManagerTask;

        /// <summary>
        /// Replaced on every connection attempt by ConnectWebSocketAsync and set to null by
        /// SafeCloseWebSocketAsync. Every reader checks it for null and checks its state before
        /// use.
        /// </summary>
        private WebSocketWrapper m_ws;

        /// <summary>
        /// Single-slot lock that keeps WebSocket sends one at a time. SendJsonAsync, HeartbeatAsync
        /// and SafeCloseWebSocketAsync each take it before touching the socket.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Cancels the whole ConnectionManagerAsync loop. Only a final disconnect and Dispose
        /// cancel it.
        /// </summary>
        private CancellationTokenSource m_ctsConnectionManager;

        /// <summary>
        /// Per-attempt source, linked to the manager token. It is created at the top of each loop
        /// pass and disposed and nulled in that pass's finally. SendRefreshAsync and
        /// ConnectWebSocketAsync cancel it to end the current attempt without stopping the manager.
        /// </summary>
        private CancellationTokenSource m_cts;
        /// <summary>
        /// Bearer token from login or refresh. It goes into HTTP Authorization headers and into the
        /// register and heartbeat messages, and MaskToken hides it in logged text.
        /// </summary>
        private string m_token;

        /// <summary>
        /// Set by SafeCloseWebSocketAsync so that SetupWebSocketAsync reports the end of the
        /// session as a deliberate disconnect (status None) rather than a failure. It is cleared
        /// once it has been read.
        /// </summary>
        private bool m_Disconnect;
        /// <summary>
        /// Once true, later loop passes skip RequestGARRADEXDetails. A reconnect after a dropped
        /// socket therefore goes straight to the WebSocket.
        /// </summary>
        private bool garraDexDetailsRequested;
        /// <summary>
        /// Time of the last successful heartbeat reply. It is reset to null at the start of each
        /// socket session, and ShouldSendHeartbeat treats null as healthy.
        /// </summary>
        private DateTime? lastHeartbeatTime;

        /// <summary>
        /// Cleared by sendMessageAsync for an outdial request and set again when a successful
        /// outboundCall reply arrives.
        /// </summary>
        public bool m_outdialConnected;
        /// <summary>
        /// User id from the registerUser reply. agentManagerEvent messages are applied only when
        /// their agentid equals it.
        /// </summary>
        private long m_myuserID;
        public myContext m_ctx = new myContext();

        /// <summary>
        /// Looked up by user id in the user data of the register reply.
        /// </summary>
        public string agentName { get; private set; }
        /// <summary>
        /// Server login time, converted from epoch milliseconds and held as UTC.
        /// </summary>
        public DateTime LoginTime { get; private set; }

        /// <summary>
        /// Values of the type and request fields on the wire. HandleMsgAsync compares incoming
        /// messages against them, and the Create methods write them out.
        /// </summary>
        private readonly string JSON_CMDTYPE_REGISTER = "registerUser";
        private readonly string JSON_CMDTYPE_STATS_REGISTER = "statsRegister";
        private readonly string JSON_CMDTYPE_AGENTMANAGEREVENT = "agentManagerEvent";
        private readonly string JSON_CMDTYPE_AGENTSTATS = "agentStats";
        private readonly string JSON_CMDTYPE_RESPONSE = "response";
        private readonly string JSON_CMDTYPE_HEARTBEAT = "heartbeat";
        private readonly string JSON_CMDTYPE_OUTBOUNDCALL = "outboundCall";
        /// <summary>
        /// Status values in response messages. Only the success value counts as success anywhere in
        /// this class.
        /// </summary>
        private readonly string JSON_STATUS_SUCCESS = "success";
        private readonly string JSON_STATUS_FAILED = "failed";
        private readonly ConnectionStatusManager connectionManager;
        private readonly Router router;
        private EndpointManager endpointManager;

        /// <summary>
        /// Set when a refresh gets 403 and the fallback login also fails. It makes later passes log
        /// in again, and after a failed socket setup it triggers a full reset to the login state.
        /// </summary>
        public bool m_tokenExpired;
        /// <summary>
        /// Read after each socket session. When true, the loop disposes this instance, resets the
        /// application to the login state and clears the flag, whatever the session's outcome.
        /// </summary>
        public bool forceCancel; // Used when credentials are changed
        /// <summary>
        /// Called once, when the loop gives up, to return the application to its login state.
        /// </summary>
        private readonly ApplicationResetService resetService;

        /// <summary>
        /// Kept from the public Connect overload so that every re-login in the loop can reuse them.
        /// The parameterless Connect relies on them having been set first.
        /// </summary>
        private string m_username;
        private string m_password;
        private string m_companyId;


        /// <summary>
        /// Takes the endpoint manager from the running WPF App instance, so it must be constructed
        /// where Application.Current is that App type.
        /// </summary>
        public MyWebSocket(Router router, ConnectionStatusManager connectionManager)
        {
            this.router = router;
            this.connectionManager = connectionManager;

            // Get endpoint manager
            endpointManager = ((App)System.Windows.Application.Current).EndpointManager;
            resetService = new ApplicationResetService(connectionManager, router);
        }

        /// <summary>
        /// Cancels both sources before disposing anything, so running loops see cancellation rather
        /// than disposed objects. ConnectionManagerAsync also calls this on itself just before a
        /// reset. Exceptions raised while disposing are logged, not thrown.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Dispose()");

            m_cts?.Cancel();
            m_ctsConnectionManager?.Cancel();

            try
            {
                m_ws?.Dispose();
                m_cts?.Dispose();
                m_ctsConnectionManager?.Dispose();
                _sendLock?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Warn("Exception during dispose", ex);
            }
        }

        public void Connect(string username, string password, string companyId)
        {
            // Store credentials for repeated use
            m_username = username;
            // The stored values outlive this call and are used by every later login attempt,
            // including the fallback login in SendRefreshAsync.
            m_password = password;
            m_companyId = companyId;

            Connect(); // Call main connect overload
        }


        /// <summary>
        /// Starts ConnectionManagerAsync on the thread pool and returns at once, so callers learn
        /// of progress only through status changes. Calls made while a manager task already exists
        /// are logged and ignored.
        /// </summary>
        public void Connect()
        {
            if (m_ConnectionManagerTask != null)
            {
                Log.Warn("Don't call me twice");
                return;
            }

            // Clears leftover disconnect and heartbeat state so the first attempt starts fresh.
            m_Disconnect = false;
            lastHeartbeatTime = null;


            m_ctsConnectionManager = new CancellationTokenSource();

            // The lambda reads m_ctsConnectionManager when it runs, which is why the source is
            // created just above and not after this call.
            m_ConnectionManagerTask = Task.Run(async () =>
                await ConnectionManagerAsync(m_ctsConnectionManager.Token));
        }

        /// <summary>
        /// Logs in through the endpoint manager, which chooses a working endpoint, and stores the
        /// token and login time. It returns false with out flags describing why.
        /// NoPointInTryingAgain is set for configuration errors, URI errors and 403. Forbidden is
        /// set for 403. Response holds the status of any HTTP protocol error. TimedOut is set for
        /// timeouts, and noValidDomain for configuration errors. Exception types not caught here
        /// propagate to the caller.
        /// </summary>
        private bool LogOnAndGetToken(out bool NoPointInTryingAgain, out bool Forbidden, out HttpStatusCode Response, out bool TimedOut, out bool noValidDomain)
        {
            bool bSuccess = true;
            // Every out value starts at its success default, so each return path leaves all of
            // them set.
            NoPointInTryingAgain = false;
            Forbidden = false;
            TimedOut = false;
            noValidDomain = false;
            Response = HttpStatusCode.OK;

            try
            {
                EndPointResult endPoint = endpointManager.FindWorkingEndpointAndLogin(m_username, m_password, m_companyId);
                var response = endPoint?.LoginResponse;

                Logger.StoreLog("Sent login request from user " + m_username + " to " + endpointManager.GetHttpsAddress() + " " + Properties.Settings.Default.CompanyId, LoggingEventFrom.USER);

                // A missing response or token counts as failure but leaves every flag false and
                // Response at OK, so the caller reports a plain Failed.
                if (response?.token == null)
                {
                    Log.Warn("No token in login response");
                    bSuccess = false;
                }
                else
                {
                    m_token = response.token;
                    // loginTime is milliseconds since the Unix epoch. For example, a value of
                    // 90000 gives 00:01:30 on 1 January 1970 UTC.
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    LoginTime = dt.AddMilliseconds(response.loginTime);

                    // Only the last eight characters of the token reach the log.
                    Log.Info($"Login time: {LoginTime.ToLocalTime()} {m_token.Substring(m_token.Length - 8)}");
                }

                // Runs on every non-throwing path, including a missing token, and is built from
                // whatever request the endpoint result carries.
                httpWebRequestResponseData = new HttpWebRequestResponseData(endPoint?.HttpWebRequest);
            }
            catch (ConfigurationException ex)
            {
                Log.Warn(ex);
                NoPointInTryingAgain = true; // Can't connect to Web Service
                bSuccess = false;
                noValidDomain = true;
            }

            catch (UriFormatException ex)
            {
                Log.Warn(ex);
                NoPointInTryingAgain = true; // Can't connect to Web Service
                bSuccess = false;
            }
            catch (WebException ex)
            {
                // A 403 means the service is reachable but refuses these credentials, so the loop
                // should stop retrying.
                if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
                {
                    NoPointInTryingAgain = true; // Can't connect to Web Service, even though it is there
                    Forbidden = true;
                }

                // Any protocol error, 403 included, passes its HTTP status back for the caller to
                // show.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    Response = ((HttpWebResponse)ex.Response).StatusCode;
                }

                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    TimedOut = true;
                }

                Log.Warn("LogOnAndGetToken exception:", ex);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Fetches connection details with a synchronous GET that carries the current token and
        /// cookies, and hands the body to the router's GARRADEX component for checking. On success
        /// it reports Connected, turns off screen pop on answer, logs in to GARRADEX and sets
        /// garraDexDetailsRequested. It returns false for a rejected body, a bad URI or a web
        /// error, with Response and TimedOut filled in as LogOnAndGetToken does.
        /// </summary>
        private bool RequestGARRADEXDetails(out HttpStatusCode Response, out bool TimedOut)
        {
            HttpWebResponse httpWebResponse = null;
            Stream responseStream = null;
            bool bSuccess = true;

            TimedOut = false;
            Response = HttpStatusCode.OK;
            try
            {
                // The URL is the HTTPS base address, then the API path from settings, then the
                // request path held in m_ctx.
                string URL = endpointManager.GetHttpsAddress() + Properties.Settings.Default.APIPath + m_ctx.DetailsAPIRequest;

                HttpWebRequest WebReq;
                WebReq = (HttpWebRequest)WebRequest.Create(URL);
                WebReq.Method = "GET";
                WebReq.ContentType = "application/json";
                // This request uses the logon timeout too.
                WebReq.Timeout = Properties.Settings.Default.LogonTimeoutMillis;

                WebReq.Headers.Add("Authorization", "Bearer " + m_token);
                WebReq.CookieContainer = httpWebRequestResponseData.CookieContainer;

                httpWebResponse = WebReq.GetResponse() as HttpWebResponse;
                responseStream = httpWebResponse.GetResponseStream();

                // The whole body is read to its end and decoded as UTF-8, however many chunks it
                // arrives in.
                string response = new StreamReader(responseStream, Encoding.UTF8).ReadToEnd();

                // The router decides whether the body holds usable details; this method only acts
                // on its answer.
                bSuccess = router.garradexComms.GARRADEXAuthDetailsObtainedCorrectly(response);

                if (bSuccess)
                {
                    // Got valid connection details
                    connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Connected);
                    router.displayScreenPopOnAnswer = false;
                    router.LoginToGARRADEX();
                    garraDexDetailsRequested = true;
                }

            }
            catch (UriFormatException ex)
            {
                Log.Warn(ex);
                bSuccess = false;
            }
            catch (WebException ex)
            {
                // Any web error reports CouldNotObtainConnectionDetails here, and the caller then
                // sets its own status over it.
                connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.CouldNotObtainConnectionDetails);
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    Response = ((HttpWebResponse)ex.Response).StatusCode;
                }

                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    TimedOut = true;
                }

                Log.Warn("RequestEmisDetails exception:", ex);
                bSuccess = false;
            }
            finally
            {
                // Both objects are closed on every path, including after exceptions.
                if (responseStream != null) responseStream.Close();
                if (httpWebResponse != null) httpWebResponse.Close();
            }

            return bSuccess;
        }

        /// <summary>
        /// POSTs the refresh body with the current token and cookies, and replaces m_token if the
        /// JSON reply holds a token. A 403 falls back to a full login. If that also fails, it
        /// reports TimedOut or Failed, cancels the current attempt through m_cts and sets
        /// m_tokenExpired so the next pass logs in again. Cancellation is rethrown, and other
        /// errors return false.
        /// </summary>
        private async Task<bool> SendRefreshAsync(CancellationToken token)
        {
            HttpWebResponse hwr = null;
            Stream streamResponse = null;

            try
            {
                string s = endpointManager.GetHttpsAddress() + Properties.Settings.Default.RefreshPath;

                HttpWebRequest postReq = (HttpWebRequest)WebRequest.Create(s);
                postReq.Method = "POST";
                postReq.ContentType = "application/json";
                postReq.Timeout = Properties.Settings.Default.LogonTimeoutMillis;
                postReq.Headers.Add("Authorization", "Bearer " + m_token);
                postReq.CookieContainer = httpWebRequestResponseData.CookieContainer;

                // ContentLength must equal the number of bytes written to the request stream
                // below.
                byte[] sendBytes = Encoding.UTF8.GetBytes(CreateRefreshJson());
                postReq.ContentLength = sendBytes.Length;

                // ---- Write request body
                using (var streamReq = await postReq.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    // Only this body write observes the cancellation token; getting the request
                    // stream and the response does not.
                    await streamReq.WriteAsync(sendBytes, 0, sendBytes.Length, token)
                        .ConfigureAwait(false);
                }

                // ---- Get response
                WebResponse wr = await postReq.GetResponseAsync().ConfigureAwait(false);
                // A non-success HTTP status arrives as a WebException from the call above, so
                // reaching this line means the server answered with success.
                hwr = (HttpWebResponse)wr;
                streamResponse = hwr.GetResponseStream();

                LoginResponse result;
                var serializer = new JsonSerializer();

                using (StreamReader sr = new StreamReader(streamResponse))
                using (var reader = new JsonTextReader(sr))
                {
                    // The stream is deserialised straight into LoginResponse, and only its token
                    // field is used.
                    result = (LoginResponse)serializer.Deserialize(reader, typeof(LoginResponse));
                }

                if (result?.token == null)
                {
                    Log.Warn("No token in refresh response");
                    return false;
                }

                m_token = result.token;

                // For a token shorter than eight characters, Math.Max makes the start index zero,
                // so the whole token is logged.
                Log.Info("Send refresh: " + m_token.Substring(Math.Max(0, m_token.Length - 8)));

                return true;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse httpResponse && httpResponse.StatusCode == HttpStatusCode.Forbidden)
            {
                // Reached only when the server answered 403. A successful login here stores a
                // fresh token, so the refresh counts as done.
                if (!LogOnAndGetToken(out _, out _, out var response, out var timedOut, out var noValidDomain))
                {
                    if (timedOut)
                    {
                        connectionManager.ContactCentreConnectionStatusChanged(
                            ContactCentreConnectionStatus.TimedOut);
                    }
                    else
                    {
                        connectionManager.ContactCentreConnectionStatusChanged(
                            ContactCentreConnectionStatus.Failed);
                        connectionManager.HttpStatusCode = response;
                    }

                    // Cancelling m_cts cancels the token SetupWebSocketAsync gave to all three
                    // loops, which ends this session.
                    if (!m_cts.IsCancellationRequested)
                    {
                        m_cts.Cancel();
                    }
                    m_tokenExpired = true;
                    Log.Warn("SendRefresh exception (403 Forbidden)", ex);
                    return false;
                }
                else
                {
                    // We have a new token.
                    return true;
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("SendRefreshAsync cancelled");
                throw;
            }
            catch (WebException ex)
            {
                Log.Warn("SendRefresh WebException", ex);
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("SendRefresh unexpected exception", ex);
                return false;
            }
            finally
            {
                try { streamResponse?.Close(); } catch { }
                try { hwr?.Close(); } catch { }
            }
        }

        private async Task<bool> ConnectWebSocketAsync(CancellationToken shutdownToken)
        {
            Logger.StoreLog("Connecting the websocket :", LoggingEventFrom.CONTACT);

            if (m_ws != null)
            {
                try
                {
                    // Only a socket that is open, or whose peer has started closing, can take part
                    // in a close handshake.
                    if (m_ws.State == WebSocketState.Open || m_ws.State == WebSocketState.CloseReceived)
                    {
                        Log.Debug("Closing existing WebSocket connection before reconnect");

                        // The close waits at most two seconds. Each kind of failure is only
                        // logged, and the finally below disposes the old socket either way.
                        using var closeCts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                        try
                        {
                            await m_ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "Reconnecting", closeCts.Token)
                                      .ConfigureAwait(false);
                            Log.Debug("WebSocket closed successfully");
                        }
                        catch (OperationCanceledException)
                        {
                            Log.Warn("CloseAsync timed out; proceeding to dispose.");
                        }
                        catch (WebSocketException wex)
                        {
                            Log.Warn("CloseAsync WebSocketException (ignored during reconnect): " + wex.Message);
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Failed to close WebSocket gracefully: " + ex.Message);
                        }
                    }
                }
                finally
                {
                    // Dispose must always be reached even if CloseAsync throws unexpectedly.
                    m_ws.Dispose();
                    m_ws = null;
                }
            }

            // The new wrapper is stored before connecting, so m_ws is non-null even when the
            // connect fails.
            m_ws = new WebSocketWrapper();

            try
            {
                Logger.StoreLog("Trying to connect the websocket", LoggingEventFrom.CONTACT);
                // The address is the endpoint manager's WebSocket base plus the path from
                // settings.
                Uri uri = new Uri(endpointManager.GetWebSocketAddress() + Properties.Settings.Default.WebSocketPath);
                Log.Info($"Using ws: {uri}");

                // closeCts is the connect timeout. Linking it with shutdownToken lets either one
                // cancel the connect, and the catch filter below tells which one fired.
                using var closeCts = new CancellationTokenSource(TimeSpan.FromMilliseconds(Properties.Settings.Default.LogonTimeoutMillis));
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(shutdownToken, closeCts.Token);
                try
                {
                    await m_ws.ConnectAsync(uri, httpWebRequestResponseData, linkedCts.Token)
                        .ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (closeCts.IsCancellationRequested && !shutdownToken.IsCancellationRequested)
                {
                    // Only the timeout fired, not shutdown. This is reported as TimedOut, and
                    // m_cts is cancelled so the attempt ends.
                    Log.Warn($"ConnectWebSocketAsync - timed out - {uri}");
                    connectionManager.ContactCentreConnectionStatusChanged(
                            ContactCentreConnectionStatus.TimedOut);
                    if (!m_cts.IsCancellationRequested)
                    {
                        m_cts.Cancel();
                    }
                    return false;
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("ConnectWebSocketAsync cancelled");
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Error($"ConnectWebSocketAsync ({uri}) faulted: {ex}");
                    connectionManager.ContactCentreConnectionStatusChanged(
                            ContactCentreConnectionStatus.Failed);
                    return false;
                }
            }
            catch (UriFormatException ex)
            {
                // Only errors before the inner try reach here, such as building the Uri, because
                // the inner catch takes every exception from ConnectAsync.
                connectionManager.ContactCentreConnectionStatusChanged(
                        ContactCentreConnectionStatus.Failed);
                Log.Error(ex);
                return false;
            }
            catch (WebSocketException ex)
            {
                Log.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The reply to registerUser arrives later on the receive loop and is handled in
        /// HandleMsgAsync.
        /// </summary>
        private async Task RegisterAsync(CancellationToken token)
        {
            await SendJsonAsync(CreateRegisterJson(), token);
        }

        /// <summary>
        /// Sends one text frame. It returns without sending if the token is cancelled or the socket
        /// is not open. It skips the send with a warning if the lock is not free within one
        /// heartbeat interval. Cancellation while waiting or sending propagates as an exception.
        /// </summary>
        private async Task SendJsonAsync(string json, CancellationToken token)
        {
            if (token.IsCancellationRequested) return;
            if (m_ws?.State != WebSocketState.Open)
            {
                Log.Warn($"WebSocket not open in SendJsonAsync, state: {m_ws?.State}");
                return;
            }

            // The token is masked before the message is logged.
            Log.Debug("SendJson: " + MaskToken(json));

            var sendBuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(json));

            var sendLockTimeout = TimeSpan.FromSeconds(Properties.Settings.Default.HeartbeatIntervalSeconds);
            // WaitAsync returns false when the timeout passes and throws when the token is
            // cancelled.
            if (await _sendLock.WaitAsync(sendLockTimeout, token).ConfigureAwait(false))
            {
                try
                {
                    await m_ws.SendAsync(sendBuffer, WebSocketMessageType.Text, true, token)
                        .ConfigureAwait(false);
                }
                finally
                {
                    // Released in finally so that a failed send does not block later sends.
                    _sendLock.Release();
                }
            }
            else
            {
                Log.Warn("SendJsonAsync: send skipped; could not acquire send lock within timeout.");
            }
        }

        /// <summary>
        /// Runs until the manager token is cancelled or a reset or permanent failure breaks out.
        /// Each pass reports Connecting, makes a fresh m_cts, logs in if needed, fetches GARRADEX
        /// details if not yet done, clears the tray notification, then runs SetupWebSocketAsync
        /// until the socket session ends. A failed login or details request waits the retry time
        /// and starts a new pass, and a finished session waits it at the end of the pass.
        /// </summary>
        private async Task ConnectionManagerAsync(CancellationToken managerToken)
        {
            while (!managerToken.IsCancellationRequested)
            {
                connectionManager.ContactCentreConnectionStatusChanged(
                    ContactCentreConnectionStatus.Connecting);

                // The previous pass's finally has already disposed and nulled m_cts, so on the
                // normal path this finds null.
                m_cts?.Dispose();
                // Linked to the manager token, so cancelling the manager also cancels this
                // attempt.
                m_cts = CancellationTokenSource.CreateLinkedTokenSource(managerToken);

                // Login runs only when there is no token yet or the refresh path has marked it
                // expired. Otherwise the token stored earlier is reused.
                try
                {
                    // Login
                    if ((m_token == null || m_tokenExpired)
                        && !LogOnAndGetToken(out var noPoint, out var forbidden, out var response, out var timedOut, out var noValidDomain))
                    {
                        // The checks run in order, so a timeout outranks forbidden, and forbidden
                        // outranks a bad domain. For example, a 403 reports Refused and ends the
                        // loop, because NoPointInTryingAgain is also set.
                        if (timedOut)
                        {
                            connectionManager.ContactCentreConnectionStatusChanged(
                                ContactCentreConnectionStatus.TimedOut);
                        }
                        else if (forbidden)
                        {
                            connectionManager.ContactCentreConnectionStatusChanged(
                                ContactCentreConnectionStatus.Refused);
                        }
                        else if (noValidDomain)
                        {
                            connectionManager.ContactCentreConnectionStatusChanged(
                                ContactCentreConnectionStatus.NoValidDomain);
                        }
                        else
                        {
                            connectionManager.ContactCentreConnectionStatusChanged(
                                ContactCentreConnectionStatus.Failed);
                            connectionManager.HttpStatusCode = response;
                        }

                        // Configuration, URI and 403 failures stop the loop for good. Other
                        // failures retry after the delay.
                        if (noPoint || managerToken.IsCancellationRequested)
                            break;

                        // Cancellation during this wait is not caught in the loop, so it leaves
                        // ConnectionManagerAsync as an OperationCanceledException after the
                        // finally runs.
                        await Task.Delay(
                            TimeSpan.FromSeconds(Properties.Settings.Default.ConnectRetryTimeSeconds),
                            managerToken).ConfigureAwait(false);
                        continue;
                    }

                    // Connection details
                    if (!garraDexDetailsRequested &&
                        !RequestGARRADEXDetails(out var garradexResponse, out var garradexTimedOut))
                    {
                        // Runs only while details have not yet been obtained. A timeout reports
                        // TimedOut, and any other failure reports CouldNotObtainConnectionDetails
                        // before the retry delay.
                        if (garradexTimedOut)
                        {
                            connectionManager.ContactCentreConnectionStatusChanged(
                                ContactCentreConnectionStatus.TimedOut);
                        }
                        else
                        {
                            connectionManager.ContactCentreConnectionStatusChanged(
                                ContactCentreConnectionStatus.CouldNotObtainConnectionDetails);
                        }

                        if (managerToken.IsCancellationRequested)
                            break;

                        await Task.Delay(
                            TimeSpan.FromSeconds(Properties.Settings.Default.ConnectRetryTimeSeconds),
                            managerToken).ConfigureAwait(false);
                        continue;
                    }

                    // if we got this far, then the app is authenticated so remove any notification
                    TrayNotificationService.ClearNotification();

                    // Setup WebSocket & receive loop
                    bool wsConnected = false;
                    try
                    {
                        // Returns only when the whole socket session has ended.
                        wsConnected = await SetupWebSocketAsync(m_cts.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation caused by the manager stops the loop. One confined to
                        // this attempt counts as a failed connection.
                        if (managerToken.IsCancellationRequested)
                            break;

                        wsConnected = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"SetupWebSocketAsync faulted: {ex}");
                        wsConnected = false;
                    }

                    // If token expired or websocket failed or forceCancel is set, reset everything immediately
                    if (!wsConnected && m_tokenExpired || forceCancel)
                    {
                        // The condition groups as (not connected and token expired) or
                        // forceCancel. forceCancel alone therefore resets even after a clean
                        // session, while a plain socket failure without an expired token only
                        // retries.
                        Log.Info($"WebSocket connection failed or cancelled. websocketConnected: {wsConnected}, forceCancel: {forceCancel}");

                        // Reset the force cancel flag
                        forceCancel = false;

                        // IMPORTANT: Dispose current MyWebSocket immediately to ensure clean restart
                        try
                        {
                            // Dispose cancels the manager source and disposes both sources, the
                            // socket and the send lock. The loop then hands over to the reset
                            // service and breaks.
                            Dispose(); // Calls MyWebSocket.Dispose()
                            Log.Debug("Current MyWebSocket disposed before reset");
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"Failed to dispose MyWebSocket before reset: {ex.Message}");
                        }

                        resetService.ResetToLoginState();

                        break;
                    }

                    Logger.StoreLog("End of ConnectionManager loop", LoggingEventFrom.CONTACT);
                    // A failed connect or a closed socket has already set its own status.
                    if (wsConnected)
                    {
                        // A true result means the session ended without a deliberate disconnect,
                        // remote close or fault, so no status has been set for it yet.
                        connectionManager.ContactCentreConnectionStatusChanged(
                            ContactCentreConnectionStatus.Connected);
                    }
                }
                finally
                {
                    // The attempt's source is disposed on every exit from the pass, including
                    // break, continue and exceptions.
                    m_cts?.Dispose();
                    m_cts = null;
                }

                // Retry delay
                try
                {
                    // The pause between passes. Cancellation here ends the loop without an
                    // exception.
                    await Task.Delay(
                        TimeSpan.FromSeconds(Properties.Settings.Default.ConnectRetryTimeSeconds),
                        managerToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }

        private async Task<bool> SetupWebSocketAsync(CancellationToken token)
        {
            // The token parameter comes from m_cts, and the local copy below keeps the same source
            // even if the field changes later. Cancelling cts therefore stops the register send
            // and all three loops. Returns true only if no failure branch runs.
            bool success = true;
            lastHeartbeatTime = null;

            // Connection-scoped token (linked from the connection manager)
            var cts = m_cts;

            // ConnectWebSocketAsync returns false on timeout or failure, and then so does this.
            // The caller also reads m_tokenExpired and forceCancel to decide on a reset.
            if (!await ConnectWebSocketAsync(token))
            {
                // ConnectWebSocketAsync has already reported the status for a timeout or a failed
                // connect.
                success = false;
            }
            else
            {
                try
                {
                    // ---------------- Register ----------------
                    await RegisterAsync(cts.Token).ConfigureAwait(false);

                    // Connected is reported as soon as the register message is sent, before any
                    // reply arrives.
                    connectionManager.ContactCentreConnectionStatusChanged(
                        ContactCentreConnectionStatus.Connected);

                    // ---------------- Background loops ----------------
                    var receiveTask = ReceiveLoopAsync(token);
                    // All three loops share the attempt token and run concurrently. The receive
                    // loop also handles each message before it reads the next one.
                    var heartbeatTask = HeartbeatAsync(token);
                    var refreshTask = RefreshAsync(token);

                    // Waits only for the first loop to finish; the others may still be running
                    // afterwards.
                    var completedTask = await Task.WhenAny(
                        receiveTask,
                        heartbeatTask,
                        refreshTask
                    ).ConfigureAwait(false);

                    //The goal is to end the entire connection when one of the three loops fails.
                    if (completedTask.IsFaulted)
                    {
                        // Cancelling is what stops the sibling loops. Without it, the WhenAll
                        // below would wait for them indefinitely.
                        cts.Cancel();
                    }
                    // If receiveTask finished 
                    else if (completedTask == receiveTask &&
                             receiveTask.Status == TaskStatus.RanToCompletion)
                    {
                        // Receive loop completed
                        cts.Cancel();
                    }

                    // Ensure all loops are fully stopped
                    try
                    {
                        // If a loop faulted, this await rethrows that loop's first exception,
                        // which the outer catches then report. Only cancellation is absorbed here.
                        await Task.WhenAll(receiveTask, heartbeatTask, refreshTask).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) { /* expected */ }

                    // ---------------- Decide exit reason ----------------
                    if (m_Disconnect)
                    {
                        // Checked first, so a close that was asked for is reported as None even
                        // though it also ends the receive loop.
                        Logger.StoreLog("Deliberate disconnect requested (m_Disconnect).", LoggingEventFrom.CONTACT);
                        connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
                        m_Disconnect = false;
                        success = false;
                    }
                    else if (receiveTask.Status == TaskStatus.RanToCompletion && receiveTask.Result)
                    {
                        // The receive loop's result is true only when a Close frame arrived.
                        Logger.StoreLog("WebSocket closed by remote peer.", LoggingEventFrom.CONTACT);
                        connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                        success = false;
                    }
                    // If any loop faulted, log it and maybe restart
                    else if (receiveTask.IsFaulted || heartbeatTask.IsFaulted || refreshTask.IsFaulted)
                    {
                        foreach (var ex in new AggregateException(
                                receiveTask.Exception,
                                heartbeatTask.Exception,
                                refreshTask.Exception)
                                .Flatten().InnerExceptions.Where(ex => ex != null))
                        {
                            switch (ex)
                            {
                                case WebSocketException wex:
                                    Log.Warn("ConnectionManager - WebSocketException", wex);
                                    Logger.StoreLog($"ConnectionManager - WebSocketException {wex}",
                                        LoggingEventFrom.CONTACT);
                                    break;

                                case TaskCanceledException tce:
                                    Log.Warn($"TaskCancelledException, task Id:{tce.Task?.Id}", tce);
                                    Logger.StoreLog($"TaskCancelledException, task Id:{tce.Task?.Id}",
                                        LoggingEventFrom.CONTACT);
                                    break;

                                default:
                                    Log.Warn($"Unexpected exception", ex);
                                    Logger.StoreLog($"Unexpected exception {ex}", LoggingEventFrom.CONTACT);
                                    break;
                            }
                        }

                        connectionManager.ContactCentreConnectionStatusChanged(
                            ContactCentreConnectionStatus.Failed);
                        success = false;
                    }
                }
                catch (WebSocketException ex)
                {
                    // Exceptions from the register send, and loop faults rethrown by WhenAll, end
                    // up in these catches and are reported as Failed.
                    Log.Warn("Top-level WebSocketException", ex);
                    Logger.StoreLog($"Top-level WebSocketException {ex}", LoggingEventFrom.CONTACT);
                    connectionManager.ContactCentreConnectionStatusChanged(
                        ContactCentreConnectionStatus.Failed);
                    success = false;
                }
                catch (Exception ex)
                {
                    Log.Error("Top-level unexpected exception", ex);
                    Logger.StoreLog($"Top-level unexpected exception {ex}", LoggingEventFrom.CONTACT);
                    connectionManager.ContactCentreConnectionStatusChanged(
                        ContactCentreConnectionStatus.Failed);
                    success = false;
                }
                finally
                {
                    // Best-effort close, but never let shutdown throw
                    try
                    {
                        // Closes only a socket that is still open. One already closed, or disposed
                        // and nulled by another path, is left alone.
                        if (m_ws != null && m_ws.State == WebSocketState.Open)
                        {
                            await m_ws.CloseAsync(
                                WebSocketCloseStatus.NormalClosure,
                                "Shutting down",
                                CancellationToken.None).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Exception during CloseOutputAsync", ex);
                    }
                }
            }

            return success;
        }


        /// <summary>
        /// Returns false once more than three heartbeat intervals have passed since the last
        /// successful reply. With a 30-second interval, 91 seconds of silence fails and 89 seconds
        /// passes. Before the first reply of a session it returns true.
        /// </summary>
        private bool ShouldSendHeartbeat()
        {
            if (lastHeartbeatTime.HasValue)
            {
                var timeSinceLastHeartbeat = DateTime.Now - lastHeartbeatTime.Value;
                var timeoutThreshold = TimeSpan.FromSeconds(Properties.Settings.Default.HeartbeatIntervalSeconds * 3);

                if (timeSinceLastHeartbeat > timeoutThreshold)
                {
                    Log.Warn("Heartbeat timeout detected - connection may be dead");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// After every interval, sends a heartbeat frame under the send lock. It ends quietly if
        /// the socket is no longer open. It throws TimeoutException when replies have stopped,
        /// which faults the task and lets SetupWebSocketAsync end the session. Every exception is
        /// logged and rethrown.
        /// </summary>
        private async Task HeartbeatAsync(CancellationToken token)
        {
            try
            {
                TimeSpan interval = TimeSpan.FromSeconds(Properties.Settings.Default.HeartbeatIntervalSeconds);

                while (!token.IsCancellationRequested)
                {
                    // The loop waits first, so the first heartbeat goes out one interval after the
                    // session starts.
                    await Task.Delay(interval, token).ConfigureAwait(false);

                    if (m_ws?.State != WebSocketState.Open)
                    {
                        Log.Warn($"WebSocket not open in Heartbeat, state: {m_ws?.State}");
                        return;
                    }

                    // Check for connection timeout. Throwing faults this loop, so the connection
                    // is cancelled and restarted.
                    if (!ShouldSendHeartbeat())
                    {
                        Log.Warn("Connection timeout detected - stopping heartbeat");
                        throw new TimeoutException("Heartbeat response not received");
                    }

                    string json = CreateHeartbeatJson();
                    Log.Debug("Send h/b: " + MaskToken(json));

                    ArraySegment<byte> sendBuffer =
                        new ArraySegment<byte>(Encoding.UTF8.GetBytes(json));

                    var sendLockTimeout = TimeSpan.FromSeconds(Properties.Settings.Default.HeartbeatIntervalSeconds);
                    // If the send lock stays busy for a whole interval, this beat is skipped
                    // rather than queued.
                    if (await _sendLock.WaitAsync(sendLockTimeout, token).ConfigureAwait(false))
                    {
                        try
                        {
                            await m_ws.SendAsync(sendBuffer, WebSocketMessageType.Text, true, token)
                                .ConfigureAwait(false);
                        }
                        finally
                        {
                            _sendLock.Release();
                        }
                    }
                    else
                    {
                        Log.Warn("Heartbeat send skipped: send lock not acquired within interval.");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Heartbeat cancelled");
                throw;
            }
            catch (WebSocketException ex)
            {
                Log.Warn("Heartbeat WebSocketException", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Heartbeat unexpected exception", ex);
                throw;
            }
        }


        // Returns true when the connection has been closed remotely.
        private async Task<bool> ReceiveLoopAsync(CancellationToken token)
        {
            // Reads whole messages into one reused 1 MB buffer, hands each message that is not a
            // Close frame to HandleMsgAsync, and repeats until the token is cancelled or a Close
            // frame arrives. It returns true only for a Close frame. Cancellation and errors are
            // logged and rethrown.
            try
            {
                const int ReceiveBufferSize = 1024 * 1024; // 1MB
                byte[] rcvBytes = new byte[ReceiveBufferSize];
                bool remoteClosed = false;

                do
                {
                    // offset counts the bytes of the current message, and fragments are appended
                    // until EndOfMessage.
                    int offset = 0;
                    WebSocketReceiveResult result;
                    do
                    {
                        // Each read is given only the space left after the bytes already received
                        // for this message.
                        ArraySegment<byte> part =
                            new ArraySegment<byte>(rcvBytes, offset, ReceiveBufferSize - offset);

                        result = await m_ws.ReceiveAsync(part, token).ConfigureAwait(false);

                        offset += result.Count;

                        // A message that fills the buffer without ending is rejected. For example,
                        // 1,048,576 bytes that are still incomplete leave no room for the next
                        // fragment. A message of exactly that size that ends there is accepted.
                        if (offset >= ReceiveBufferSize && !result.EndOfMessage)
                            throw new InvalidOperationException("Received message exceeds buffer size.");

                    } while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        remoteClosed = true;
                        Logger.StoreLog(
                            $"ReceiveLoop - close received. Status: {result.CloseStatus}, Reason: {result.CloseStatusDescription}",
                            LoggingEventFrom.CONTACT);
                        break;
                    }

                    // Only this message's bytes are decoded, so leftovers from a longer earlier
                    // message are ignored.
                    string s = Encoding.UTF8.GetString(rcvBytes, 0, offset);
                    Log.Debug("Rcv " + s);

                    // Messages are handled one at a time, so a slow handler delays the next read.
                    await HandleMsgAsync(s).ConfigureAwait(false);

                } while (!token.IsCancellationRequested);
                return remoteClosed;
            }
            catch (OperationCanceledException)
            {
                Log.Debug("ReceiveLoopAsync cancelled");
                throw;
            }
            catch (WebSocketException ex)
            {
                Log.Warn("ReceiveLoopAsync WebSocketException", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ReceiveLoopAsync unexpected exception");
                throw;
            }
        }

        /// <summary>
        /// After every refresh interval, while the socket is open, it refreshes the token over
        /// HTTP. A false result from SendRefreshAsync is not acted on here. The failing 403 path
        /// cancels m_cts instead, which ends this loop through its delay.
        /// </summary>
        private async Task RefreshAsync(CancellationToken token)
        {
            try
            {
                TimeSpan interval = TimeSpan.FromSeconds(Properties.Settings.Default.RefreshIntervalSeconds);

                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(interval, token).ConfigureAwait(false);

                    if (m_ws?.State != WebSocketState.Open)
                    {
                        Log.Warn($"WebSocket not open in Refresh, state: {m_ws?.State}");
                        return;
                    }

                    // NOTE: SendRefreshAsync performs an HTTP token refresh (not a WebSocket send),
                    // so _sendLock does not apply here. Serializing outbound WebSocket sends is handled
                    // inside SendJsonAsync and HeartbeatAsync, which already use _sendLock.
                    await SendRefreshAsync(token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Refresh cancelled");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("RefreshAsync unexpected exception", ex);
                throw;
            }
        }

        /// <summary>
        /// Closes the socket, cancels the attempt source and reports None. When finalDisconnect is
        /// set, it also cancels the manager and disposes the sources, socket and send lock. Without
        /// it, the manager loop keeps running and starts a new pass after its delay. It does
        /// nothing if there is no socket, and exceptions are logged, not thrown.
        /// </summary>
        public async Task DisconnectAsync(bool finalDisconnect = false)
        {
            try
            {
                Log.Info($"DisconnectAsync (final: {finalDisconnect})");

                if (m_ws == null)
                    return;

                // Close WebSocket gracefully
                try
                {
                    // Only an open socket is closed here. SafeCloseWebSocketAsync disposes it and
                    // sets m_ws to null.
                    if (m_ws.State == WebSocketState.Open)
                    {
                        await SafeCloseWebSocketAsync();
                    }
                }
                catch (ObjectDisposedException)
                {
                    Log.Debug("WebSocket already disposed during DisconnectAsync - this is expected during shutdown");
                }
                catch (InvalidOperationException)
                {
                    Log.Debug("WebSocket in invalid state during DisconnectAsync - connection may have been closed already");
                }

                // Cancel tokens
                SafeCancelTokens(finalDisconnect);

                Logger.StoreLog("Connection status set to None in the disconnectAsync method", LoggingEventFrom.CONTACT);
                connectionManager.ContactCentreConnectionStatusChanged(
                    ContactCentreConnectionStatus.None);

                // Dispose everything only on final disconnect
                if (finalDisconnect)
                {
                    SafeDisposeResources();
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Exception in DisconnectAsync: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Safely closes the WebSocket connection with proper timeout and error handling.
        /// Uses a bounded timeout to prevent blocking on the close handshake.
        /// The WebSocket is disposed afterwards in every case.
        /// </summary>
        private async Task SafeCloseWebSocketAsync()
        {
            // One two-second source times the lock wait, the close handshake and the wait for
            // Closed together, so the whole method is bounded by about that long.
            var closeTimeout = TimeSpan.FromSeconds(2);

            // Skip cleanup if WebSocket was never initialized (e.g., shutdown before connection established)
            if (m_ws == null)
            {
                Log.Info("SafeCloseWebSocketAsync: no websocket instance.");
                return;
            }

            using var closeCts = new CancellationTokenSource(closeTimeout);
            try
            {
                // Mark this as a deliberate disconnect so ReceiveLoopAsync exits via the close path
                m_Disconnect = true;

                // Give the send lock a chance to be released by any in-flight SendJsonAsync,
                // but never block indefinitely.
                if (await _sendLock.WaitAsync(closeTimeout, closeCts.Token).ConfigureAwait(false))
                {
                    try
                    {
                        var state = m_ws.State;
                        if (state == WebSocketState.Open || state == WebSocketState.CloseReceived)
                        {
                            try
                            {
                                Log.Debug("SafeCloseWebSocketAsync: attempting graceful CloseAsync.");
                                await m_ws.CloseAsync(
                                    WebSocketCloseStatus.NormalClosure,
                                    "Closed by user",
                                    closeCts.Token).ConfigureAwait(false);
                            }
                            catch (OperationCanceledException)
                            {
                                // close timeout elapsed - the socket will be disposed anyway
                                Log.Warn("SafeCloseWebSocketAsync: CloseAsync timed out.");
                            }
                            catch (WebSocketException wex)
                            {
                                Log.Warn($"SafeCloseWebSocketAsync: CloseAsync WebSocketException (ignored): {wex.Message}");
                            }
                            catch (ObjectDisposedException)
                            {
                                // Another path may have disposed the underlying socket concurrently - that's expected on shutdown.
                                Log.Debug("SafeCloseWebSocketAsync: socket disposed during CloseAsync.");
                            }
                        }
                        else
                        {
                            Log.Debug($"SafeCloseWebSocketAsync: socket not open (state: {state}), skipping CloseAsync.");
                        }
                    }
                    finally
                    {
                        _sendLock.Release();
                    }
                }
                else
                {
                    Log.Warn("SafeCloseWebSocketAsync: could not acquire send lock within timeout; proceeding to close wait.");
                }

                // Wait for close within timeout
                var pollInterval = TimeSpan.FromMilliseconds(100);
                var start = DateTime.UtcNow;

                // Polls every 100 ms until the socket reports Closed or Aborted, or until the two
                // seconds are used up.
                while (m_ws != null &&
                       m_ws.State != WebSocketState.Closed &&
                       m_ws.State != WebSocketState.Aborted &&
                       DateTime.UtcNow - start < closeTimeout &&
                       !closeCts.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(pollInterval, closeCts.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        break; // close timeout elapsed
                    }
                }

                Log.Info("SafeCloseWebSocketAsync: WebSocket closed or close wait elapsed.");
            }
            catch (ObjectDisposedException)
            {
                Log.Debug("SafeCloseWebSocketAsync: resources disposed during close (expected on shutdown).");
            }
            catch (Exception ex)
            {
                Log.Warn($"SafeCloseWebSocketAsync: unexpected exception during close: {ex}");
            }
            finally
            {
                try
                {
                    // Disposed and nulled on every path, so m_ws is null once this method returns.
                    m_ws?.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Debug($"SafeCloseWebSocketAsync: exception during Dispose (ignored): {ex.Message}");
                }
                finally
                {
                    m_ws = null;
                }
            }
        }

        /// <summary>
        /// Safely cancels cancellation tokens, handling disposed CancellationTokenSource objects
        /// </summary>
        private void SafeCancelTokens(bool finalDisconnect)
        {
            // Cancels the attempt source and, on a final disconnect, the manager source as well.
            // Either one may already be disposed, which is logged and ignored.
            try
            {
                if (m_cts != null)
                {
                    if (!m_cts.Token.IsCancellationRequested)
                    {
                        m_cts.Cancel();
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                Log.Debug("Main CancellationTokenSource already disposed during disconnect");
            }

            if (finalDisconnect)
            {
                try
                {
                    if (m_ctsConnectionManager != null)
                    {
                        if (!m_ctsConnectionManager.Token.IsCancellationRequested)
                        {
                            m_ctsConnectionManager.Cancel();
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    Log.Debug("ConnectionManager CancellationTokenSource already disposed during disconnect");
                }
            }
        }

        /// <summary>
        /// Safely disposes all resources with proper null checking to prevent ObjectDisposedException
        /// </summary>
        private void SafeDisposeResources()
        {
            // Dispose CancellationTokenSource objects
            try
            {
                // DisconnectAsync calls this after SafeCancelTokens, so the running loops have
                // already been asked to stop. Each resource is disposed in its own try, so one
                // failure does not skip the others.
                m_cts?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                Log.Debug("Main CancellationTokenSource already disposed during final cleanup - this is expected during shutdown");
            }

            try
            {
                m_ctsConnectionManager?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                Log.Debug("ConnectionManager CancellationTokenSource already disposed during final cleanup - this is expected during shutdown");
            }

            // Dispose WebSocket
            try
            {
                m_ws?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                Log.Debug("WebSocket already disposed during final cleanup - this is expected during shutdown");
            }

            // Dispose SemaphoreSlim
            try
            {
                _sendLock?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                Log.Debug("SendMutex already disposed during final cleanup - this is expected during shutdown");
            }
        }

        // We want the json meant to be sent to to be private and only call methods from outside. 
        private string CreateRegisterJson() =>
            Newtonsoft.Json.JsonConvert.SerializeObject(new RegisterRequest
            {
                type = JSON_CMDTYPE_REGISTER,
                token = m_token
            });

        /// <summary>
        /// The heartbeat uses the same message shape as register, with a different type value.
        /// </summary>
        private string CreateHeartbeatJson() =>
            Newtonsoft.Json.JsonConvert.SerializeObject(new RegisterRequest
            {
                type = JSON_CMDTYPE_HEARTBEAT,
                token = m_token
            });

        // Hides the bearer token in text that is written to the log
        private string MaskToken(string text) =>
            string.IsNullOrEmpty(m_token) || text == null ? text : text.Replace(m_token, "***");

        // Keep this as is since the refresh json message is empty for now
        private string CreateRefreshJson() => "{\"filterReseller\":null,\"filterCompany\":null}";

        /// <summary>
        /// Builds a failed response that echoes the request name and carries the error text.
        /// </summary>
        private string CreateErrorResponseJson(string Request, string ErrorMessage)
        {
            ErrorResponse response = new ErrorResponse();
            response.type = JSON_CMDTYPE_RESPONSE;
            response.request = Request;
            response.status = JSON_STATUS_FAILED;
            response.error = ErrorMessage;
            return Newtonsoft.Json.JsonConvert.SerializeObject(response);
        }

        // Keep the core json calls within the method but wrap it to limit connections access to it
        private async Task<bool> HandleMsgAsync(string msg)
        {
            // Reads the type and request fields first, then deserialises the message again into
            // the shape that type needs. It returns false for empty input, replies that are not
            // success, unknown responses and JSON errors. Other exceptions propagate into the
            // receive loop.
            try
            {
                if (msg.Length == 0)
                    return false;

                ReceivedMessage receivedMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<ReceivedMessage>(msg);

                if (receivedMsg.type == JSON_CMDTYPE_RESPONSE)
                {
                    // On the registerUser reply, it stores the user id and agent name, keeps the
                    // queues that allow outbound calls, and then subscribes to stats for this
                    // agent alone.
                    if (receivedMsg.request == JSON_CMDTYPE_REGISTER)
                    {
                        RegisterResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<RegisterResponse>(msg);
                        if (response.status != JSON_STATUS_SUCCESS)
                        {
                            Log.Warn("registerUser returned not success " + response.status);
                            // A failed register disconnects without final, so the manager loop
                            // will try again on its next pass.
                            await DisconnectAsync(false);
                            return false;
                        }

                        // GetAgentName throws if this user id is missing from userData. That is
                        // not a JSON error, so it leaves HandleMsgAsync and ends the receive loop.
                        m_myuserID = response.data.userId;
                        agentName = GetAgentName(response.data.userData, m_myuserID);

                        // we can have outbound queues we can redial from, refer to our channels and extracting channelId and type
                        List<Queue> myOutboundQueues = new List<Queue>();
                        for (int i = 0; i < response.data.userOwnedItems.queues.Count; i++)
                        {
                            // Only queues whose allowOutbound equals 1 are kept.
                            if (response.data.userOwnedItems.queues[i].allowOutbound == 1)
                            {
                                myOutboundQueues.Add(response.data.userOwnedItems.queues[i]);
                            }
                        }

                        // Replaces the previous list on every successful register.
                        m_ctx.myQueues = myOutboundQueues;

                        // embed m_myuserID, convert to a json message, send to endpoint
                        long[] agents = { response.data.userId };
                        StatsRegister s = new StatsRegister();
                        s.type = JSON_CMDTYPE_STATS_REGISTER;
                        s.agents = agents;
                        // The stats request always carries id 1.
                        s.id = 1;

                        Log.Warn("Registering for Stats");
                        await sendMessageAsync(s);
                    }
                    else if (receivedMsg.request == JSON_CMDTYPE_HEARTBEAT)
                    {
                        Response response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(msg);
                        // Only a success reply updates lastHeartbeatTime, which
                        // ShouldSendHeartbeat reads.
                        if (response.status != JSON_STATUS_SUCCESS)
                        {
                            Log.Warn("heartbeat returned not success " + response.status);
                            return false;
                        }
                        // Reset heartbeat tracking on successful response
                        lastHeartbeatTime = DateTime.Now;
                    }
                    else if (receivedMsg.request == JSON_CMDTYPE_OUTBOUNDCALL)
                    {
                        Response response = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(msg);
                        if (response.status != JSON_STATUS_SUCCESS)
                        {
                            Log.Warn("heartbeat returned not success " + response.status);
                            return false;
                        }

                        // Marks the outdial as accepted, for the flag that sendMessageAsync
                        // cleared.
                        m_outdialConnected = true;
                    }
                    else
                    {
                        Log.Warn("Unexpected response: " + msg);
                        return false;
                    }
                }
                else
                {
                    // Messages that are not responses: agentStats updates the agent state from its
                    // live block, and agentManagerEvent does so only for this user's id. Other
                    // types are accepted and ignored.
                    if (receivedMsg.type == JSON_CMDTYPE_AGENTSTATS)
                    {
                        // Deserialize only if we might need the data
                        LiveStatsData live = Newtonsoft.Json.JsonConvert.DeserializeObject<StatsRegisterResponse>(msg).data.live;
                        try
                        {
                            // When there is no live block, the stored state is left unchanged.
                            if (live != null)
                            {
                                this.m_ctx.agentState = live.status;
                                this.m_ctx.agentState_name = AgentState.GetAgentStatusText(live.status, Log);
                            }
                        }
                        catch (NullReferenceException ex)
                        {
                            Log.Debug("AgentStats does not have agent status " + msg, ex);
                        }
                    }
                    else if (receivedMsg.type == JSON_CMDTYPE_AGENTMANAGEREVENT)
                    {
                        AgentManagerEvent e = Newtonsoft.Json.JsonConvert.DeserializeObject<AgentManagerEvent>(msg);
                        // Both conditions are always evaluated because of the non-short-circuit &.
                        // Only informAgentStatus events for this user change state.
                        if (e.subtype == "informAgentStatus" & e.agentid == this.m_myuserID)
                        {
                            this.m_ctx.agentState = e.status;
                            this.m_ctx.agentState_name = AgentState.GetAgentStatusText(e.status, Log);
                            // With no call, or no caller info, the previous call fields are kept
                            // as they are.
                            if (e.call != null)
                            {
                                if (e.call.callerInfo != null)
                                {

                                    // we have some outbound stuff we don't want to distrub the state about
                                    if (e.call.callerInfo.cli != null)  // inbound, or dial by agent to a customer
                                    {
                                        // A caller number means an inbound call or an agent dial
                                        // to a customer, so its call id and outbound flag are
                                        // stored. Without a number, all three fields are cleared.
                                        m_ctx.incomingCli = e.call.callerInfo.cli;
                                        m_ctx.incomingCallId = e.call.callId;
                                        m_ctx.outBoundCall = e.outbound;
                                    }
                                    else  // outbound? customer with presented number?  Anonymity? Not sure
                                    {
                                        m_ctx.incomingCli = null;
                                        m_ctx.incomingCallId = null;
                                        m_ctx.outBoundCall = false;
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                Log.Error(ex);
                Log.Error("Offending Json: " + msg);
                return false;
            }
        }

        /// <summary>
        /// Extracts the agent name from user data list based on user ID
        /// </summary>
        /// <param name="userData">List of user registration data</param>
        /// <param name="currentUserId">Current agent's user ID</param>
        /// <returns>Agent name or throws exception if not found</returns>
        private string GetAgentName(List<UserRegistrationData> userData, long currentUserId)
        {
            // Returns the name of the first entry whose id matches. With no match, it throws.
            for (int i = 0; i < userData.Count; i++)
            {
                if (userData[i].id == currentUserId)
                {
                    return userData[i].name;
                }
            }

            throw new Exception("Agent logged in not in user data information");
        }

        /// <summary>
        /// Accepts any address that WebRequest.Create can parse and has a handler for, without
        /// sending anything. Bad syntax gives UriFormatException and an unknown scheme gives
        /// NotSupportedException, and both return false.
        /// </summary>
        public static bool ValidateLogonAddress(string address)
        {
            try
            {
                HttpWebRequest WebReq;
                WebReq = (HttpWebRequest)WebRequest.Create(address);
            }
            catch (UriFormatException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }

            return true;
        }

        public static bool ValidateWebSocketAddress(string address)
        {
            if (address.Length == 0)
            {
                // no url set, means use endpointservice
                return true;
            }

            try
            {
                // Any string the Uri constructor accepts passes, whatever its scheme.
                Uri uri = new Uri(address);
            }
            catch (UriFormatException)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Serialises any object with Json.NET and sends it through SendJsonAsync, so sends are
        /// skipped when no socket is open. With outdialRequest set, it first clears
        /// m_outdialConnected, which a later successful outboundCall reply sets again.
        /// </summary>
        public async Task sendMessageAsync(object message, bool outdialRequest = false)
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(message);
            Log.Debug("Send h/b: " + json);
            if (outdialRequest)
            {
                this.m_outdialConnected = false;
            }
            // The send uses the current attempt's token. Between attempts there is none, and the
            // send finds no open socket and is skipped.
            await SendJsonAsync(json, m_cts?.Token ?? CancellationToken.None);
        }

        // ExitWrapup issue - we call the exitTimedStatus but we get back a resume callId when we do this
        // otherwise wrapup doesn't end
        public async Task ExitWrapup()
        {
            // Nothing is sent when no call id is known.
            if (m_ctx.incomingCallId != null)
            {
                DisconnectRequest msg = new DisconnectRequest();
                // Sends exitTimedStatus for the stored call, with request id 1.
                msg.type = "exitTimedStatus";
                // since we are ending wrapup for our callId the callId has not ended and actually becomes active again if it was wrapup
                // We must still make a call out or follow this up with a disconnectCall
                msg.callId = m_ctx.incomingCallId;
                msg.id = 1;

                await sendMessageAsync(msg);
            }
        }

        public async Task DisconnectCall()
        {
            // Asks the server to disconnect the stored call and sends nothing without a call id.
            // The stored call id is not cleared here; it changes only when an agentManagerEvent
            // arrives.
            if (m_ctx.incomingCallId != null)
            {
                DisconnectRequest msg = new DisconnectRequest();
                msg.type = "disconnectCall";
                msg.callId = m_ctx.incomingCallId;
                msg.id = 1;

                await sendMessageAsync(msg);
            }
        }

    }


}

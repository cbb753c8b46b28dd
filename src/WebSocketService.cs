/*
 * Keeps one WebSocket session to the contact-centre server alive and reports its state through the
 * connection status manager. ConnectWebSocket stores credentials and starts a connection loop plus
 * a watchdog, both tagged with a version number so that a newer start makes older loops exit. Each
 * loop pass logs on if needed, fetches connection details, opens the socket, sends a register
 * message and then runs receive, heartbeat and token-refresh loops until one ends. Failures are
 * counted against a limit and a time window, and giving up raises ResetLoginRequested.
 * Network-change events start a grace timer that cancels the session only if the network stays
 * down, while DisconnectAsync and Dispose cancel the tokens and close the socket.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Requests;
using ZalsaTor.Models.Responses;
using ZalsaTor.Models.Events;
using ZalsaTor.Services;
using ConConnect.Services;
using StringWrapper = ZalsaTor.Enums.StringWrapper;
using ContactCentreConnectionStatus = ZalsaTor.Services.ConnectionStatus.ContactCentreConnectionStatus;

namespace ZalsaTor
{
    public partial class WebSocketService : IWebSocketService, IDisposable
    {
        #region Private Properties
        /// <summary>
        /// Receive buffer of 1,048,576 bytes; ReceiveLoopAsync assembles each whole message in it
        /// and throws if a message fills it before its final frame arrives.
        /// </summary>
        private const int ReceiveBufferSize = 1048576;
        /// <summary>
        /// Delay between watchdog checks; a tick that takes more than 60000 ms instead of this is
        /// treated as a resume from suspend rather than a stall.
        /// </summary>
        private const int WatchdogPollMillis = 5000;

        private static readonly NLog.ILogger _logger = Logger.GenLogger;
        /// <summary>
        /// Message type strings from StringWrapper: the login type goes into the register message,
        /// the oat type into heartbeats and into matching heartbeat replies, and the type and
        /// res-type values are compared against incoming replies in HandleMessageAsync.
        /// </summary>
        private readonly string _registerRequestLoginType = StringWrapper.LoginType;
        private readonly string _registerRequestOatType = StringWrapper.OatType;
        private readonly string _registerRequestType = StringWrapper.Type;
        private readonly string _registerRequestResType = StringWrapper.ResType;

        // Serialises socket sends and the close handshake
        private readonly SemaphoreSlim _connectSendGate = new SemaphoreSlim(1, 1);
        // Prevents two connection starts from running at the same time
        private readonly SemaphoreSlim _connectStartGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Last known network state, written by the network event handlers and by
        /// CheckNetworkAvailable on other threads, hence volatile; it starts from the value read in
        /// the constructor.
        /// </summary>
        private volatile bool _isNetworkAvailable = true;
        // Connection loop version for which a re-login has already been requested
        private int _reconnectLoopVersion = -1;
        /// <summary>
        /// Cleared together by ResetDomainAttempts.
        /// </summary>
        private int _domainAttempts;
        private long _firstDomainFailureAtMs;
        // 1 once a message has been received since the last explicit disconnect
        private int _isConnected;
        /// <summary>
        /// Set to 0 at the start of each session and to 1 by MarkConnected on each received
        /// message; RunSessionAsync returns it as the session's success flag, so a session that
        /// never received anything counts as a failure.
        /// </summary>
        private int _receivedSinceConnect;
        /// <summary>
        /// Count compared with MaxConsecutiveFailures in RecordFailure; cleared by
        /// ResetFailureTracking when a message arrives or a new loop starts.
        /// </summary>
        private int _consecutiveFailures;
        /// <summary>
        /// Environment.TickCount64 of the last MarkProgress call; the watchdog compares it with its
        /// stall threshold. Zero means no progress has been recorded and disables the stall check.
        /// </summary>
        private long _lastProgressAtMs;
        /// <summary>
        /// Tick count when the current run of failures began, or 0 when no failure window is open.
        /// StartFailureWindow sets it with a compare-exchange only when it is 0, so later failures
        /// do not move it; RecordFailure gives up once ReconnectGiveUpMillis have passed since it.
        /// </summary>
        private long _failureWindowStartMs;
        /// <summary>
        /// Incremented for every new connection loop; each loop and watchdog captures its value and
        /// exits, or ignores its own requests, once the field has moved on.
        /// </summary>
        private int _connectionVersion;

        private WebSocketWrapper? _webSocket;
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Linked to the loop token and replaced on every loop pass; cancelling it ends only the
        /// current session, while cancelling _cts ends the whole loop.
        /// </summary>
        private CancellationTokenSource? _sessionCts;
        /// <summary>
        /// Tasks of the most recent loop and its watchdog; StartConnection waits up to 2000 ms for
        /// them before starting new ones.
        /// </summary>
        private Task? _connectionTask;
        private Task? _watchdogTask;
        /// <summary>
        /// Session token placed in register and heartbeat messages; a null value forces a logon on
        /// the next loop pass.
        /// </summary>
        private string? _token;
        /// <summary>
        /// Set by CloseWebSocketAsync so RunSessionAsync reports the end of the session as a
        /// requested close (status None) instead of a failure; cleared after that report and at
        /// each connection start.
        /// </summary>
        private bool _closeRequested;
        /// <summary>
        /// False sends the loop through GetConnectionDetailsAsync again; it is reset after every
        /// session.
        /// </summary>
        private bool _connectionDetailsReady;
        /// <summary>
        /// Time of the last heartbeat reply accepted by HandleMessageAsync; null until the first
        /// reply, and IsHeartbeatHealthy does not judge staleness while it is null.
        /// </summary>
        private DateTime? _lastHeartbeatResponse;

        /// <summary>
        /// Cleared by SendMessageInternalAsync when an outdial request is sent.
        /// </summary>
        public bool m_outdialConnected;
        /// <summary>
        /// When true the next loop pass logs on again; set after every session and every caught
        /// attempt failure, cleared at connection start.
        /// </summary>
        public bool m_tokenExpired;
        /// <summary>
        /// Checked after a session ends; when set, the loop clears it, requests a re-login and
        /// stops instead of reconnecting.
        /// </summary>
        public bool forceCancel;

        /// <summary>
        /// Pending network-loss grace timer, if any; guarded by _networkGraceLock so a new grace
        /// period cancels and replaces the previous one under the lock.
        /// </summary>
        private CancellationTokenSource? _networkGraceCts;
        private readonly object _networkGraceLock = new object();

        // --- Contact Method selection state (per-session) ---
        private readonly object _contactMethodLock = new();
        /// <summary>
        /// Contact method chosen for this session; cleared when a new connection is requested and
        /// on disconnect.
        /// </summary>
        private ContactMethodSelection? _contactMethodSelection;

        private DateTime _loginTime;
        private IConnectionStatusManager _connectionStatusManager;
        private IEndpointManager _endpointManager;
        private INHSComms _garradexComms;
        private IAuthenticationService _authenticationService;

        private string? _username;
        private string? _password;
        private string? _companyId;
        private bool _disposed;
        private readonly object _disposeLock = new object();

        /// <summary>
        /// Passed to the socket wrapper's ConnectAsync and cleared by DisposeResources.
        /// </summary>
        private HttpWebRequestResponseData? _logonExtendedResult;
        #endregion

        public event EventHandler? ResetLoginRequested; // Raised when the existing session should be torn down and re-login required

        /// <summary>
        /// Raised after we receive and parse a message from GARRADEX.
        /// Subscribers (e.g. App) can use this to update the UI Message.
        /// </summary>
        public event EventHandler<MessageReceivedEventArgs>? MessageReceived;

        /// <summary>
        /// Handler that is given a contact method response and returns a selection, or null.
        /// </summary>
        public event Func<ContactMethodResponse, Task<ContactMethodSelection?>?>? ContactMethodSelectionRequested;

        /// <summary>
        /// Reads the current network state and subscribes to both the .NET and the Windows network
        /// change events; Dispose unsubscribes both handlers.
        /// </summary>
        public WebSocketService(IConnectionStatusManager connectionManager, IEndpointManager endpointManager, INHSComms garradexComms, IAuthenticationService authenticationService)
        {
            _connectionStatusManager = connectionManager;
            _endpointManager = endpointManager;
            _garradexComms = garradexComms;
            _authenticationService = authenticationService;
            _isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            Windows.Networking.Connectivity.NetworkInformation.NetworkStatusChanged += OnNetworkStatusChanged;
        }

        public DateTime LoginTime => _loginTime;

        private void SetLoginTime(DateTime loginTime)
        {
            _loginTime = loginTime;
        }

        /// <summary>
        /// Runs at most once under _disposeLock: cancels the session and loop tokens before
        /// disposing the socket, token sources and gates. Each step has its own try so one failure
        /// does not skip the rest. Async work already running is not awaited here.
        /// </summary>
        public void Dispose()
        {
            lock (_disposeLock)
            {
                if (_disposed)
                {
                    _logger.Debug("WebSocketService already disposed");
                    return;
                }

                _logger.Debug("Disposing WebSocketService");
                try
                {
                    // Cancellation comes first so that loops waiting on these tokens wake up and
                    // unwind.
                    _sessionCts?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    _logger.Debug("Session token source already disposed");
                }
                try
                {
                    _cts?.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    _logger.Debug("Connection token source already disposed");
                }
                try
                {
                    _webSocket?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error disposing web socket");
                }
                try
                {
                    _sessionCts?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error disposing session token source");
                }
                try
                {
                    _cts?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error disposing connection token source");
                }
                try
                {
                    _connectSendGate?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error disposing send gate");
                }
                try
                {
                    _connectStartGate?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error disposing connect gate");
                }

                // The network events are static, so unhooking them stops them from keeping this
                // instance referenced and calling its handlers after disposal.
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                Windows.Networking.Connectivity.NetworkInformation.NetworkStatusChanged -= OnNetworkStatusChanged;
                // CancelNetworkGraceTimer expects the caller to hold _networkGraceLock.
                lock (_networkGraceLock)
                {
                    CancelNetworkGraceTimer();
                }

                _disposed = true;
                _logger.Debug("WebSocketService disposed");
            }
        }

        /// <summary>
        /// Clears any contact method chosen for an earlier session, keeps the credentials for the
        /// logon step and starts the loop; it returns before any connection is made, because
        /// StartConnection is async void.
        /// </summary>
        public void ConnectWebSocket(string username, string password, string companyId)
        {
            ClearSessionContactMethod("New connection requested");
            _username = username;
            _password = password;
            _companyId = companyId;
            StartConnection();
        }

        /// <summary>
        /// _connectStartGate is taken with a zero timeout, so a second call made while a start is
        /// in progress simply returns. If the current loop is running and its token is not
        /// cancelled, nothing changes; otherwise the old loop is cancelled, given up to 2000 ms to
        /// finish, per-connection state is reset and a new loop and watchdog are started with a
        /// fresh version number.
        /// </summary>
        private async void StartConnection()
        {
            _logger.Info("Starting web socket connection");
            if (_disposed)
            {
                _logger.Info("Service disposed; connection not started");
                return;
            }

            bool acquired = false;
            try
            {
                acquired = await _connectStartGate.WaitAsync(0).ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                _logger.Info("Connect gate disposed; connection not started");
                return;
            }

            if (!acquired)
            {
                _logger.Info("A connection start is already in progress");
                return;
            }

            try
            {
                Task? previousTask = _connectionTask;
                CancellationTokenSource? previousCts = _cts;
                // A live loop whose token is not cancelled is left alone, so repeated
                // ConnectWebSocket calls do not restart a running connection.
                if (previousTask != null && !previousTask.IsCompleted && previousCts != null && !previousCts.IsCancellationRequested)
                {
                    _logger.Info("Connection loop already running");
                    return;
                }

                // Reached when the old loop was cancelled, for example by DisconnectAsync or the
                // watchdog, but has not unwound yet.
                if (previousTask != null && !previousTask.IsCompleted)
                {
                    _logger.Warn("Previous connection loop still running after cancellation");
                }

                _logger.Info("Preparing new connection loop");
                if (_cts != null)
                {
                    _logger.Info("Cancelling previous connection");
                    try
                    {
                        _cts.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                        _logger.Debug("Previous connection token source already disposed");
                    }
                }

                if (_connectionTask != null)
                {
                    _logger.Info("Waiting for previous connection loop to finish");
                    try
                    {
                        Task watchdogTask = _watchdogTask ?? Task.CompletedTask;
                        // Waits for both old tasks but no longer than 2000 ms; Task.WhenAny does
                        // not throw for faulted tasks, so this only bounds the wait. Old loops
                        // still running exit on their own once they see the version change below.
                        await Task.WhenAny(Task.WhenAll(_connectionTask, watchdogTask), Task.Delay(2000)).ConfigureAwait(false);
                        if (!_connectionTask.IsCompleted)
                        {
                            _logger.Warn("Previous connection loop did not finish in time");
                        }
                        else
                        {
                            _logger.Info("Previous connection loop finished");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Error waiting for previous connection loop: " + ex.Message);
                    }
                }

                // A fresh start must not inherit a pending close flag, a stale heartbeat time, an
                // expired-token flag or a failure count from the previous loop. MarkProgress gives
                // the new watchdog a baseline so it does not measure from an old timestamp.
                _closeRequested = false;
                _lastHeartbeatResponse = null;
                m_tokenExpired = false;
                forceCancel = false;
                _connectionDetailsReady = false;
                ResetFailureTracking();
                MarkProgress("connection start");

                // The old source is disposed only when its loop has finished; otherwise it is left
                // alone while that loop still holds its token.
                if (previousTask == null || previousTask.IsCompleted)
                {
                    try
                    {
                        _cts?.Dispose();
                    }
                    catch (ObjectDisposedException)
                    {
                        _logger.Debug("Previous connection token source already disposed");
                    }
                }
                else
                {
                    _logger.Debug("Previous connection token source left for the running loop");
                }

                _cts = new CancellationTokenSource();
                _logger.Info("Starting connection loop and watchdog");
                // The new version is published before the tasks start, so any older loop or
                // watchdog that checks _connectionVersion sees it is superseded. Both new tasks
                // get the same token and version.
                int version = Interlocked.Increment(ref _connectionVersion);
                CancellationToken token = _cts.Token;
                _connectionTask = Task.Run(() => ConnectionLoopAsync(token, version));
                _watchdogTask = Task.Run(() => WatchdogAsync(token, version));
            }
            finally
            {
                // The gate is released on every path, including the early return for an already
                // running loop.
                try
                {
                    _connectStartGate?.Release();
                }
                catch (ObjectDisposedException)
                {
                    _logger.Debug("Connect gate disposed before release");
                }
                catch (SemaphoreFullException)
                {
                    _logger.Debug("Connect gate already released");
                }
            }
        }

        /// <summary>
        /// An identical method and number leave the stored object unchanged and skip the log line.
        /// </summary>
        public void SetSessionContactMethod(ContactMethod contactMethod, string contactNumber)
        {
            lock (_contactMethodLock)
            {
                if (_contactMethodSelection != null && _contactMethodSelection.ContactMethod == contactMethod && _contactMethodSelection.ContactNumber == contactNumber)
                {
                    return;
                }
                _contactMethodSelection = new ContactMethodSelection { ContactMethod = contactMethod, ContactNumber = contactNumber };
            }
            _logger.Info($"Session contact method set: {contactMethod}");
        }

        /// <summary>
        /// Returns the stored selection reference, or null if none; the lock keeps the read
        /// consistent with concurrent set and clear calls.
        /// </summary>
        private ContactMethodSelection? GetSessionContactMethod()
        {
            lock (_contactMethodLock)
            {
                return _contactMethodSelection;
            }
        }

        /// <summary>
        /// Does nothing and logs nothing when no selection is stored, so repeated clears stay
        /// quiet.
        /// </summary>
        private void ClearSessionContactMethod(string reason)
        {
            lock (_contactMethodLock)
            {
                if (_contactMethodSelection == null)
                {
                    return;
                }
                _contactMethodSelection = null;
            }
            _logger.Info("Session contact method cleared: " + reason);
        }

        /// <summary>
        /// Runs operation with a token that fires on the caller's token or after timeoutMs, and
        /// races it against a delay on the same linked token so the caller returns promptly even if
        /// the operation ignores cancellation. An abandoned operation keeps running and its fault
        /// is only logged. For example, with timeoutMs 5000 and an operation that never completes,
        /// TimeoutException is thrown after about 5 s; cancelling the caller's token instead gives
        /// OperationCanceledException.
        /// </summary>
        private static async Task<T> WithTimeoutAsync<T>(Func<CancellationToken, Task<T>> operation, int timeoutMs, CancellationToken token, string operationName)
        {
            using (CancellationTokenSource timeoutCts = new CancellationTokenSource(timeoutMs))
            using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token))
            {
                Task<T> operationTask = operation(linkedCts.Token);
                // This delay never finishes on its own; it completes only when the linked token is
                // cancelled, acting as the cancellation signal for WhenAny.
                Task cancellationTask = Task.Delay(Timeout.InfiniteTimeSpan, linkedCts.Token);
                try
                {
                    Task completed = await Task.WhenAny(operationTask, cancellationTask).ConfigureAwait(false);
                    if (completed != operationTask)
                    {
                        // Observes the abandoned task's exception so a later fault is logged
                        // instead of going unobserved.
                        operationTask.ContinueWith(t => _logger.Warn(t.Exception, operationName + " failed after it was abandoned"), TaskContinuationOptions.OnlyOnFaulted);
                        // The caller's token is checked first, so a caller cancellation that
                        // coincides with the timeout is reported as cancellation.
                        if (token.IsCancellationRequested)
                        {
                            throw new OperationCanceledException(operationName + " was cancelled", token);
                        }
                        throw new TimeoutException($"{operationName} timed out after {timeoutMs} ms");
                    }
                    return await operationTask.ConfigureAwait(false);
                }
                finally
                {
                    try
                    {
                        // Cancelling the timeout source on exit also cancels the linked token, so
                        // the infinite delay does not stay pending after the method returns.
                        timeoutCts.Cancel();
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug(operationName + " timeout cancel failed: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Closes and disposes any previous socket, creates a new wrapper and connects to the
        /// endpoint's WebSocket address plus AppSettings.WebSocketPath within LogonTimeoutMillis.
        /// Returns false after setting a TimedOut or Failed status for timeouts, bad URIs and
        /// connect errors, rethrows cancellation of the caller's token, and returns true once
        /// connected.
        /// </summary>
        private async Task<bool> EstablishWebSocketAsync(CancellationToken token)
        {
            Logger.StoreLog("Establishing web socket", LoggingEventFrom.CONTACT);
            if (_webSocket != null)
            {
                try
                {
                    // Only open or half-closed sockets get a close handshake, bounded to 2
                    // seconds; errors are logged and the old socket is disposed and cleared in
                    // every case so the new one can replace it.
                    if (_webSocket.State == WebSocketState.Open || _webSocket.State == WebSocketState.CloseReceived)
                    {
                        _logger.Debug("Closing existing web socket");
                        try
                        {
                            using (CancellationTokenSource closeCts = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
                            {
                                await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Reconnecting", closeCts.Token).ConfigureAwait(false);
                                _logger.Debug("Existing web socket closed");
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            _logger.Warn("Timed out closing existing web socket");
                        }
                        catch (WebSocketException ex)
                        {
                            _logger.Warn("Web socket error closing existing socket: " + ex.Message);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn("Error closing existing web socket: " + ex.Message);
                        }
                    }
                }
                finally
                {
                    _webSocket.Dispose();
                    _webSocket = null;
                }
            }

            _webSocket = new WebSocketWrapper();
            try
            {
                Logger.StoreLog("Connecting web socket", LoggingEventFrom.CONTACT);
                // A malformed address raises UriFormatException here and is reported as Failed by
                // the outer catch.
                Uri uri = new Uri(_endpointManager.GetWebSocketAddress() + AppSettings.WebSocketPath);
                _logger.Info($"Connecting {uri}");
                using (CancellationTokenSource timeoutCts = new CancellationTokenSource(TimeSpan.FromMilliseconds(AppSettings.LogonTimeoutMillis)))
                using (CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token))
                {
                    try
                    {
                        await _webSocket.ConnectAsync(uri, _logonExtendedResult, linkedCts.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (timeoutCts.IsCancellationRequested && !token.IsCancellationRequested)
                    {
                        _logger.Warn($"Timed out connecting web socket to {uri}");
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                        return false;
                    }
                    catch (OperationCanceledException)
                    {
                        // Caller cancellation propagates so the connection loop can tell it apart
                        // from an ordinary failure.
                        _logger.Debug("Web socket connect cancelled");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Failed connecting to {uri}: {ex}");
                        // No network, or a network-type exception anywhere in the inner-exception
                        // chain, is reported as TimedOut; any other error as Failed.
                        if (!CheckNetworkAvailable() || IsNetworkException(ex))
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                        }
                        else
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                        }
                        return false;
                    }
                }
            }
            catch (UriFormatException ex)
            {
                _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                _logger.Error(ex);
                return false;
            }
            catch (WebSocketException ex)
            {
                // Only network causes change the status here; other WebSocket errors leave it as
                // it was.
                _logger.Error(ex);
                if (!CheckNetworkAvailable() || IsNetworkException(ex))
                {
                    _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the register message carrying the current _token over the open socket.
        /// </summary>
        private async Task RegisterAsync(CancellationToken token)
        {
            await SendRawAsync(BuildRegisterMessage(), token);
        }

        /// <summary>
        /// Sends one UTF-8 text frame. It returns without sending when the token is cancelled, the
        /// service is disposed, the socket is not open, or the send gate cannot be taken within one
        /// heartbeat interval, so a skipped send shows only in the log. The gate keeps this send
        /// from interleaving with heartbeats and the close handshake, and is released in finally
        /// even if SendAsync throws.
        /// </summary>
        private async Task SendRawAsync(string message, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (_disposed)
            {
                _logger.Debug("Send skipped: service disposed");
                return;
            }
            if (_webSocket?.State != WebSocketState.Open)
            {
                _logger.Warn($"Send skipped: web socket state is {_webSocket?.State}");
                return;
            }

            _logger.Debug($"Sending message ({message.Length} characters)");
            ArraySegment<byte> buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
            TimeSpan timeout = TimeSpan.FromSeconds(AppSettings.HeartbeatIntervalSeconds);
            bool acquired = false;
            try
            {
                // WaitAsync throws OperationCanceledException if the token is cancelled while
                // waiting; that is not caught here and reaches the caller.
                acquired = await _connectSendGate.WaitAsync(timeout, token).ConfigureAwait(false);
            }
            catch (ObjectDisposedException)
            {
                _logger.Debug("Send gate disposed");
                return;
            }

            if (!acquired)
            {
                _logger.Warn("Timed out waiting to send message");
                return;
            }

            try
            {
                await _webSocket!.SendAsync(buffer, WebSocketMessageType.Text, true, token).ConfigureAwait(false);
            }
            finally
            {
                try
                {
                    _connectSendGate?.Release();
                }
                catch (ObjectDisposedException)
                {
                    _logger.Debug("Send gate disposed before release");
                }
                catch (SemaphoreFullException)
                {
                    _logger.Debug("Send gate already released");
                }
            }
        }

        /// <summary>
        /// Records the current tick count as the latest sign of life; the watchdog treats a gap
        /// longer than its stall threshold since this value as a hung connection.
        /// </summary>
        private void MarkProgress(string stage)
        {
            Volatile.Write(ref _lastProgressAtMs, Environment.TickCount64);
            _logger.Debug("Progress: " + stage);
        }

        /// <summary>
        /// Marks the current loop version as having requested a re-login, so ConnectionLoopAsync
        /// does not raise a second request for the same loop when it ends, then raises
        /// ResetLoginRequested synchronously on the calling thread.
        /// </summary>
        private void RaiseResetLogin(string reason)
        {
            _logger.Warn("Requesting re-login: " + reason);
            Logger.StoreLog("Re-login requested: " + reason, LoggingEventFrom.CONTACT);
            Volatile.Write(ref _reconnectLoopVersion, Volatile.Read(ref _connectionVersion));
            ResetLoginRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// True while version belongs to the most recently started loop.
        /// </summary>
        private bool IsCurrentVersion(int version)
        {
            return Volatile.Read(ref _connectionVersion) == version;
        }

        /// <summary>
        /// Lets a superseded loop or watchdog finish quietly: only the current version may ask for
        /// a re-login.
        /// </summary>
        private void RaiseResetLoginIfCurrent(string reason, int version)
        {
            if (!IsCurrentVersion(version))
            {
                _logger.Info($"Ignoring re-login request from stale loop {version} ({reason})");
                return;
            }
            RaiseResetLogin(reason);
        }

        /// <summary>
        /// The stall threshold is the larger of WatchdogStallSeconds and the longest initialise,
        /// login or contact-selection timeout plus 30000 ms, so a slow legitimate operation is not
        /// mistaken for a stall. For example, timeouts of 20000, 60000 and 45000 ms with
        /// WatchdogStallSeconds 60 give a minimum of 90000 ms, and the threshold becomes 90000 ms.
        /// Every 5 s it exits if superseded, treats a long tick as a resume, and on a stall
        /// requests a re-login and cancels the loop.
        /// </summary>
        private async Task WatchdogAsync(CancellationToken token, int version)
        {
            ISettingsProvider settings = _endpointManager.SettingsProvider;
            int longestOperationMs = Math.Max(settings.GarradexInitialiseTimeoutMillis, Math.Max(settings.LoginWatchdogMillis, settings.ContactMethodSelectionTimeoutMillis));
            long minimumStallMs = longestOperationMs + 30000L;
            long configuredStallMs = settings.WatchdogStallSeconds * 1000L;
            long stallThresholdMs = Math.Max(configuredStallMs, minimumStallMs);
            if (configuredStallMs < minimumStallMs)
            {
                _logger.Info($"Watchdog stall threshold {configuredStallMs} ms raised to {minimumStallMs} ms " +
                             $"to cover the longest operation timeout ({longestOperationMs} ms)");
            }

            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Measured around the delay so that time spent suspended shows up as an
                    // oversized tick.
                    long tickStart = Environment.TickCount64;
                    await Task.Delay(WatchdogPollMillis, token).ConfigureAwait(false);
                    long elapsed = Environment.TickCount64 - tickStart;

                    if (Volatile.Read(ref _connectionVersion) != version)
                    {
                        _logger.Debug($"Watchdog for loop {version} superseded; exiting");
                        return;
                    }

                    // A tick over 60 s means the machine was asleep; progress and the failure
                    // window are reset so the sleep is not counted as a stall or as reconnect
                    // time.
                    if (elapsed > 60000L)
                    {
                        _logger.Warn($"Watchdog tick took {elapsed} ms (expected {WatchdogPollMillis} ms); " +
                                     "system was probably suspended, resetting progress tracking");
                        MarkProgress("resume from suspend");
                        Volatile.Write(ref _failureWindowStartMs, 0L);
                    }
                    else
                    {
                        long lastProgress = Volatile.Read(ref _lastProgressAtMs);
                        // Zero means no progress has been recorded, so no stall is judged.
                        if (lastProgress != 0L)
                        {
                            long sinceProgress = Environment.TickCount64 - lastProgress;
                            if (sinceProgress >= stallThresholdMs)
                            {
                                _logger.Error($"No connection progress for {sinceProgress} ms " +
                                              $"(threshold {stallThresholdMs} ms); " +
                                              "cancelling the connection loop");
                                Logger.StoreLog($"Connection stalled for {sinceProgress} ms", LoggingEventFrom.CONTACT);
                                // The re-login request is raised only if this watchdog still
                                // belongs to the current loop; the loop is then cancelled through
                                // _cts and the watchdog exits.
                                RaiseResetLoginIfCurrent($"Stalled for {sinceProgress} ms", version);
                                try
                                {
                                    _cts?.Cancel();
                                }
                                catch (ObjectDisposedException)
                                {
                                    _logger.Debug("Connection token source already disposed");
                                }
                                return;
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Watchdog cancelled");
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Watchdog failed");
            }
        }

        /// <summary>
        /// True once ReconnectGiveUpMillis have elapsed since the failure window opened; false
        /// while no window is open.
        /// </summary>
        private bool IsFailureWindowExpired()
        {
            long start = Volatile.Read(ref _failureWindowStartMs);
            if (start == 0L)
            {
                return false;
            }
            return Environment.TickCount64 - start >= _endpointManager.SettingsProvider.ReconnectGiveUpMillis;
        }

        /// <summary>
        /// While no message has arrived since the last disconnect (_isConnected is 0), a failed
        /// attempt is not retried: the version is marked as handled, so the loop ends without
        /// requesting a re-login and the status already set stays visible. After a connection has
        /// been established the normal retry path applies.
        /// </summary>
        private bool ShouldAbortInitialAttempt(int version, string stage)
        {
            if (Volatile.Read(ref _isConnected) == 1)
            {
                return false;
            }
            _logger.Info($"Initial connection failed at {stage}; " +
                         "not retrying because no connection was established yet");
            Volatile.Write(ref _reconnectLoopVersion, version);
            return true;
        }

        /// <summary>
        /// Counts one failure, opens the failure window if needed, and returns true when the caller
        /// should give up: at MaxConsecutiveFailures failures or once the window has run for
        /// ReconnectGiveUpMillis. For example, with a maximum of 5 the fifth call in a row returns
        /// true; the count restarts only when ResetFailureTracking runs.
        /// </summary>
        private bool RecordFailure(string stage)
        {
            int failures = Interlocked.Increment(ref _consecutiveFailures);
            StartFailureWindow();
            int maxFailures = _endpointManager.SettingsProvider.MaxConsecutiveFailures;
            _logger.Warn($"Connection failure at {stage}: {failures} of {maxFailures}");
            if (failures >= maxFailures)
            {
                _logger.Warn($"Reached {maxFailures} consecutive failures at {stage}; giving up");
                return true;
            }
            if (IsFailureWindowExpired())
            {
                _logger.Warn($"Could not reconnect within {_endpointManager.SettingsProvider.ReconnectGiveUpMillis} ms at {stage}; giving up");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The compare-exchange opens the window only if none is open, so only the first caller
        /// logs and shows the reconnecting notification, and that notification appears only once a
        /// connection had been established.
        /// </summary>
        private void StartFailureWindow()
        {
            if (Interlocked.CompareExchange(ref _failureWindowStartMs, Environment.TickCount64, 0L) == 0L)
            {
                _logger.Info($"Reconnecting; will give up after {_endpointManager.SettingsProvider.ReconnectGiveUpMillis} ms");
                if (Volatile.Read(ref _isConnected) == 1)
                {
                    TrayNotificationService.ShowReconnectingNotification();
                }
            }
        }

        /// <summary>
        /// Milliseconds left in the failure window, int.MaxValue when none is open, and never less
        /// than 1000. For example, with ReconnectGiveUpMillis 120000 and a window opened 119500 ms
        /// ago, 500 remain and 1000 is returned.
        /// </summary>
        private int GetRemainingFailureWindowMs()
        {
            long start = Volatile.Read(ref _failureWindowStartMs);
            if (start == 0L)
            {
                return int.MaxValue;
            }
            long remaining = _endpointManager.SettingsProvider.ReconnectGiveUpMillis - (Environment.TickCount64 - start);
            if (remaining <= 1000L)
            {
                return 1000;
            }
            return (int)remaining;
        }

        /// <summary>
        /// Clears the domain failure time and the attempt count together.
        /// </summary>
        private void ResetDomainAttempts()
        {
            Volatile.Write(ref _firstDomainFailureAtMs, 0L);
            Interlocked.Exchange(ref _domainAttempts, 0);
        }

        /// <summary>
        /// Called for every received message. It records progress and a received message for this
        /// session; the first message after a disconnect marks the service connected, and if a
        /// failure window was open it shows the restored notification and clears failure tracking.
        /// The early return covers the common case of an established connection with no open
        /// window.
        /// </summary>
        private void MarkConnected()
        {
            MarkProgress("message received");
            Volatile.Write(ref _receivedSinceConnect, 1);
            if (Volatile.Read(ref _isConnected) == 1 && Volatile.Read(ref _failureWindowStartMs) == 0L)
            {
                return;
            }
            if (Volatile.Read(ref _isConnected) != 1)
            {
                Volatile.Write(ref _isConnected, 1);
                _logger.Info("Connection established");
            }
            // A fresh connect with no failure window open is not a restore.
            if (Volatile.Read(ref _failureWindowStartMs) != 0L)
                TrayNotificationService.NotifyConnectionRestored();
            // Clearing here means a single received message resets the consecutive failure count
            // and closes the window.
            ResetFailureTracking();
        }

        /// <summary>
        /// Zeroes the failure count and closes the failure window; used at connection start and
        /// when a message arrives.
        /// </summary>
        private void ResetFailureTracking()
        {
            Interlocked.Exchange(ref _consecutiveFailures, 0);
            Volatile.Write(ref _failureWindowStartMs, 0L);
        }

        /// <summary>
        /// One loop per version. Each pass checks the version, records progress, checks the
        /// network, creates a session token linked to the loop token, logs on if needed, fetches
        /// connection details if needed, runs the session, then waits ConnectRetryTimeSeconds and
        /// repeats. Every failure path goes through ShouldAbortInitialAttempt or RecordFailure to
        /// choose between retrying and ending.
        /// </summary>
        private async Task ConnectionLoopAsync(CancellationToken token, int version)
        {
            bool firstAttempt = true;
            TimeSpan retryDelay = TimeSpan.FromSeconds(_endpointManager.SettingsProvider.ConnectRetryTimeSeconds);
            while (!token.IsCancellationRequested)
            {
                if (Volatile.Read(ref _connectionVersion) != version)
                {
                    _logger.Info($"Connection loop {version} superseded; exiting");
                    return;
                }

                MarkProgress("connection attempt");
                // The first pass does not open the failure window; later passes do, so reconnect
                // time is counted from the first retry.
                if (!firstAttempt)
                {
                    StartFailureWindow();
                }

                _logger.Info($"Connection attempt (first attempt: {firstAttempt})");

                // Without network nothing else is tried: the status becomes TimedOut, then the
                // loop stops on an initial attempt, stops after too many failures, or waits and
                // retries.
                if (!CheckNetworkAvailable())
                {
                    _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                    if (ShouldAbortInitialAttempt(version, "network"))
                    {
                        break;
                    }
                    if (RecordFailure("network"))
                    {
                        RaiseResetLoginIfCurrent("Network unavailable", version);
                        break;
                    }
                    await Task.Delay(retryDelay, token).ConfigureAwait(false);
                    continue;
                }

                _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Connecting);
                // The previous session source is disposed before being replaced; each pass gets
                // its own source so a session can be cancelled without cancelling the loop.
                _sessionCts?.Dispose();
                CancellationTokenSource sessionCts = CancellationTokenSource.CreateLinkedTokenSource(token);
                _sessionCts = sessionCts;
                try
                {
                    // A logon is needed on the first pass, when there is no token, or after a
                    // session or failure has set m_tokenExpired; otherwise the stored token is
                    // reused.
                    bool needsLogon = firstAttempt || _token == null || m_tokenExpired;
                    LogonResult logonResult = default;
                    if (needsLogon)
                    {
                        logonResult = await LogonAsync(_sessionCts.Token).ConfigureAwait(false);
                        MarkProgress("logon");
                    }

                    // TimedOut, Refused and NoValidDomain get their own statuses; anything else is
                    // Failed with the HTTP status code recorded.
                    if (needsLogon && !logonResult.Success)
                    {
                        if (logonResult.TimedOut)
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                        }
                        else if (logonResult.Refused)
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Refused);
                        }
                        else if (logonResult.NoValidDomain)
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.NoValidDomain);
                        }
                        else
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                            _connectionStatusManager.HttpStatusCode = logonResult.StatusCode;
                        }

                        // A fatal logon failure or a cancelled loop ends the loop at once. Refused
                        // and no-valid-domain results, or a cancelled loop, only mark the version
                        // as handled, so the loop ends without a re-login request and the status
                        // stays; other fatal failures request a re-login.
                        if (logonResult.Fatal || token.IsCancellationRequested)
                        {
                            if (!token.IsCancellationRequested && !logonResult.Refused && !logonResult.NoValidDomain)
                            {
                                RaiseResetLoginIfCurrent("Logon failed", version);
                            }
                            else
                            {
                                Volatile.Write(ref _reconnectLoopVersion, version);
                            }
                            break;
                        }

                        // Non-fatal logon failures are retried only after a connection has been
                        // established.
                        if (ShouldAbortInitialAttempt(version, "logon"))
                        {
                            break;
                        }
                        if (RecordFailure("logon"))
                        {
                            RaiseResetLoginIfCurrent("Logon kept failing", version);
                            break;
                        }
                        await Task.Delay(retryDelay, token).ConfigureAwait(false);
                        continue;
                    }

                    // Details are fetched again on every pass after a session, because
                    // _connectionDetailsReady is cleared after each session. This step does not
                    // consult ShouldAbortInitialAttempt, so details failures are retried even
                    // before a first connection.
                    if (!_connectionDetailsReady)
                    {
                        var (detailsObtained, _, detailsTimedOut) = await GetConnectionDetailsAsync(_sessionCts.Token).ConfigureAwait(false);
                        MarkProgress("connection details");
                        if (!detailsObtained)
                        {
                            if (detailsTimedOut)
                            {
                                _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                            }
                            else
                            {
                                _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.CouldNotObtainConnectionDetails);
                            }

                            if (token.IsCancellationRequested)
                            {
                                break;
                            }
                            if (RecordFailure("connection details"))
                            {
                                RaiseResetLoginIfCurrent("Could not obtain connection details", version);
                                break;
                            }
                            await Task.Delay(retryDelay, token).ConfigureAwait(false);
                            continue;
                        }
                    }

                    // From here on, passes count as retries for the logon decision.
                    firstAttempt = false;
                    bool sessionOk = false;
                    try
                    {
                        if (_sessionCts != null)
                        {
                            // RunSessionAsync returns true only if a message arrived during the
                            // session; a cancelled session token with the loop still running
                            // counts as an ordinary failed session.
                            sessionOk = await RunSessionAsync(_sessionCts.Token).ConfigureAwait(false);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        sessionOk = false;
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn($"Session failed: {ex}");
                        sessionOk = false;
                    }

                    // Checked after the session so a session ended on purpose stops the loop
                    // instead of reconnecting.
                    if (forceCancel)
                    {
                        _logger.Info($"Force cancel requested: {forceCancel}");
                        forceCancel = false;
                        RaiseResetLoginIfCurrent("Force cancel", version);
                        break;
                    }

                    // After every session the token is treated as expired and the connection
                    // details as stale, so the next pass logs on and fetches details again.
                    m_tokenExpired = true;
                    _connectionDetailsReady = false;
                    // A session that received nothing counts as a failure; one that did receive
                    // messages reconnects without counting one, since MarkConnected already reset
                    // the counters.
                    if (!sessionOk)
                    {
                        Logger.StoreLog("Session ended without a connection", LoggingEventFrom.CONTACT);
                        if (RecordFailure("session"))
                        {
                            RaiseResetLoginIfCurrent("Session kept failing", version);
                            break;
                        }
                    }
                    else
                    {
                        Logger.StoreLog("Session ended; reconnecting", LoggingEventFrom.CONTACT);
                        _logger.Info("Session ended; reconnecting");
                    }

                    if (token.IsCancellationRequested)
                    {
                        _logger.Debug("Connection loop cancelled after session");
                        break;
                    }
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    _logger.Debug("Connection loop cancelled");
                    break;
                }
                catch (OperationCanceledException)
                {
                    _logger.Info("Connection attempt timed out");
                    m_tokenExpired = true;
                    _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                    if (RecordFailure("attempt timeout"))
                    {
                        RaiseResetLoginIfCurrent("Connection attempts timed out", version);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Connection attempt failed: " + ex.Message);
                    m_tokenExpired = true;
                    _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                    if (RecordFailure("attempt error"))
                    {
                        RaiseResetLoginIfCurrent("Connection attempts failed", version);
                        break;
                    }
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                }
                finally
                {
                    // The shared field is cleared only if it still holds this pass's source, so a
                    // newer source set elsewhere is kept; this pass's source is disposed either
                    // way.
                    string message = Interlocked.CompareExchange(ref _sessionCts, null, sessionCts) == sessionCts
                        ? "Session token source cleared"
                        : "Session token source already replaced";
                    _logger.Debug(message);
                    sessionCts.Dispose();
                }

                // Pause between passes; cancellation during the pause ends the loop.
                try
                {
                    await Task.Delay(retryDelay, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }

            // A loop that stopped without being cancelled, whose version has not already requested
            // or declined a re-login and is still current, requests a re-login so the owner can
            // recover.
            if (!token.IsCancellationRequested && Volatile.Read(ref _reconnectLoopVersion) != version && Volatile.Read(ref _connectionVersion) == version)
            {
                RaiseResetLoginIfCurrent("Connection loop ended", version);
            }
        }

        /// <summary>
        /// Opens the socket, registers, then runs the receive, heartbeat and token-refresh loops on
        /// the session token until the first of them ends, and awaits all three. The reported
        /// status depends on why it ended: a requested close gives None, a server close Failed, and
        /// faults TimedOut or Failed. The socket is closed afterwards if still open, and the result
        /// is whether any message arrived.
        /// </summary>
        private async Task<bool> RunSessionAsync(CancellationToken token)
        {
            Volatile.Write(ref _receivedSinceConnect, 0);
            _lastHeartbeatResponse = null;
            CancellationTokenSource? sessionCts = _sessionCts;
            _logger.Debug($"Session starting (cancelled: {token.IsCancellationRequested}, session source: {sessionCts != null}, session cancelled: {sessionCts?.IsCancellationRequested})");

            bool connected = await EstablishWebSocketAsync(token).ConfigureAwait(false);
            _logger.Debug($"Web socket connected: {connected} (cancelled: {token.IsCancellationRequested})");
            if (!connected)
            {
                return false;
            }

            try
            {
                try
                {
                    _logger.Debug($"Registering (session cancelled: {sessionCts?.IsCancellationRequested})");
                    await RegisterAsync(sessionCts!.Token).ConfigureAwait(false);

                    // The status becomes Connected once RegisterAsync returns, before any reply
                    // from the server.
                    _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Connected);
                    MarkProgress("registered");
                    try
                    {
                        _logger.Debug($"Starting receive, heartbeat and refresh loops (cancelled: {token.IsCancellationRequested})");
                    }
                    catch (ObjectDisposedException)
                    {
                        _logger.Warn("Token source disposed while starting loops");
                    }

                    Task<bool> receiveTask = ReceiveLoopAsync(token);
                    Task heartbeatTask = HeartbeatLoopAsync(token);
                    Task refreshTask = TokenRefreshLoopAsync(token);
                    // WhenAny returns the first finished task without throwing, whether it
                    // completed, faulted or was cancelled.
                    Task completed = await Task.WhenAny(receiveTask, heartbeatTask, refreshTask).ConfigureAwait(false);
                    string completedName = DescribeTask(completed, receiveTask, heartbeatTask, refreshTask);
                    _logger.Debug($"First loop to finish: {completedName} (status {completed.Status}, faulted {completed.IsFaulted})");

                    // Only a fault, or the receive loop finishing normally, cancels the session
                    // here; a heartbeat or refresh loop that returns because the socket is not
                    // open leaves the others running until they end.
                    if (completed.IsFaulted)
                    {
                        sessionCts.Cancel();
                    }
                    else if (completed == receiveTask && receiveTask.Status == TaskStatus.RanToCompletion)
                    {
                        sessionCts.Cancel();
                    }

                    try
                    {
                        // Loops ended by cancellation surface as OperationCanceledException and
                        // are swallowed; if a loop faulted, the await rethrows one of its
                        // exceptions into the catch blocks below.
                        await Task.WhenAll(receiveTask, heartbeatTask, refreshTask).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }

                    if (_closeRequested)
                    {
                        Logger.StoreLog("Web socket closed on request", LoggingEventFrom.CONTACT);
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
                        _closeRequested = false;
                    }
                    else if (receiveTask.Status == TaskStatus.RanToCompletion && receiveTask.Result)
                    {
                        Logger.StoreLog("Web socket closed by server", LoggingEventFrom.CONTACT);
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                    }
                    else if (receiveTask.IsFaulted || heartbeatTask.IsFaulted || refreshTask.IsFaulted)
                    {
                        // Exception is null for the loops that did not fault, and AggregateException
                        // refuses null entries, so only the faulted loops are collected.
                        AggregateException errors = new AggregateException(new[] { receiveTask.Exception, heartbeatTask.Exception, refreshTask.Exception }.OfType<Exception>()).Flatten();
                        // IsReportableException selects which collected errors are logged; each
                        // kind is logged under its own message.
                        foreach (Exception ex in errors.InnerExceptions.Where(IsReportableException))
                        {
                            switch (ex)
                            {
                                case WebSocketException webSocketException:
                                    _logger.Warn(webSocketException, "Web socket error in session");
                                    Logger.StoreLog($"Web socket error in session: {webSocketException}", LoggingEventFrom.CONTACT);
                                    break;
                                case TimeoutException timeoutException:
                                    _logger.Warn(timeoutException, "Timeout in session");
                                    Logger.StoreLog("Timeout in session: " + timeoutException.Message, LoggingEventFrom.CONTACT);
                                    break;
                                case TaskCanceledException canceledException:
                                    _logger.Warn(canceledException, $"Task cancelled in session: {canceledException.Task?.Id}");
                                    Logger.StoreLog($"Task cancelled in session: {canceledException.Task?.Id}", LoggingEventFrom.CONTACT);
                                    break;
                                default:
                                    _logger.Warn(ex, "Error in session");
                                    Logger.StoreLog("Error in session: " + ex?.ToString(), LoggingEventFrom.CONTACT);
                                    break;
                            }
                        }

                        // Any timeout or network-type error, or no network at all, is reported as
                        // TimedOut; other errors as Failed.
                        if (errors.InnerExceptions.Any(IsTimeoutOrNetworkException) || !CheckNetworkAvailable())
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                        }
                        else
                        {
                            _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                        }
                    }
                }
                catch (WebSocketException ex)
                {
                    _logger.Warn(ex, "Web socket error during session");
                    Logger.StoreLog($"Web socket error: {ex}", LoggingEventFrom.CONTACT);
                    if (!CheckNetworkAvailable() || IsNetworkException(ex))
                    {
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                    }
                    else
                    {
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error during session");
                    Logger.StoreLog("Error during session: " + ex?.ToString(), LoggingEventFrom.CONTACT);
                    if (!CheckNetworkAvailable() || IsNetworkException(ex!))
                    {
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                    }
                    else
                    {
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.Failed);
                    }
                }
            }
            finally
            {
                try
                {
                    // The close uses CancellationToken.None, so it is not cut short by the session
                    // token that is usually already cancelled here.
                    if (_webSocket != null && _webSocket.State == WebSocketState.Open)
                    {
                        _logger.Debug($"Closing web socket after session (close requested: {_closeRequested})");
                        await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Session ended", CancellationToken.None).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn("Error closing web socket after session", ex);
                }
            }

            // Success means at least one message arrived in this session, not that it ended
            // cleanly.
            return Volatile.Read(ref _receivedSinceConnect) == 1;
        }

        /// <summary>
        /// Names the loop that finished first, for the log.
        /// </summary>
        private string DescribeTask(Task completed, Task receiveTask, Task heartbeatTask, Task refreshTask)
        {
            if (completed == receiveTask)
            {
                return "receive";
            }
            if (completed == heartbeatTask)
            {
                return "heartbeat";
            }
            if (completed == refreshTask)
            {
                return "refresh";
            }
            return "unknown";
        }

        /// <summary>
        /// WebException statuses counted as network problems when choosing between TimedOut and
        /// Failed.
        /// </summary>
        private static bool IsTransientStatus(WebExceptionStatus status)
        {
            return status == WebExceptionStatus.Timeout
                || status == WebExceptionStatus.ConnectFailure
                || status == WebExceptionStatus.ConnectionClosed
                || status == WebExceptionStatus.NameResolutionFailure
                || status == WebExceptionStatus.ProxyNameResolutionFailure
                || status == WebExceptionStatus.ReceiveFailure
                || status == WebExceptionStatus.SendFailure
                || status == WebExceptionStatus.KeepAliveFailure;
        }

        /// <summary>
        /// Walks the InnerException chain, so a network cause wrapped in another exception is still
        /// found.
        /// </summary>
        private bool IsNetworkException(Exception exception)
        {
            for (Exception? current = exception; current != null; current = current.InnerException)
            {
                if (current is TimeoutException || current is IOException || current is SocketException)
                {
                    return true;
                }
                if (current is WebException webException && IsTransientStatus(webException.Status))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Refreshes the cached flag from NetworkInterface; if the check throws, the last known
        /// value is returned.
        /// </summary>
        private bool CheckNetworkAvailable()
        {
            try
            {
                _isNetworkAvailable = NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception ex)
            {
                _logger.Debug("Network availability check failed: " + ex.Message);
            }
            return _isNetworkAvailable;
        }

        /// <summary>
        /// A loss starts a grace period instead of dropping the session at once; an available
        /// report sets the flag and cancels any pending grace period.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            if (!e.IsAvailable)
            {
                StartNetworkLossGrace("NetworkAvailabilityChanged", CheckNetworkAvailable);
                return;
            }
            _isNetworkAvailable = true;
            CancelNetworkLossGrace("NetworkAvailabilityChanged");
        }

        /// <summary>
        /// Active means a loop task exists and has not finished, and its token has not been
        /// cancelled.
        /// </summary>
        private bool IsConnectionActive()
        {
            CancellationTokenSource? cts = _cts;
            Task? connectionTask = _connectionTask;
            if (cts == null || connectionTask == null || connectionTask.IsCompleted)
            {
                return false;
            }
            try
            {
                return !cts.IsCancellationRequested;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits NetworkLossGraceMillis, then cancels the session only if the network is still
        /// down, the loop current at the start is still current and active, and the session source
        /// is the one captured at the start. A newer loss report cancels the pending grace period
        /// and starts another. Cancelling the session rather than the loop lets the connection loop
        /// retry.
        /// </summary>
        private void StartNetworkLossGrace(string source, Func<bool> isRestored)
        {
            if (_disposed)
            {
                return;
            }
            if (!IsConnectionActive())
            {
                _logger.Debug("Network loss reported by " + source + " while not connected; ignoring");
                return;
            }

            int graceMillis = _endpointManager.SettingsProvider.NetworkLossGraceMillis;
            // Captured now so that a session created during the grace period is not cancelled for
            // a loss that hit its predecessor.
            CancellationTokenSource? sessionCts = _sessionCts;
            int version = Volatile.Read(ref _connectionVersion);
            CancellationToken graceToken;
            lock (_networkGraceLock)
            {
                CancelNetworkGraceTimer();
                _networkGraceCts = new CancellationTokenSource();
                graceToken = _networkGraceCts.Token;
            }

            _logger.Info($"{source}: network lost, waiting {graceMillis} ms before dropping the session");
            Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(graceMillis, graceToken).ConfigureAwait(false);
                    // isRestored is the check matching the event source: NetworkInterface
                    // availability or Windows internet connectivity.
                    if (isRestored())
                    {
                        _logger.Info($"Network came back within {graceMillis} ms ({source}); " +
                                     "keeping the session");
                        return;
                    }
                    if (_disposed || !IsCurrentVersion(version) || !IsConnectionActive())
                    {
                        _logger.Debug("Network grace from " + source + " no longer applies");
                        return;
                    }

                    _logger.Warn($"Network still unavailable after {graceMillis} ms ({source}); " +
                                 "dropping the session");
                    // TimedOut is reported before the session check, so it is set even when the
                    // captured session has since been replaced.
                    _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                    CancellationTokenSource? currentCts = _sessionCts;
                    if (sessionCts == null || sessionCts != currentCts)
                    {
                        _logger.Info("Session changed since network loss from " + source + "; not cancelling");
                        return;
                    }
                    try
                    {
                        sessionCts.Cancel();
                    }
                    catch (ObjectDisposedException)
                    {
                        _logger.Debug("Session token source already disposed");
                    }
                }
                catch (OperationCanceledException)
                {
                    _logger.Debug("Network grace from " + source + " cancelled");
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Network grace handling failed");
                }
            });
        }

        /// <summary>
        /// Logs only if a grace period was actually pending.
        /// </summary>
        private void CancelNetworkLossGrace(string source)
        {
            bool wasPending;
            lock (_networkGraceLock)
            {
                wasPending = _networkGraceCts != null;
                CancelNetworkGraceTimer();
            }
            if (wasPending)
            {
                _logger.Info(source + ": network restored, grace period cancelled");
            }
        }

        /// <summary>
        /// Caller must hold _networkGraceLock. Cancelling the pending source wakes the grace task's
        /// delay with OperationCanceledException.
        /// </summary>
        private void CancelNetworkGraceTimer()
        {
            if (_networkGraceCts == null)
            {
                return;
            }
            try
            {
                _networkGraceCts.Cancel();
                _networkGraceCts.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
            _networkGraceCts = null;
        }

        /// <summary>
        /// True only when the Windows internet profile reports full internet access; a failed check
        /// counts as no access.
        /// </summary>
        private static bool HasInternetAccess()
        {
            try
            {
                ConnectionProfile? profile = Windows.Networking.Connectivity.NetworkInformation.GetInternetConnectionProfile();
                return profile != null && profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
            }
            catch (Exception ex)
            {
                _logger.Debug("Internet access check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only a change relative to the cached flag is acted on; any connectivity level below
        /// InternetAccess, such as local-only access, counts as lost.
        /// </summary>
        private void OnNetworkStatusChanged(object sender)
        {
            ConnectionProfile? profile = Windows.Networking.Connectivity.NetworkInformation.GetInternetConnectionProfile();
            bool hasInternet = profile != null && profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
            if (_isNetworkAvailable == hasInternet)
            {
                return;
            }
            _isNetworkAvailable = hasInternet;
            if (!hasInternet)
            {
                StartNetworkLossGrace("NetworkStatusChanged", HasInternetAccess);
                return;
            }
            _logger.Info("Internet access restored");
            CancelNetworkLossGrace("NetworkStatusChanged");
        }

        /// <summary>
        /// Unhealthy when the network is down or the last heartbeat reply is older than two
        /// heartbeat intervals; for example, with a 30 s interval a reply last seen 61 s ago fails.
        /// Before any reply arrives, only the network is checked.
        /// </summary>
        private bool IsHeartbeatHealthy()
        {
            if (!CheckNetworkAvailable())
            {
                _logger.Warn("Heartbeat check: network unavailable");
                return false;
            }
            if (_lastHeartbeatResponse.HasValue && DateTime.Now - _lastHeartbeatResponse.Value > TimeSpan.FromSeconds(AppSettings.HeartbeatIntervalSeconds * 2))
            {
                _logger.Warn("Heartbeat check: no heartbeat response received in time");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every heartbeat interval it stops quietly if the socket is not open, ends the session
        /// with TimeoutException if heartbeats are unhealthy, and otherwise sends a heartbeat under
        /// the send gate. Exceptions are logged and rethrown so RunSessionAsync can see how the
        /// loop ended.
        /// </summary>
        private async Task HeartbeatLoopAsync(CancellationToken token)
        {
            try
            {
                TimeSpan interval = TimeSpan.FromSeconds(AppSettings.HeartbeatIntervalSeconds);
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(interval, token).ConfigureAwait(false);
                    if (_webSocket?.State != WebSocketState.Open)
                    {
                        _logger.Warn($"Heartbeat stopped: web socket state {_webSocket?.State}");
                        return;
                    }
                    if (!IsHeartbeatHealthy())
                    {
                        _logger.Warn("Heartbeat unhealthy; ending session");
                        _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.TimedOut);
                        // Throwing faults this task, which makes RunSessionAsync cancel the
                        // session.
                        throw new TimeoutException("Heartbeat response not received");
                    }

                    string heartbeat = BuildHeartbeatMessage();
                    _logger.Debug("Sending heartbeat");
                    ArraySegment<byte> buffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(heartbeat));
                    // Sends directly instead of through SendRawAsync; if the gate is not free
                    // within one interval this heartbeat is skipped and the next interval tries
                    // again.
                    if (await _connectSendGate.WaitAsync(interval, token).ConfigureAwait(false))
                    {
                        try
                        {
                            await _webSocket.SendAsync(buffer, WebSocketMessageType.Text, true, token).ConfigureAwait(false);
                        }
                        finally
                        {
                            try
                            {
                                _connectSendGate?.Release();
                            }
                            catch (ObjectDisposedException)
                            {
                                _logger.Debug("Send gate disposed before release");
                            }
                            catch (SemaphoreFullException)
                            {
                                _logger.Debug("Send gate already released");
                            }
                        }
                    }
                    else
                    {
                        _logger.Warn("Timed out waiting to send heartbeat");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Heartbeat loop cancelled");
                throw;
            }
            catch (WebSocketException ex)
            {
                _logger.Warn(ex, "Web socket error in heartbeat loop");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Heartbeat loop failed");
                throw;
            }
        }

        /// <summary>
        /// Reads messages until cancelled or until the server sends Close. Frames are appended into
        /// the fixed buffer until EndOfMessage; each complete message is decoded as UTF-8, marks
        /// the connection alive and is handled before the next read. Returns true only when the
        /// server closed the socket; errors are logged and rethrown.
        /// </summary>
        private async Task<bool> ReceiveLoopAsync(CancellationToken token)
        {
            try
            {
                byte[] buffer = new byte[ReceiveBufferSize];
                bool closedByServer = false;
                do
                {
                    int received = 0;
                    WebSocketReceiveResult result;
                    do
                    {
                        // Each read fills the space left after the bytes already received, so a
                        // message split over several frames is assembled in place.
                        ArraySegment<byte> segment = new ArraySegment<byte>(buffer, received, ReceiveBufferSize - received);
                        result = await _webSocket!.ReceiveAsync(segment, token).ConfigureAwait(false);
                        received += result.Count;
                        // A message that fills the whole buffer without ending is rejected, since
                        // no space is left for its remainder; one that exactly fills it with its
                        // last frame is accepted.
                        if (received >= ReceiveBufferSize && !result.EndOfMessage)
                        {
                            throw new InvalidOperationException("Received message exceeds the receive buffer");
                        }
                    }
                    while (!result.EndOfMessage);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        closedByServer = true;
                        Logger.StoreLog($"Web socket closed by server: {result.CloseStatus} {result.CloseStatusDescription}", LoggingEventFrom.CONTACT);
                        break;
                    }

                    string message = Encoding.UTF8.GetString(buffer, 0, received);
                    _logger.Debug("Received: " + message);
                    // Every message, heartbeat replies included, counts as progress and proof of
                    // connection.
                    MarkConnected();
                    // The handler's result is not used; parse failures are only logged.
                    await HandleMessageAsync(message).ConfigureAwait(false);
                }
                while (!token.IsCancellationRequested);

                return closedByServer;
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Receive loop cancelled");
                throw;
            }
            catch (WebSocketException ex)
            {
                _logger.Warn(ex, "Web socket error in receive loop");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Receive loop failed");
                throw;
            }
        }

        /// <summary>
        /// Calls RefreshTokenAsync every RefreshIntervalSeconds while the socket is open; the
        /// result is only logged and a false result does not end the session. It returns once the
        /// socket is no longer open and rethrows cancellation and errors.
        /// </summary>
        private async Task TokenRefreshLoopAsync(CancellationToken token)
        {
            try
            {
                TimeSpan interval = TimeSpan.FromSeconds(AppSettings.RefreshIntervalSeconds);
                _logger.Info($"Token refresh every {interval.TotalSeconds} s ({interval.TotalMinutes:0.#} min)");
                while (!token.IsCancellationRequested)
                {
                    _logger.Debug($"Next token refresh in {interval.TotalSeconds} s");
                    await Task.Delay(interval, token).ConfigureAwait(false);
                    _logger.Debug("Token refresh due");
                    if (_webSocket?.State != WebSocketState.Open)
                    {
                        _logger.Warn($"Token refresh stopped: web socket state {_webSocket?.State}");
                        return;
                    }
                    _logger.Info("Refreshing token");
                    bool refreshed = await RefreshTokenAsync(token).ConfigureAwait(false);
                    _logger.Info($"Token refresh result: {refreshed}");
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Debug("Token refresh loop cancelled");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Token refresh loop failed");
                throw;
            }
        }

        /// <summary>
        /// Clears the contact method and the connected flag, cancels the session and loop tokens,
        /// waits up to 5000 ms for the loop, closes the socket if still open and sets status None.
        /// With finalDisconnect it also disposes the token sources and socket and drops the loop
        /// task references. Errors are logged, not thrown.
        /// </summary>
        public async Task DisconnectAsync(bool finalDisconnect = false)
        {
            try
            {
                _logger.Info($"Disconnecting (final: {finalDisconnect})");
                ClearSessionContactMethod($"Disconnecting (final: {finalDisconnect})");
                // Resetting this makes the next start behave like an initial connection, where
                // failed attempts before a first message are not retried.
                Volatile.Write(ref _isConnected, 0);
                CancelTokens(finalDisconnect);

                Task? connectionTask = _connectionTask;
                if (connectionTask != null && !connectionTask.IsCompleted)
                {
                    try
                    {
                        await Task.WhenAny(connectionTask, Task.Delay(5000)).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.Debug("Error waiting for connection loop: " + ex.Message);
                    }
                }

                if (_webSocket != null)
                {
                    try
                    {
                        if (_webSocket.State == WebSocketState.Open)
                        {
                            await CloseWebSocketAsync();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        _logger.Debug("Web socket already disposed");
                    }
                    catch (InvalidOperationException)
                    {
                        _logger.Debug("Web socket in invalid state for close");
                    }
                }

                Logger.StoreLog("Disconnected", LoggingEventFrom.CONTACT);
                _connectionStatusManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
                if (finalDisconnect)
                {
                    DisposeResources();
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Error during disconnect: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets _closeRequested, then performs the close handshake under the send gate so it cannot
        /// overlap a send. Waiting for the gate, the handshake and polling every 100 ms for Closed
        /// or Aborted all share one 2-second limit. The socket is then disposed and the field
        /// cleared whatever happened.
        /// </summary>
        private async Task CloseWebSocketAsync()
        {
            TimeSpan closeTimeout = TimeSpan.FromSeconds(2);
            if (_webSocket == null)
            {
                _logger.Info("No web socket to close");
                return;
            }

            using (CancellationTokenSource closeCts = new CancellationTokenSource(closeTimeout))
            {
                try
                {
                    try
                    {
                        // Set before closing so RunSessionAsync reports the end of the session as
                        // a requested close instead of a failure.
                        _closeRequested = true;
                        bool acquired = false;
                        try
                        {
                            acquired = await _connectSendGate.WaitAsync(closeTimeout, closeCts.Token).ConfigureAwait(false);
                        }
                        catch (ObjectDisposedException)
                        {
                            _logger.Debug("Send gate disposed");
                        }

                        if (acquired)
                        {
                            try
                            {
                                WebSocketState state = _webSocket.State;
                                if (state == WebSocketState.Open || state == WebSocketState.CloseReceived)
                                {
                                    try
                                    {
                                        _logger.Debug("Closing web socket");
                                        await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Client disconnect", closeCts.Token).ConfigureAwait(false);
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        _logger.Warn("Timed out closing web socket");
                                    }
                                    catch (WebSocketException ex)
                                    {
                                        _logger.Warn("Web socket error while closing: " + ex.Message);
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        _logger.Debug("Web socket disposed while closing");
                                    }
                                }
                                else
                                {
                                    _logger.Debug($"Web socket state {state}; close handshake skipped");
                                }
                            }
                            finally
                            {
                                try
                                {
                                    _connectSendGate?.Release();
                                }
                                catch (ObjectDisposedException)
                                {
                                    _logger.Debug("Send gate disposed before release");
                                }
                                catch (SemaphoreFullException)
                                {
                                    _logger.Debug("Send gate already released");
                                }
                            }
                        }
                        else
                        {
                            _logger.Warn("Could not acquire send gate to close web socket");
                        }

                        // Polls for the socket to reach a final state; the close token normally
                        // ends the wait at the same 2 s deadline.
                        TimeSpan pollInterval = TimeSpan.FromMilliseconds(100);
                        DateTime deadline = DateTime.UtcNow + closeTimeout;
                        while (_webSocket != null && _webSocket.State != WebSocketState.Closed && _webSocket.State != WebSocketState.Aborted && DateTime.UtcNow < deadline && !closeCts.IsCancellationRequested)
                        {
                            try
                            {
                                await Task.Delay(pollInterval, closeCts.Token).ConfigureAwait(false);
                            }
                            catch (OperationCanceledException)
                            {
                                break;
                            }
                        }
                        _logger.Info("Web socket close finished");
                    }
                    catch (ObjectDisposedException)
                    {
                        _logger.Debug("Web socket disposed during close");
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn($"Error closing web socket: {ex}");
                    }
                }
                finally
                {
                    try
                    {
                        try
                        {
                            _webSocket?.Dispose();
                        }
                        catch (Exception ex)
                        {
                            _logger.Debug("Error disposing web socket: " + ex.Message);
                        }
                    }
                    finally
                    {
                        _webSocket = null;
                    }
                }
            }
        }

        /// <summary>
        /// Session first, then loop; each is cancelled only if not already cancelled. The
        /// finalDisconnect flag does not change what is cancelled.
        /// </summary>
        private void CancelTokens(bool finalDisconnect)
        {
            try
            {
                if (_sessionCts != null && !_sessionCts.Token.IsCancellationRequested)
                {
                    _sessionCts.Cancel();
                }
            }
            catch (ObjectDisposedException)
            {
                _logger.Debug("Session token source already disposed");
            }
            try
            {
                if (_cts != null && !_cts.Token.IsCancellationRequested)
                {
                    _logger.Info("Cancelling connection");
                    _cts.Cancel();
                }
            }
            catch (ObjectDisposedException)
            {
                _logger.Debug("Connection token source already disposed");
            }
        }

        /// <summary>
        /// Disposes the token sources and socket and drops the logon result and loop task
        /// references, so a later StartConnection finds no previous loop to wait for.
        /// </summary>
        private void DisposeResources()
        {
            try
            {
                _sessionCts?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                _logger.Debug("Session token source already disposed");
            }
            try
            {
                _cts?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                _logger.Debug("Connection token source already disposed");
            }
            try
            {
                _webSocket?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                _logger.Debug("Web socket already disposed");
            }
            _logonExtendedResult = null;
            _connectionTask = null;
            _watchdogTask = null;
        }

        /// <summary>
        /// Register message: the login type plus the current session token, serialised as JSON.
        /// </summary>
        private string BuildRegisterMessage()
        {
            return JsonConvert.SerializeObject(new RegisterRequest { type = _registerRequestLoginType, token = _token });
        }

        /// <summary>
        /// Heartbeat message: the same request shape with the oat type.
        /// </summary>
        private string BuildHeartbeatMessage()
        {
            return JsonConvert.SerializeObject(new RegisterRequest { type = _registerRequestOatType, token = _token });
        }

        /// <summary>
        /// Ignores empty messages, parses the JSON into ReceivedMessage and raises MessageReceived
        /// with both the parsed and raw forms. A reply whose type and request match the heartbeat
        /// values is parsed again as Response, and only the expected status updates
        /// _lastHeartbeatResponse. Returns false for empty, unparsable or rejected heartbeat
        /// messages; JSON errors are logged, not thrown.
        /// </summary>
        private async Task<bool> HandleMessageAsync(string message)
        {
            _logger.Debug($"[{DateTime.Now:HH:mm:ss.fff}] Handling message: {message}");
            try
            {
                if (message.Length == 0)
                {
                    return false;
                }

                ReceivedMessage? received = JsonConvert.DeserializeObject<ReceivedMessage>(message);
                if (received == null)
                {
                    _logger.Warn("Could not parse message: " + message);
                    return false;
                }

                // Subscribers run synchronously on the receive loop, so the next frame is not read
                // until they return.
                MessageReceived?.Invoke(this, new MessageReceivedEventArgs(received, message));

                if (received.type == _registerRequestType && received.request == _registerRequestOatType)
                {
                    Response response = JsonConvert.DeserializeObject<Response>(message)!;
                    if (response.status != _registerRequestResType)
                    {
                        _logger.Warn("Heartbeat response status: " + response.status);
                        return false;
                    }
                    _lastHeartbeatResponse = DateTime.Now;
                }
                return true;
            }
            catch (JsonException ex)
            {
                _logger.Error(ex);
                _logger.Error("Invalid JSON message: " + message);
                return false;
            }
        }

        /// <summary>
        /// Serialises any message object and sends it on the current session; an outdial request
        /// first clears m_outdialConnected. With no session source nothing is sent.
        /// </summary>
        public async Task SendMessageInternalAsync(object message, bool outdialRequest = false)
        {
            string json = JsonConvert.SerializeObject(message);
            _logger.Debug("Sending: " + json);
            if (outdialRequest)
            {
                m_outdialConnected = false;
            }
            if (_sessionCts != null)
            {
                await SendRawAsync(json, _sessionCts.Token);
            }
        }

        /// <summary>
        /// Used to choose TimedOut over Failed when session loops fault.
        /// </summary>
        private bool IsTimeoutOrNetworkException(Exception exception)
        {
            return exception is TimeoutException || IsNetworkException(exception);
        }

        /// <summary>
        /// Outcome of a logon attempt: the loop maps TimedOut, Refused and NoValidDomain to their
        /// own statuses, uses Fatal to stop retrying, and records StatusCode for other failures.
        /// </summary>
        private readonly record struct LogonResult(bool Success, bool Fatal, bool Refused, HttpStatusCode StatusCode, bool TimedOut, bool NoValidDomain);
    }
}

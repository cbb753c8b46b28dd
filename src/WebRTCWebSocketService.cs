/*
 * Keeps one WebSocket connection to the server for WebRTC signalling, registers this client as a
 * peer with its auth token, answers keep-alive requests itself and raises MessageReceived for
 * other messages. ConnectWebSocket starts ConnectionLoop on a background task. Each pass calls
 * TryConnect, which opens the socket, sends the registration, then starts ReceiveLoop and
 * PublishingLoop. ConnectionLoop waits for the receive loop to end, cleans up, and reconnects
 * after ConnectRetryTimeSeconds. Disconnect cancels the outer token, awaits the loop, then runs
 * StopConnection. _webSocket and _publishingLoopCancelTokenSource are replaced on each attempt,
 * and every send goes through _sendSemaphore.
 */
using ZalsaTor.Interfaces;
using ZalsaTor.Services;
using ConConnect.Services;
using Newtonsoft.Json;
using ZalsaTor.Models.Requests;
using ZalsaTor.Models.Responses;
using System;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalsaTor.Models;

namespace ZalsaTor
{
	public class WebRTCWebSocketService : IWebRTCWebSocketService, IDisposable
	{
		/// <summary>
		/// Raised on the receive loop's task for each parsed message except KeepAliveRequest, with
		/// the raw JSON so handlers can deserialize it into the specific type;
		/// AuthenticationResponse messages are raised too after the interval is read.
		/// </summary>
		public event EventHandler<(WebRTCMessageBase Message, string MessageData)>? MessageReceived;

		private static readonly NLog.ILogger logger = Logger.GenLogger;
		private WebSocketWrapper? _webSocket;
		/// <summary>
		/// Lets one send run at a time, so registration refreshes, keep-alive replies and
		/// SendMessageAsync calls from different tasks don't interleave on the socket.
		/// </summary>
		private readonly SemaphoreSlim _sendSemaphore = new(1, 1);
		/// <summary>
		/// Cancels ConnectionLoop as a whole; created by ConnectWebSocket, cancelled by Disconnect
		/// and Dispose.
		/// </summary>
		private CancellationTokenSource? _loopCancelTokenSource;
		/// <summary>
		/// Per-attempt source linked to the loop token; null between attempts, which
		/// SendMessageAsync and the keep-alive handler treat as "connection stopped".
		/// </summary>
		private CancellationTokenSource? _publishingLoopCancelTokenSource;
		/// <summary>
		/// Non-null from ConnectWebSocket until Disconnect finishes; it is the guard against
		/// starting a second loop.
		/// </summary>
		private Task? _webSocketTask;
		private Task? _receiveLoopTask;
		private Task? _publishingLoopTask;

		/// <summary>
		/// Seconds between registration refreshes in PublishingLoop; starts at 300 and is replaced
		/// by any positive value the server sends in an AuthenticationResponse.
		/// </summary>
		private int _reauthenticationIntervalSeconds = 300;
		private readonly IEndpointManager _endpointManager;
		private readonly IAuthenticationService _authenticationService;
		private readonly ISettingsProvider _settingsProvider;
		private readonly object _disposeLock = new();
		private bool _disposed;
		/// <summary>
		/// One-shot flag: the next registration sends preferred="true", then
		/// SendAuthenticatedWebRTCPeerRegistration clears it.
		/// </summary>
		private bool _preferThisWebRtcClient;

		public bool IsConnected => _webSocket?.State == WebSocketState.Open;

		public bool PreferThisWebRtcClient
		{
			get
			{
				return _preferThisWebRtcClient;
			}
			set
			{
				_preferThisWebRtcClient = value;
			}
		}

		public WebRTCWebSocketService(
			IEndpointManager endpointManager,
			IAuthenticationService authenticationService,
			ISettingsProvider settingsProvider)
		{
			_endpointManager = endpointManager ?? throw new ArgumentNullException(nameof(endpointManager));
			_authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
			_settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
		}

		/// <summary>
		/// Returns as soon as the loop task is started; it does not wait for a connection. A second
		/// call before Disconnect only logs a warning.
		/// </summary>
		public async Task ConnectWebSocket()
		{
			if (_webSocketTask != null)
			{
				logger.Warn("Attempted to connect when already connected or connecting");
				return;
			}

			logger.Info("Starting WebSocket connection task");
			_loopCancelTokenSource = new CancellationTokenSource();
			_webSocketTask = Task.Run(() => ConnectionLoop(_loopCancelTokenSource.Token));
		}

		/// <summary>
		/// Runs until the loop token is cancelled, one connection per pass: a failed attempt waits
		/// and retries, and a connection that ends is cleaned up before the next attempt.
		/// </summary>
		private async Task ConnectionLoop(CancellationToken token)
		{
			while (!token.IsCancellationRequested)
			{
				_publishingLoopCancelTokenSource?.Dispose();
				// Linked so that cancelling the loop token stops the attempt, while cancelling
				// this source alone (in the finally below) stops just this connection's loops and
				// keeps the outer loop running.
				_publishingLoopCancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);

				try
				{
					bool connected = false;
					try
					{
						connected = await TryConnect(_publishingLoopCancelTokenSource.Token).ConfigureAwait(false);
					}
					catch (OperationCanceledException)
					{
						// Only an outer cancel ends the loop; a cancel of the per-attempt token
						// alone counts as a failed attempt and is retried.
						if (token.IsCancellationRequested)
							break;

						connected = false;
					}
					catch (Exception ex)
					{
						logger.Warn("Connection attempt failed: " + ex.Message);
						connected = false;
					}

					if (connected)
					{
						// The connection lasts as long as the receive loop; it ends on a server
						// close, a socket error, an oversized message or cancellation. The
						// publishing loop is not awaited here and is stopped by the cancel in the
						// finally block.
						if (_receiveLoopTask != null)
						{
							try
							{
								await _receiveLoopTask.ConfigureAwait(false);
							}
							catch (OperationCanceledException) { }
							catch (Exception ex)
							{
								logger.Warn(ex, "Receive loop faulted");
							}
						}

						await CleanupConnection();
					}
					else
					{
						if (token.IsCancellationRequested)
							break;

						logger.Info($"Connection failed, waiting {_settingsProvider.ConnectRetryTimeSeconds} seconds before retrying");
						// A cancel during this wait throws OperationCanceledException out of
						// ConnectionLoop; Disconnect catches it when awaiting the task.
						await Task.Delay(TimeSpan.FromSeconds(_settingsProvider.ConnectRetryTimeSeconds), token).ConfigureAwait(false);
						// Skips the second delay below, so a failed attempt waits once, not twice.
						continue;
					}
				}
				finally
				{
					// Ends PublishingLoop of the finished connection before the next attempt.
					// Dispose may already have disposed the source, hence the
					// ObjectDisposedException catch.
					try { _publishingLoopCancelTokenSource?.Cancel(); }
					catch (ObjectDisposedException) { }
					_publishingLoopCancelTokenSource?.Dispose();
					_publishingLoopCancelTokenSource = null;
				}

				if (token.IsCancellationRequested)
					break;

				try
				{
					// For example, with ConnectRetryTimeSeconds = 10 a server close is followed by
					// a 10 s pause, then a new TryConnect.
					logger.Info($"Connection closed, reconnecting in {_settingsProvider.ConnectRetryTimeSeconds} seconds");
					await Task.Delay(TimeSpan.FromSeconds(_settingsProvider.ConnectRetryTimeSeconds), token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					break;
				}
			}

			logger.Info("Connection loop ended");
		}

		/// <summary>
		/// Order matters: cancel, then await the loop so it can't open a new socket, then
		/// StopConnection for anything still open. Errors are logged, not thrown, and clearing
		/// _webSocketTask lets ConnectWebSocket start again.
		/// </summary>
		public async Task Disconnect()
		{
			try
			{
				logger.Info("WebRTC WebSocket is stopping");

				_loopCancelTokenSource?.Cancel();

				if (_webSocketTask != null)
				{
					try
					{
						await _webSocketTask.ConfigureAwait(false);
					}
					catch (OperationCanceledException) { }
					catch (Exception ex)
					{
						logger.Warn(ex, "Error waiting for message loop task");
					}
				}

				await StopConnection();
				_loopCancelTokenSource?.Dispose();
				_loopCancelTokenSource = null;
				_webSocketTask = null;
				logger.Info("WebRTC WebSocket has stopped");
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Error while stopping WebRTC WebSocket");
			}
		}

		/// <summary>
		/// Returns true once the socket is open, registration is sent and both loops are started;
		/// returns false on timeout or other errors; rethrows cancellation only when the caller's
		/// token was cancelled, so ConnectionLoop can tell shutdown from failure.
		/// </summary>
		private async Task<bool> TryConnect(CancellationToken cancellationToken)
		{
			try
			{
				// A failed attempt leaves its wrapper here; it is disposed before the next one.
				_webSocket?.Dispose();
				_webSocket = new WebSocketWrapper();

				// The URL is the endpoint address and the path joined as plain text, with no
				// separator added.
				var serverUrl = new Uri($"{_endpointManager.GetWebSocketAddress()}{AppSettings.WebSocketwebRTCPath}");
				logger.Info($"Connecting to {serverUrl}");


				var authHeader = _authenticationService.GetHttpWebRequestResponseData();

				// The LogonTimeoutMillis timeout covers only ConnectAsync; the linked source also
				// stops it when the caller's token is cancelled.
				using var connectCts = new CancellationTokenSource(TimeSpan.FromMilliseconds(AppSettings.LogonTimeoutMillis));
				using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, connectCts.Token);


				// Connect with timeout
				await _webSocket.ConnectAsync(serverUrl, authHeader, linkedCts.Token).ConfigureAwait(false);

				logger.Info("WebSocket connected, starting receive loop");

				// Registration is sent before the receive loop starts, using the per-attempt
				// token.
				await SendAuthenticatedWebRTCPeerRegistration(cancellationToken);

				// Start tasks for receive loop and publishing loop
				_receiveLoopTask = Task.Run(() => ReceiveLoop(cancellationToken), cancellationToken);
				// Both loops get the per-attempt token, so cancelling
				// _publishingLoopCancelTokenSource stops them together.
				_publishingLoopTask = Task.Run(() => PublishingLoop(cancellationToken), cancellationToken);

				return true;
			}
			catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
			{
				logger.Debug("Connection attempt was cancelled (external)");
				throw;
			}
			catch (OperationCanceledException)
			{
				// Reached when the timeout fired but the caller's token was not cancelled, so the
				// attempt counts as failed.
				logger.Warn("Connection attempt timed out or was cancelled");
				return false;
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Connection failed");
				return false;
			}
		}

		/// <summary>
		/// Builds the registration from the current auth token; preferred is "true" or null, and a
		/// blank system setting becomes null.
		/// </summary>
		private async Task SendAuthenticatedWebRTCPeerRegistration(CancellationToken token)
		{
			string? system = _settingsProvider.WebRtcRegistrationSystem;
			var loginMessage = JsonConvert.SerializeObject(new AuthenticationRequest
			{
				authenticationData = new()
				{
					token = _authenticationService.Token,
					preferred = PreferThisWebRtcClient ? "true" : null,
					system = String.IsNullOrWhiteSpace(system) ? null : system
				}
			});
			logger.Debug("Registering WebRTC peer");

			// logMessage is false so the token is not written to the debug log.
			await SendWebRtcMessageAsync(loginMessage, token, false);
			// Cleared after the call returns, including when SendWebRtcMessageAsync returned early
			// without sending.
			PreferThisWebRtcClient = false;
		}

		/// <summary>
		/// Reads whole messages into one 1 MiB buffer, hands text to HandleWebSocketMessage, and
		/// ends when the socket leaves the Open state, a close frame arrives or a receive error
		/// occurs.
		/// </summary>
		private async Task ReceiveLoop(CancellationToken cancellationToken)
		{
			var buffer = new byte[1048576];

			while (!cancellationToken.IsCancellationRequested && _webSocket?.State == WebSocketState.Open)
			{
				try
				{
					int totalBytesRead = 0;

					WebSocketReceiveResult? response;
					do
					{
						// Each fragment is written after the previous one; for example, fragments
						// of 600 KB and 300 KB land at offsets 0 and 600 KB, giving totalBytesRead
						// of 900 KB.
						var segment = new ArraySegment<byte>(buffer, totalBytesRead,
							buffer.Length - totalBytesRead);

						response = await _webSocket.ReceiveAsync(segment, cancellationToken).ConfigureAwait(false);

						totalBytesRead += response.Count;

						// A message that fills the buffer with more fragments to come throws here.
						// The general catch below logs it and ends the loop, so the connection is
						// closed and reopened.
						if (totalBytesRead >= buffer.Length && !response.EndOfMessage)
						{
							throw new InvalidOperationException("Message too large");
						}
					} while (!response.EndOfMessage);

					// A close frame ends the loop; ConnectionLoop then cleans up and reconnects.
					if (response.MessageType == WebSocketMessageType.Close)
					{
						logger.Info($"WebSocket closed by server: {response.CloseStatus} - {response.CloseStatusDescription}");
						break;
					}

					var receivedMessageData = Encoding.UTF8.GetString(buffer, 0, totalBytesRead);
					logger.Debug(AppSettings.ServerMessagesLogMessage + receivedMessageData);

					// Errors while handling one message are logged and the loop goes on; only
					// receive errors end it.
					try
					{
						await HandleWebSocketMessage(receivedMessageData).ConfigureAwait(false);
					}
					catch (InvalidOperationException ex)
					{
						logger.Debug(ex, "Handled WebSocket operation exception");
					}
					catch (Exception ex)
					{
						logger.Error(ex, AppSettings.WebRtcSocketErrorMessage);
					}
				}
				catch (OperationCanceledException)
				{
					logger.Debug("Receive loop cancelled");
					break;
				}
				catch (WebSocketException wex)
				{
					logger.Warn(wex, "WebSocket exception in receive loop");
					break; // Exit loop, caller will handle restart
				}
				catch (Exception ex)
				{
					logger.Error(ex, "Unexpected exception in receive loop");
					break;
				}
			}
		}

		private async Task<bool> HandleWebSocketMessage(string? message)
		{
			logger.Debug($"{DateTime.Now:HH:mm:ss.fff} Handling WebSocket message: {message}");
			try
			{
				// Only an empty string returns early here; anything else goes to the JSON parser.
				if (message?.Length == 0)
				{
					return false;
				}
				var webrtcMessageBase = JsonConvert.DeserializeObject<WebRTCMessageBase>(message!);
				if (webrtcMessageBase == null)
				{
					logger.Warn("Exception parsing: " + message);
					return false;
				}
				if (webrtcMessageBase.type == ZalsaTorMessageType.AuthenticationResponse)
				{
					try
					{
						var authenticationResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(message!);
						// For example, a value of 600 sets the interval to 600 and logs "600
						// seconds or 10 minutes"; zero or a missing response leaves the old value.
						if (authenticationResponse?.reauthenticationIntervalSeconds > 0)
						{
							_reauthenticationIntervalSeconds = authenticationResponse.reauthenticationIntervalSeconds;
							logger.Info($"Re-auth interval: {_reauthenticationIntervalSeconds} seconds or {_reauthenticationIntervalSeconds / 60d:0.#} minutes");
						}
					}
					catch (Exception ex)
					{
						logger.Warn(ex, "Exception establishing Re-auth interval");
					}

				}
				// Keep-alives are answered here by echoing requestUuid and are not passed to
				// subscribers. True is returned even when the reply was skipped.
				if (webrtcMessageBase.type == ZalsaTorMessageType.KeepAliveRequest)
				{
					var keepAliveRequest = JsonConvert.DeserializeObject<WebRTCSocketKeepAliveRequest>(message!);
					if (keepAliveRequest != null)
					{
						try
						{
							if (_disposed)
							{
								logger.Debug("Not sending response in HandleWebSocketMessage since WebSocket is disposed");
								return false;
							}
							if (!IsConnected)
							{
								logger.Debug($"Not sending response in HandleWebSocketMessage since WebSocket is in state {_webSocket?.State}");
								return false;
							}
							if (_publishingLoopCancelTokenSource == null || _publishingLoopCancelTokenSource.IsCancellationRequested)
							{
								logger.Debug("Not sending response in HandleWebSocketMessage since the connection has stopped");
								return false;
							}

							var response = new WebRTCWebSocketKeepAliveResponse()
							{
								requestUuid = keepAliveRequest.requestUuid
							};

							await SendMessageAsync(response).ConfigureAwait(false);
							logger.Debug("Sent ZalsaTorMessageType.KeepAliveResponse in reply to RequestUuid " + keepAliveRequest.requestUuid);
						}
						catch (ObjectDisposedException ex)
						{
							logger.Debug(ex, "Couldn't respond to keepAliveRequest since WebSocketWrapper is disposed");
						}
						catch (InvalidOperationException ex)
						{
							logger.Debug(ex, "Couldn't respond to keepAliveRequest since WebSocket is in state");
						}
						catch (Exception ex)
						{
							logger.Warn(ex, "An unhandled exception occurred:");
						}
					}
					else
					{
						logger.Warn("Invalid message received: " + message);
					}
					return true;
				}
				MessageReceived?.Invoke(this, (webrtcMessageBase, message!));
				return true;
			}
			catch (JsonException ex)
			{
				logger.Error(ex);
				logger.Error("Exception parsing message: " + message);
				return false;
			}
		}

		/// <summary>
		/// Closes the socket with a 2 s limit if it is still open, then disposes it and clears the
		/// task fields. The per-attempt token source is left to ConnectionLoop's finally block.
		/// </summary>
		private async Task CleanupConnection()
		{
			try
			{
				if (_webSocket?.State == WebSocketState.Open)
				{
					try
					{
						using var closeCts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
						await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure,
							"Client shutting down", closeCts.Token).ConfigureAwait(false);
					}
					catch (Exception ex)
					{
						logger.Warn(ex, "WebSocket close failed");
					}
				}

				_webSocket?.Dispose();
				_webSocket = null;
				_receiveLoopTask = null;
				_publishingLoopTask = null;
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Error cleaning up WebSocket connection");
			}
		}

		/// <summary>
		/// Used by Disconnect: cancels the current attempt, waits for both loops, then closes and
		/// disposes the socket. After ConnectionLoop has already cleaned up, most fields are null
		/// and these steps are skipped.
		/// </summary>
		private async Task StopConnection()
		{
			try
			{
				logger.Debug("Stopping WebSocket connection");
				_publishingLoopCancelTokenSource?.Cancel();

				if (_receiveLoopTask != null)
				{
					try
					{
						await _receiveLoopTask.ConfigureAwait(false);
					}
					catch (OperationCanceledException) { }
					catch (Exception ex)
					{
						logger.Warn(ex, "Error waiting for receive loop task");
					}
				}

				if (_publishingLoopTask != null)
				{
					try
					{
						await _publishingLoopTask.ConfigureAwait(false);
					}
					catch (OperationCanceledException) { }
					catch (Exception ex)
					{
						logger.Warn(ex, "Error waiting for publishing loop task");
					}
				}

				if (_webSocket?.State == WebSocketState.Open)
				{
					try
					{
						using var closeCts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
						await _webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure,
							"Client disconnecting", closeCts.Token).ConfigureAwait(false);
					}
					catch (Exception ex)
					{
						logger.Warn(ex, "WebSocket close failed");
					}
				}

				_webSocket?.Dispose();
				_webSocket = null;
				_publishingLoopCancelTokenSource?.Dispose();
				_publishingLoopCancelTokenSource = null;
				_receiveLoopTask = null;
				_publishingLoopTask = null;
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Error stopping WebSocket connection");
			}
		}

		/// <summary>
		/// Serializes the object with Json.NET and sends it on the current attempt's token. It
		/// returns without sending when disposed, not open, or no attempt is active, and it logs
		/// exceptions instead of throwing them.
		/// </summary>
		public async Task SendMessageAsync(object message)
		{
			if (_disposed)
			{
				logger.Debug("Not sending response in HandleWebSocketMessage since WebSocket is disposed");
				return;
			}
			if (!IsConnected)
			{
				logger.Debug($"Not sending response in HandleWebSocketMessage since WebSocket was in state {_webSocket?.State}");
				return;
			}
			if (_publishingLoopCancelTokenSource == null || _publishingLoopCancelTokenSource.IsCancellationRequested)
			{
				logger.Debug($"Not sending response in HandleWebSocketMessage since the connection has stopped");
				return;
			}
			try
			{
				var json = JsonConvert.SerializeObject(message);
				await SendWebRtcMessageAsync(json, _publishingLoopCancelTokenSource.Token);
			}
			catch (InvalidOperationException ex)
			{
				logger.Debug(ex, "Handled WebSocket operation exception");
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "An unhandled exception occurred:");
			}
		}

		/// <summary>
		/// Re-sends the registration once per interval while the attempt token is live, and returns
		/// if the socket is no longer open. Cancellation and errors are rethrown so the task ends
		/// in that state for StopConnection to observe.
		/// </summary>
		private async Task PublishingLoop(CancellationToken cancellationToken)
		{
			try
			{
				logger.Info($"PublishingLoop started, re-authentication interval is {_reauthenticationIntervalSeconds} seconds");
				while (!cancellationToken.IsCancellationRequested)
				{
					// The interval is read on each pass, so an AuthenticationResponse received
					// after the loop starts changes the next wait, for example from 300 s to 600
					// s.
					var delay = TimeSpan.FromSeconds(_reauthenticationIntervalSeconds);
					logger.Debug($"PublishingLoop: waiting {delay.TotalSeconds} seconds before refreshing presence");
					await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
					logger.Debug("PublishingLoop: wait complete");

					if (_webSocket?.State != WebSocketState.Open)
					{
						logger.Warn($"PublishingLoop: WebSocket is not open (state={_webSocket?.State})");
						return;
					}

					logger.Info($"Refreshing connection...");
					await SendAuthenticatedWebRTCPeerRegistration(cancellationToken).ConfigureAwait(false);
					logger.Info("Connection refreshed");
				}
			}
			catch (OperationCanceledException)
			{
				logger.Debug("PublishingLoop was cancelled");
				throw;
			}
			catch (Exception ex)
			{
				logger.Error(ex, "Unhandled exception in PublishingLoop");
				throw;
			}
		}

		/// <summary>
		/// Checks the state before and after taking the semaphore, because the socket can close or
		/// be replaced while waiting. It waits at most 5 s for the semaphore; a cancel during that
		/// wait throws OperationCanceledException to the caller.
		/// </summary>
		private async Task SendWebRtcMessageAsync(string message, CancellationToken cancellationToken, bool logMessage = true)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				logger.Debug("SendMessageAsync: Operation was cancelled before attempting to acquire semaphore.");
				return;
			}
			if (_webSocket?.State != WebSocketState.Open)
			{
				logger.Debug($"Not sending message - WebSocket state is {_webSocket?.State}");
				return;
			}

			logger.Debug(logMessage ? "Sending " + message : "Sending registration message");
			// Encoded before waiting, so the semaphore is held only for the send itself.
			var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));

			var totalTimeout = TimeSpan.FromSeconds(5);

			if (await _sendSemaphore.WaitAsync(totalTimeout, cancellationToken).ConfigureAwait(false))
			{
				try
				{
					if (_webSocket?.State != WebSocketState.Open)
					{
						logger.Debug($"Cannot send message - WebSocket state is {_webSocket?.State}");
						return;
					}
					if (cancellationToken.IsCancellationRequested)
					{
						logger.Debug("SendMessageAsync: Operation was cancelled before sending.");
						return;
					}

					// The whole message is sent as one text frame with endOfMessage set.
					await _webSocket!.SendAsync(bytes, WebSocketMessageType.Text, true, cancellationToken).ConfigureAwait(false);
				}
				catch (WebSocketException wse)
				{
					logger.Debug(wse, $"SendMessageAsync: WebSocket error: {wse.Message}");
				}
				catch (InvalidOperationException ioe)
				{
					logger.Debug(ioe, $"SendMessageAsync: Operation cancelled: {ioe.Message}");
				}
				finally
				{
					// Released only on the path where WaitAsync returned true, because this try
					// sits inside that branch.
					_sendSemaphore.Release();
				}
			}
			else
			{
				logger.Warn("SendMessageAsync: Timed out waiting for semaphore");
			}
		}

		/// <summary>
		/// Runs once under _disposeLock. It cancels both token sources before disposing them so
		/// running loops see the cancel, but it does not await the loop tasks. _disposed then makes
		/// SendMessageAsync and the keep-alive handler skip sending.
		/// </summary>
		public void Dispose()
		{
			lock (_disposeLock)
			{
				if (_disposed)
				{
					logger.Debug("WebSocket.Dispose was called more than once");
					return;
				}

				logger.Debug("Disposing WebSocket");

				try { _loopCancelTokenSource?.Cancel(); }
				catch (ObjectDisposedException) { logger.Debug("_loopCancelTokenSource was disposed"); }
				try { _publishingLoopCancelTokenSource?.Cancel(); }
				catch (ObjectDisposedException) { logger.Debug("_publishingLoopCancelTokenSource was disposed"); }

				try { _webSocket?.Dispose(); }
				catch (Exception ex) { logger.Warn(ex, "Error disposing _webSocket"); }

				try { _loopCancelTokenSource?.Dispose(); }
				catch (Exception ex) { logger.Warn(ex, "Error disposing _loopCancelTokenSource"); }

				try { _publishingLoopCancelTokenSource?.Dispose(); }
				catch (Exception ex) { logger.Warn(ex, "Error disposing _publishingLoopCancelTokenSource"); }

				try { _sendSemaphore?.Dispose(); }
				catch (Exception ex) { logger.Warn(ex, "Error disposing _sendSemaphore"); }

				_disposed = true;
				logger.Debug("WebSocket has been disposed");
			}
		}
	}
}

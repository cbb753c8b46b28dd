using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.Linq;

using System.Net;
using System.Threading;
using System.Threading.Tasks;

using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Requests;

using NAudio.Codecs;
using NAudio.Wave;

using SIPSorcery.Media;
using SIPSorcery.Net;

using SIPSorceryMedia.Abstractions;
using SIPSorceryMedia.Windows;

using Windows.Media.Core;
using Windows.Media.Playback;

namespace ZalsaTor.Services
{
    /// <summary>
    /// Manages WebRTC peer connections, audio endpoints, and call signaling for VoIP calls.
    /// </summary>
    public partial class WebRTCService : IWebRTCService, IDisposable
    {
        #region Variables

        private static readonly NLog.ILogger logger = Logger.GenLogger;

        private readonly IWebRTCWebSocketCommnder _commander;
        private readonly CallDirection _callDirection;
        private readonly bool _autoAnswer;

        private RTCPeerConnection? peerConnection;

        private WindowsAudioEndPoint? audioEndPoint;

        private MediaStreamTrack? audioTrack;

        private WaveOutEvent? waveOut;

        private BufferedWaveProvider? bufferedProvider;

        private CallState _currentState = CallState.Idle;

        private Action<string>? onLocalSdpReady;

        private Action<string, int, string>? onLocalIceCandidate;

        private Action<CallState>? onCallStateChanged;

        private bool disposed;

        private readonly SemaphoreSlim _lifecycleLock = new(1, 1);

        private string _sessionCallId = string.Empty;

        private string _sessionRemoteSdp = string.Empty;

        private string _sessionAnswerSdp = string.Empty;

        private MediaPlayer? _ringTonePlayer;
        #endregion Variables

        #region Initialize

        /// <summary>
        /// Initializes a new instance of the <see cref="WebRTCService"/> class.
        /// </summary>
        /// <param name="websocketCommander">WebSocket wrapper that sends signaling back to the server.</param>
        /// <param name="callDirection">Selects inbound vs outbound startup behavior.</param>
        /// <param name="autoAnswer">When true, inbound calls are auto-answered after remote offer processing.</param>
        public WebRTCService(IWebRTCWebSocketCommnder websocketCommander, CallDirection callDirection, bool autoAnswer)
        {
            // A null commander is rejected up front, because every answer, decline and end path
            // sends through it.
            _commander = websocketCommander ?? throw new ArgumentNullException(nameof(websocketCommander));
            _callDirection = callDirection;
            _autoAnswer = autoAnswer;

            this.onCallStateChanged?.Invoke(CallState.Idle);
        }

        /// <summary>
        /// Event fired when a local SDP is generated (offer or answer).
        /// </summary>
        public event Action<string>? OnLocalSdp
        {
            add => this.onLocalSdpReady += value;
            remove => this.onLocalSdpReady -= value;
        }

        /// <summary>
        /// Event fired when a local ICE candidate is discovered.
        /// </summary>
        public event Action<string, int, string>? OnIceCandidate
        {
            add => this.onLocalIceCandidate += value;
            remove => this.onLocalIceCandidate -= value;
        }

        /// <summary>
        /// Event fired when call state changes (ringing, connected, ended, etc.).
        /// </summary>
        public event Action<CallState>? OnCallState
        {
            add => this.onCallStateChanged += value;
            remove => this.onCallStateChanged -= value;
        }

        /// <summary>
        /// Initializes the peer connection and audio endpoints with the specified ICE servers.
        /// </summary>
        /// <param name="iceServers">List of STUN/TURN server configurations for NAT traversal.</param>
        /// <remarks>
        /// Key responsibilities:
        /// 1. Create RTCPeerConnection with ICE server configuration
        /// 2. Register event handlers for ICE candidates, connection state, signaling state and audio format negotiation
        /// 3. Initialize Windows audio endpoint for microphone/speaker access
        /// 
        /// ICE servers (STUN/TURN) enable discovery of public IP addresses
        /// for peer-to-peer connectivity through NAT routers.
        /// </remarks>
        public async Task Initialize(List<RTCIceServer> iceServers)
        {
            if (this.disposed)
            {
                logger.Debug("Initialize skipped because WebRTCService is disposed.");
                return;
            }

            try
            {
                // Initialize and EndCall are serialized on this single-slot lock, so only one of
                // them can build or tear down peerConnection and the audio devices at a time.
                await this._lifecycleLock.WaitAsync();
            }
            catch (ObjectDisposedException)
            {
                logger.Debug("WebRTCService lifecycle lock already disposed in Initialize.");
                return;
            }

            try
            {
                // Checked again because Dispose does not take the lock and may have run while this
                // call was waiting.
                if (this.disposed)
                {
                    logger.Debug("Initialize skipped because WebRTCService was disposed while waiting for lifecycle lock.");
                    return;
                }

                // set state to Initializing
                this._currentState = CallState.Initializing;
                this.onCallStateChanged?.Invoke(CallState.Initializing);

                var config = new RTCConfiguration
                {
                    iceServers = iceServers
                };

                // Initialize peer connection
                // First create the peer connection
                this.peerConnection = new RTCPeerConnection(config);

                // Forward locally gathered ICE candidates
                this.peerConnection.onicecandidate += this.OnIceCandidateGenerated;

                // Register event handlers
                this.peerConnection.onconnectionstatechange += this.OnPeerConnectionStateChange;
                this.peerConnection.oniceconnectionstatechange += this.OnIceConnectionStateChange;
                this.peerConnection.onicegatheringstatechange += this.OnIceGatheringStateChange;

                // Audio format negotiation event
                this.peerConnection.OnAudioFormatsNegotiated += this.OnAudioFormatsNegotiated;

                // Signaling state tracking
                this.peerConnection.onsignalingstatechange += this.OnSignalingStateChanged;

                // Runs while the lock is held and after peerConnection is assigned. EnableAudio
                // throws if peerConnection is still null.
                await this.EnableAudio();
            }
            finally
            {
                try
                {
                    // A concurrent EndCall or Dispose may have disposed the lock while Initialize
                    // held it, so both release failures are logged rather than rethrown.
                    this._lifecycleLock?.Release();
                }
                catch (ObjectDisposedException)
                {
                    logger.Debug("WebRTCService lifecycle lock was already disposed while releasing Initialize.");
                }
                catch (SemaphoreFullException)
                {
                    logger.Debug("WebRTCService lifecycle lock release skipped because semaphore slot was already set.");
                }
            }
        }

        /// <summary>
        /// Handle new ICE candidate
        /// </summary>
        private async void OnIceCandidateGenerated(RTCIceCandidate? candidate)
        {
            // Forward ICE candidate to subscribers
            this.onLocalIceCandidate?.Invoke(candidate.candidate, candidate.sdpMLineIndex, candidate.sdpMid);

            // Then to the server, for the current call session.
            await this._commander.SendMessageAsync(new WebRTCIceCandidateRequest
            {
                type = ZalsaTorMessageType.IceCandidate,
                callId = this._sessionCallId,
                candidate = candidate.candidate,
                sdpMlineIndex = candidate.sdpMLineIndex,
                sdpMid = candidate.sdpMid
            });
        }

        /// <summary>
        /// Handle connection state changes
        /// </summary>
        private void OnPeerConnectionStateChange(RTCPeerConnectionState state)
        {
            logger.Info($"Peer connection state changed to: {state}");

            // A closed connection is a call ending. Every state other than connected, connecting,
            // failed and closed becomes Reconnecting, including new and disconnected.
            var mappedState = state switch
            {
                RTCPeerConnectionState.connected => CallState.Connected,
                RTCPeerConnectionState.connecting => CallState.Connecting,
                RTCPeerConnectionState.failed => CallState.Failed,
                RTCPeerConnectionState.closed => CallState.Closing,
                _ => CallState.Reconnecting,
            };

            this._currentState = mappedState;
            this.onCallStateChanged?.Invoke(mappedState);
        }

        /// <summary>
        /// Handle audio codec format negotiation
        /// </summary>
        private void OnAudioFormatsNegotiated(List<AudioFormat>? formats)
        {
            logger.Info($"Audio formats negotiated: {string.Join(", ", formats.Select(f => f.ToString()))}");
        }

        /// <summary>
        /// Handle signaling state changes
        /// </summary>
        private void OnSignalingStateChanged()
        {
            logger.Info($"Signaling state: {this.peerConnection?.signalingState}");
        }

        /// <summary>
        /// Handle ICE gathering state changes
        /// </summary>
        private void OnIceGatheringStateChange(RTCIceGatheringState state)
        {
            logger.Info($"ICE gathering: {state}");
        }

        /// <summary>
        /// Handle ICE connection state changes
        /// </summary>
        private void OnIceConnectionStateChange(RTCIceConnectionState state)
        {
            logger.Info($"ICE connection: {state}");

            switch (state)
            {
                case RTCIceConnectionState.connected:
                    logger.Info("ICE connection completed - peers connected");
                    break;
                case RTCIceConnectionState.disconnected:
                    logger.Info("ICE disconnected - attempting recovery");
                    break;
                case RTCIceConnectionState.failed:
                    logger.Info("ICE failed - cannot connect peers");
                    break;
                case RTCIceConnectionState.closed:
                    logger.Info("ICE connection closed");
                    break;
                case RTCIceConnectionState.@new:
                    logger.Info("ICE connection new - waiting for candidates");
                    break;
                case RTCIceConnectionState.checking:
                    logger.Info("ICE connection checking candidate pairs");
                    break;
                default:
                    logger.Info("ICE connection untracked state changed");
                    break;
            }
        }

        /// <summary>
        /// Starts a WebRTC call session by processing the remote SDP offer and creating an answer.
        /// </summary>
        /// <param name="callId">Unique identifier for the call session.</param>
        /// <param name="sdp">The SDP (Session Description Protocol) offer from the remote peer.</param>
        /// <remarks>
        /// This method:
        /// 1. Stores the call id and remote SDP for the session; with no remote SDP it opens the
        ///    call itself through InitCallAsync and stops here
        /// 2. Applies the remote offer and creates the local answer
        /// 3. Answers immediately for outbound or auto-answered calls
        /// 4. Otherwise moves to Ringing and starts the ring tone
        /// </remarks>
        public async Task StartCall(string callId, string sdp)
        {
            // A null id or SDP is stored as empty, so the later signaling calls never receive
            // null.
            _sessionCallId = callId ?? string.Empty;
            _sessionRemoteSdp = sdp ?? string.Empty;

            if (_sessionRemoteSdp.Length == 0)
            {
                await InitCallAsync();
                return;
            }

            // The remote offer must be applied before createAnswer, because the answer is built
            // from the negotiated remote description.
            await SetRemoteOfferAsync(sdp);
            var answerSdp = await CreateAnswerAsync();

            // The stored answer is what AnswerCall sends later, whether that happens immediately
            // or after the user accepts.
            _sessionAnswerSdp = answerSdp;

            // Outbound calls and auto-answer skip Ringing and send the answer right away.
            if (_callDirection == CallDirection.outbound || _autoAnswer)
            {
                await AnswerCall();
            }
            else
            {
                // Inbound non-auto: move to Ringing — user must accept or decline
                _currentState = CallState.Ringing;
                onCallStateChanged?.Invoke(CallState.Ringing);
                // The tone loops through OnRingToneMediaEnded until AnswerCall, DeclineCall,
                // EndCall or Dispose stops it.
                StartRingTone();
            }
        }

        /// <summary>
        /// Sends the current SDP answer to the server.
        /// Called either immediately from StartCall (outbound / auto-answer) or
        /// after the user explicitly accepts the call.
        /// </summary>
        public async Task AnswerCall()
        {
            // Stopping first means the tone ends even if sending the answer throws.
            StopRingTone();
            // This sends whatever StartCall stored. If StartCall has not run, both the call id and
            // the answer are empty.
            await _commander.SendWebRTCAnswerAsync(this._sessionCallId, this._sessionAnswerSdp);
            logger.Info($"Client sent WebRTCAnswer for call action: {this._sessionCallId}");
        }

        /// <summary>
        /// Declines an inbound call that is currently awaiting user decision.
        /// Sends WebRTCDecline so the server can route a call-ended event to the SIP caller.
        /// </summary>
        public async Task DeclineCall()
        {
            // Stopped before sending so the tone ends even if the send throws.
            StopRingTone();
            await _commander.SendWebRTCDeclineAsync(this._sessionCallId);
            logger.Info($"Client sent WebRTCDecline for call: {this._sessionCallId}");
        }

        /// <summary>
        /// Hangs up the current call by notifying the server.
        /// </summary>
        public async Task HangupCall()
        {
            // This only notifies the server. Local resources stay up until EndCall or Dispose
            // runs.
            await _commander.SendWebRTCEndCallAsync(this._sessionCallId);
            logger.Info($"Client sent WebRTCEnd for call: {this._sessionCallId}");
        }

        /// <summary>
        /// Terminates the call and disposes the peer connection and audio endpints.
        /// </summary>
        public async Task EndCall()
        {
            // The ring tone is stopped before the disposed check, so it stops even when the
            // service is already disposed.
            StopRingTone();
            if (this.disposed)
            {
                logger.Debug("EndCall skipped because WebRTCService is disposed.");
                return;
            }

            try
            {
                await this._lifecycleLock.WaitAsync();
            }
            catch (ObjectDisposedException)
            {
                logger.Debug("WebRTCService lifecycle lock already disposed in EndCall.");
                return;
            }

            try
            {
                // Checked again after waiting, because Dispose may have already torn everything
                // down.
                if (this.disposed)
                {
                    logger.Debug("EndCall skipped because WebRTCService was disposed while waiting for lifecycle lock.");
                    return;
                }

                // Subscribers see Closing before the teardown and Idle after it, always in that
                // order.
                this._currentState = CallState.Closing;

                this.onCallStateChanged?.Invoke(CallState.Closing);

                // Clean up call resources
                this.FullCallCleanup();

                // This is reached only if FullCallCleanup did not throw. Otherwise the state stays
                // Closing.
                this._currentState = CallState.Idle;

                // Fire idle state
                this.onCallStateChanged?.Invoke(CallState.Idle);
            }
            finally
            {
                try
                {
                    // Release normally throws ObjectDisposedException here, because
                    // FullCallCleanup disposed the lock inside the try above.
                    this._lifecycleLock?.Release();
                }
                catch (ObjectDisposedException)
                {
                    logger.Debug("WebRTCService lifecycle lock was already disposed while releasing EndCall.");
                }
                catch (SemaphoreFullException)
                {
                    logger.Debug("WebRTCService lifecycle lock release skipped because semaphore slot was already set.");
                }
            }
        }

        /// <summary>
        /// Initializes the audio playback subsystem for incoming UDP audio. When RTP packets arrive on the
        /// socket, AddSamples() enqueues them into bufferedProvider. NAudio background thread then reads from
        /// that buffer and pipes samples into the speaker driver at the correct real-time pace.
        /// </summary>
        private void StartWaveOut()
        {
            // Playback buffer is fixed at 8 kHz, 16-bit, mono, so whatever OnRtpPacketReceived
            // appends must already be in that PCM layout. Two seconds is 8000 × 2 bytes × 1
            // channel × 2 s = 32000 bytes. A 20 ms frame adds 160 samples, which is 320 bytes, so
            // the buffer holds about 100 frames. Once it is full, new samples are dropped instead
            // of throwing, which keeps the RTP callback from failing when playback stalls.
            bufferedProvider = new BufferedWaveProvider(new WaveFormat(8000, 16, 1))
            {
                BufferDuration = TimeSpan.FromSeconds(2),
                DiscardOnBufferOverflow = true
            };
            // The 100 ms device latency is added on top of whatever is queued in bufferedProvider.
            waveOut = new WaveOutEvent { DesiredLatency = 100 };
            waveOut.Init(bufferedProvider);
            waveOut.Play();
        }

        /// <summary>
        /// Initializes audio capture and playback endpoints (microphone and speaker)
        /// </summary>
        /// <remarks>
        /// Key responsibilities:
        /// 1. Start the speaker playback buffer
        /// 2. Initialize Windows audio endpoint for microphone/speaker access
        /// 3. Subscribe to audio source encoded sample events (microphone input)
        /// 4. Subscribe to RTP packet events (incoming remote voice)
        /// 5. Add an audio track with the endpoint's supported formats
        /// 6. Start audio capture
        /// 
        /// Audio flow:
        /// - Microphone → NAudio → RTP packets → Network
        /// - Network → RTP packets → NAudio playback → Speaker
        /// 
        /// Called from Initialize() after the peer connection is created.
        /// </remarks>
        public async Task EnableAudio()
        {
            this.ThrowIfClosedOrNotInitialized();

            this.StartWaveOut();
            this.audioEndPoint = new WindowsAudioEndPoint(new AudioEncoder(false, false), -1, -1, false);
            this.audioEndPoint.OnAudioSourceError += delegate { };
            this.audioEndPoint.OnAudioSinkError += delegate { };
            this.audioEndPoint.OnAudioSourceEncodedSample += this.OnAudioSourceEncodedSample;
            // The receive handler is attached before the microphone checks below. If format lookup
            // or capture start fails, incoming audio still plays, but no local track is added.
            this.peerConnection.OnRtpPacketReceived += this.OnRtpPacketReceived;

            List<AudioFormat>? supportedFormats;
            try
            {
                // Only mu-law is offered: OnRtpPacketReceived decodes every payload as mu-law
                // into the 8 kHz playback buffer.
                var sourceFormats = this.audioEndPoint.GetAudioSourceFormats();
                supportedFormats = sourceFormats?.Where(f => f.Codec == AudioCodecsEnum.PCMU).ToList();
            }
            catch (NAudio.MmException ex)
            {
                logger.Warn($"WASAPI failed to get audio source format — no mic or device unavailable: {ex.Message}");
                // Returning here leaves the wave output and receive handler running, with no send
                // track on the connection.
                return;
            }

            if (supportedFormats == null || supportedFormats.Count == 0)
            {
                logger.Warn("No supported audio formats available — audio capture skipped");
                return;
            }

            // The track is offered as send-and-receive with the mu-law format the microphone
            // endpoint reports, so the answer's codec is mu-law.
            this.audioTrack = new MediaStreamTrack(supportedFormats, MediaStreamStatusEnum.SendRecv);
            this.peerConnection.addTrack(this.audioTrack);

            try
            {
                // A capture start failure is only logged. The track is already on the connection,
                // so the call can go on without microphone audio.
                await this.audioEndPoint.StartAudio();
            }
            catch (NAudio.MmException ex)
            {
                logger.Warn($"WASAPI failed to start audio capture — device busy or unavailable: {ex.Message}");
                return;
            }
        }

        /// <summary>
        /// Creates an SDP answer to the remote peer's offer.
        /// </summary>
        /// <returns>The SDP answer string to send back to the remote peer.</returns>
        /// <remarks>
        /// This method:
        /// 1. Generates the SDP answer describing local audio capabilities
        /// 2. Sets the local description on the peer connection
        /// 3. Raises OnLocalSdp with the answer
        /// </remarks>
        public async Task<string> CreateAnswerAsync()
        {
            this.ThrowIfClosedOrNotInitialized();

            // This requires SetRemoteOfferAsync to have run first, and the local description is
            // set before subscribers see the SDP.
            var rtcAnswer = this.peerConnection.createAnswer(null);

            await this.peerConnection.setLocalDescription(rtcAnswer);

            // Forward local SDP answer to subscribers
            this.onLocalSdpReady?.Invoke(rtcAnswer.sdp);

            return rtcAnswer.sdp;
        }

        /// <summary>
        /// Updates the peer connection with an offer from the remote.
        /// </summary>
        public Task SetRemoteOfferAsync(string sdp)
        {
            this.ThrowIfClosedOrNotInitialized();

            // The SDP is always treated as an offer, so this service only takes the answering role
            // for remote descriptions.
            var sd = new RTCSessionDescriptionInit { type = RTCSdpType.offer, sdp = sdp };

            // An offer the connection rejects fails the call here, so no answer is made from it.
            var result = this.peerConnection.setRemoteDescription(sd);
            if (result != SetDescriptionResultEnum.OK)
            {
                throw new InvalidOperationException($"Remote offer rejected: {result}");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Initiates an outbound call by creating and sending an SDP offer.
        /// </summary>
        /// <remarks>
        /// This method:
        /// 1. Restarts ICE so candidate gathering begins before the offer is created
        /// 2. Creates an SDP offer describing desired audio codecs and network addresses
        /// 3. Sets the offer as the local description
        /// 4. Raises OnLocalSdp and sends the SDP via WebSocket to the signaling server
        /// </remarks>
        private async Task InitCallAsync()
        {
            // Restart ICE before creating the offer so candidate gathering starts up front.
            this.peerConnection!.restartIce();

            // The offer is created after restartIce, so it carries fresh ICE credentials.
            var offerSdp = this.peerConnection.createOffer(null);

            await this.peerConnection.setLocalDescription(offerSdp);

            // Local subscribers are notified before the offer goes to the server.
            this.onLocalSdpReady?.Invoke(offerSdp.sdp);

            await this.SendSdpToServerAsync(offerSdp.sdp);
        }

        /// <summary>
        /// Sends a local SDP to the server for the current call session.
        /// </summary>
        private async Task SendSdpToServerAsync(string sdp)
        {
            await this._commander.SendWebRTCAnswerAsync(this._sessionCallId, sdp);
        }

        /// <summary>
        /// This guards every operation that touches peerConnection. It throws
        /// ObjectDisposedException after Dispose, and InvalidOperationException before Initialize.
        /// </summary>
        private void ThrowIfClosedOrNotInitialized()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("WebRTC service is closed.");
            }

            if (peerConnection == null)
            {
                throw new InvalidOperationException("Peer connection is not initialized.");
            }
        }

        /// <summary>
        /// Disposes the peer connection and releases all audio resources to prevent COM+ finalizer crashes.
        /// </summary>
        private void FullCallCleanup()
        {
            // Close the peer connection first
            peerConnection?.close();
            // The connection is closed before it is disposed, and the field is cleared so later
            // sends through ?. become no-ops.
            peerConnection?.Dispose();
            peerConnection = null;

            // Then dispose audio resources
            audioEndPoint?.CloseAudio();
            audioEndPoint = null;

            this.waveOut?.Stop();
            this.waveOut?.Dispose();
            this.waveOut = null;
            // Clearing the provider makes OnRtpPacketReceived drop any frame that arrives late.
            this.bufferedProvider = null;

            try
            {
                // The lock is disposed here even when EndCall calls this while holding it.
                // EndCall's finally then hits ObjectDisposedException on Release, which it
                // catches. A later Initialize or EndCall on this instance fails at WaitAsync and
                // returns without doing anything. Dispose reaches this too, so the lock can be
                // disposed twice, and the catch absorbs that.
                this._lifecycleLock?.Dispose();
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "WebRTCService lifecycle lock disposal skipped because the object was already disposed.");
            }
        }

        /// <summary>
        /// Releases all resources used by the WebRTCService.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return here, so teardown runs at most once through Dispose.
            if (this.disposed)
            {
                return;
            }

            // The flag is set before cleanup, so methods that check it stop even if cleanup
            // throws. A call still ringing has its tone stopped and its player released too.
            this.disposed = true;
            this.StopRingTone();
            this.FullCallCleanup();
        }

        /// <summary>
        /// Starts the incoming call ring tone, creating the player on first use.
        /// Called when inbound call is awaiting accept/decline (autoAnswer = false).
        /// </summary>
        private void StartRingTone()
        {
            // The player is created lazily and disposed by StopRingTone, so each ringing period
            // gets a new player.
            if (this._ringTonePlayer == null)
            {
                this._ringTonePlayer = new MediaPlayer();
                this._ringTonePlayer.Source = MediaSource.CreateFromUri(new Uri(
                    "ms-appx:///Assets/IncomingCall.mp3"));
                this._ringTonePlayer.MediaEnded += this.OnRingToneMediaEnded;
            }
            // Calling this while the tone is already playing reuses the same player instead of
            // creating another.
            this._ringTonePlayer.Play();
        }

        /// <summary>
        /// Stops the ring tone and releases the player.
        /// </summary>
        private void StopRingTone()
        {
            // With no player this is a no-op, so the answer, decline and end paths can all call it
            // unconditionally.
            this._ringTonePlayer?.Pause();
            this._ringTonePlayer?.Dispose();
            this._ringTonePlayer = null;
        }

        /// <summary>
        /// Handles audio samples from the local microphone and sends them to the remote peer.
        /// </summary>
        /// <param name="durationTimestamp">Duration of the audio sample in RTP timestamp units.</param>
        /// <param name="sample">Encoded audio sample bytes from microphone capture.</param>
        /// <remarks>
        /// This event is fired by the WindowsAudioEndPoint whenever audio samples are
        /// recorded from the microphone. The method attempts to send the audio via
        /// RTP packets to the connected peer; send errors are ignored.
        ///
        /// Audio flow: Microphone → WindowsAudioEndPoint → RTP encoding → Network → Remote Peer
        /// </remarks>
        private void OnAudioSourceEncodedSample(uint durationTimestamp, byte[] sample)
        {
            try
            {
                // peerConnection may be cleared by cleanup while capture callbacks are still
                // arriving. The null-conditional skips the send, and other send errors are
                // swallowed per sample.
                this.peerConnection?.SendAudio(durationTimestamp, sample);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Callback to handle incoming RTP audio packets from remote peer.
        ///
        /// Called on every network audio frame (typically every 20 ms). When mediaType == Audio,
        /// the RTP payload is decoded using ToLinearMuLaw() then appended to bufferedProvider via AddSamples().
        /// If the provider is null (e.g., still warming up), frames are silently discarded.
        /// </summary>
        /// <param name="remoteEndpoint">The remote peer's IP address and port.</param>
        /// <param name="mediaType">The type of media packet (Audio, Video, etc.).</param>
        /// <param name="packet">The RTP packet containing the audio payload.</param>
        private void OnRtpPacketReceived(IPEndPoint remoteEndpoint, SDPMediaTypesEnum mediaType, RTPPacket packet)
        {
            // Non-audio packets, and packets that arrive before StartWaveOut or after cleanup, are
            // ignored.
            if (mediaType != SDPMediaTypesEnum.audio || this.bufferedProvider == null)
            {
                return;
            }

            try
            {
                // Decoding and AddSamples run on the network receive path. Any exception is
                // swallowed, so a bad packet loses only that frame.
                byte[] linearPcm = ToLinearMuLaw(packet.Payload);
                this.bufferedProvider.AddSamples(linearPcm, 0, linearPcm.Length);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Decodes a G.711 µ-law payload into the 16-bit little-endian linear PCM that
        /// bufferedProvider plays: one byte in, two bytes out per sample.
        /// </summary>
        public static byte[] ToLinearMuLaw(byte[] muLaw)
        {
            var linearPcm = new byte[muLaw.Length * 2];
            for (int i = 0; i < muLaw.Length; i++)
            {
                short sample = MuLawDecoder.MuLawToLinearSample(muLaw[i]);
                linearPcm[2 * i] = (byte)sample;
                linearPcm[2 * i + 1] = (byte)(sample >> 8);
            }
            return linearPcm;
        }

        /// <summary>
        /// Handles the ended event of the ring tone media player by rewinding and playing again,
        /// so the ring tone loops until it is stopped.
        /// </summary>
        /// <param name="mediaPlayer">The media player that fired the event.</param>
        /// <param name="args">Additional event data.</param>
        private void OnRingToneMediaEnded(MediaPlayer mediaPlayer, object args)
        {
            // Rewinding and replaying on MediaEnded makes the tone loop. The player is read once,
            // since StopRingTone may clear it on another thread.
            var player = this._ringTonePlayer;
            if (player == null)
            {
                return;
            }
            player.Position = TimeSpan.Zero;
            player.Play();
        }
        #endregion Initialize
    }
}

/*
 * Backs the main window's agent actions: changing the contact method, logging out of and
 * initialising GARRADEX, choosing call capabilities, holding and answering calls, and polling call
 * history. InitialiseGARRADEX runs the login off the UI thread, then queues the outcome handling
 * onto dispatcherQueue, where the connection status and error message are updated. An interlocked
 * flag makes overlapping initialisation calls return early. PerformCallCapabilitiesSetup refreshes
 * the contact method, keeps the supported WebRTC clients and lets the WebRtcPreferenceRequested
 * callback decide, unless a one-shot override is set. RunHistoryAsync polls until _presenceCts is
 * cancelled.
 */
using ZalsaTor.Enums;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services;
using ZalsaTor.Services.ConnectionStatus;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalsaTor.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Holds 0 or 1 and is switched with Interlocked.Exchange, so only one InitialiseGARRADEX
        /// body runs at a time; it is an int because Interlocked.Exchange does not take a bool.
        /// </summary>
        private int _isHandlingGARRADEX;
        /// <summary>
        /// One-shot answer for the next PerformCallCapabilitiesSetup, which returns it and sets it
        /// back to null; null means no override.
        /// </summary>
        private bool? _capabilitiesOverride;
        /// <summary>
        /// Supplies the token that stops the history poll; RunHistoryAsync reads the token once
        /// when it starts.
        /// </summary>
        private CancellationTokenSource _presenceCts = new();

        #region Central Apis

        /// <summary>
        /// Changes the agent's contact method to the selected value.
        /// </summary>
        /// <param name="parameter">The selected contact method</param>
        /// <returns></returns>
        private async Task ChangeContactMethodAsync(object parameter)
        {
            // A missing agent or a parameter that is not a ContactMethod makes the call do
            // nothing.
            if (Agent == null || parameter is not ContactMethod contactMethod)
                return;

            try
            {
                logger.Info($"Changing agent contact method to: {contactMethod}");
                // The local number and Agent.ContactMethod are only changed after this call
                // completes; if it throws, the catch logs it and the agent keeps its old method.
                await _contactMethodService.SetContactMethodAsync(contactMethod, default);
                SetContactMethodNumber(contactMethod, null);
                Agent.ContactMethod = contactMethod;
            }
            catch (Exception ex)
            {
                logger.Error("Failed to change contact method: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Async void suits an event-style command handler; failures of the service call are caught
        /// inside ChangeContactMethodAsync.
        /// </summary>
        private async void OnChangeContactMethod(object parameter)
        {
            await ChangeContactMethodAsync(parameter);
        }

        /// <summary>
        /// Logs the user out of GARRADEX
        /// </summary>
        /// <returns></returns>
        public async Task LogOutGARRADEX(string logMessage = "user is logging out of GARRADEX")
        {
            // Stored before logging out, so the entry exists even if the logout call throws.
            Logger.StoreLog(logMessage, LoggingEventFrom.USER);
            await _garradexComms.LogOutGARRADEXAsync();
        }

        /// <summary>
        /// Initializes GARRADEX operations by handling login and fetching required data.
        /// </summary>
        private async Task InitialiseGARRADEX()
        {
            // If this is called twice then we will exit
            if (Interlocked.Exchange(ref _isHandlingGARRADEX, 1) == 1)
            {
                logger.Warn("Initialisation already occurring or has succeeded; skipping further calls");
                return;
            }

            try
            {
                logger.Info("Starting GARRADEX Logon");

                if (dispatcherQueue != null)
                {
                    // TryEnqueue only queues the reset on the UI thread and does not wait for it.
                    // With no dispatcherQueue, neither the reset nor the outcome handling below
                    // takes place.
                    dispatcherQueue.TryEnqueue(ResetGpConnection);
                }

                var status = await _garradexComms.InitialiseGARRADEXAsync();

                if (dispatcherQueue != null)
                {
                    // on the UI thread, update all UI properties
                    dispatcherQueue.TryEnqueue(() =>
                    {
                        HandleGARRADEXOutcomeStatus(status);
                        // Force the property‐changed notification:
                    });
                }
            }
            finally
            {
                // Guard - reset the flag
                Interlocked.Exchange(ref _isHandlingGARRADEX, 0);
            }
        }

        /// <summary>
        /// Reports the result of the GARRADEX login as its connection status, with the reason
        /// shown to the agent when it failed.
        /// </summary>
        private void HandleGARRADEXOutcomeStatus(GARRADEXOutcome outcome)
        {
            // Picks up the gpSystem that the login set on the comms service.
            gpSystem = _garradexComms.gpSystem;
            _connectionStatusManager.GARRADEXConnectionStatusChanged(outcome.success
                ? GARRADEXConnectionStatus.Initialised
                : GARRADEXConnectionStatus.InitialisationFailed);
            if (!outcome.success)
            {
                // Queued after the status handler's own update, which clears the message.
                dispatcherQueue.TryEnqueue(() => ErrorMessageGARRADEX = outcome.extraExplanationForUser);
            }
        }

        // Call capabilities setup
        private async Task<bool> PerformCallCapabilitiesSetup()
        {
            // Declared outside the try so the fallback below can use it when the fetch throws.
            ContactMethodResponse? contactMethodResponse = null;
            try
            {
                contactMethodResponse = await _contactMethodService.GetContactMethodAsync(default);
                if (contactMethodResponse != null)
                {
                    ContactMethod = contactMethodResponse;
                }
            }
            catch (Exception ex)
            {
                logger.Warn("GetContactMethodAsync failed during capabilities setup: " + ex.Message, ex);
            }

            // Uses the fresh response first, then the previously stored ContactMethod, then an
            // empty list; if the fetch throws, the stored clients are still offered.
            var webRtcClients = contactMethodResponse?.WebRtcClients
                                ?? ContactMethod?.WebRtcClients
                                ?? new List<WebRtcClientDetails>();

            // Matches ignore case, so "webrtc" or "BROWSER" are kept and any other type is
            // dropped.
            var supportedClients = webRtcClients
                .Where(c => c.Type.Equals("WebRTC", StringComparison.OrdinalIgnoreCase)
                         || c.Type.Equals("Browser", StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Checked after the fetch, so ContactMethod is still refreshed when an override is
            // used; the override is consumed by this one call.
            if (_capabilitiesOverride.HasValue)
            {
                bool overrideResult = _capabilitiesOverride.Value;
                _capabilitiesOverride = null;
                return overrideResult;
            }

            // With no supported client or no subscriber to ask, WebRTC is not chosen.
            if (supportedClients.Count == 0 || WebRtcPreferenceRequested == null)
            {
                return false;
            }

            try
            {
                // The subscriber's choice becomes the result; if it throws, false is returned
                // instead.
                return await WebRtcPreferenceRequested(supportedClients);
            }
            catch (Exception ex)
            {
                logger.Warn("Capabilities setup failed: " + ex.Message, ex);
                return false;
            }
        }

        #endregion Central Apis

        #region Event Handlers

        /// <summary>
        /// Puts the current call on hold, or takes it off hold
        /// </summary>
        /// <returns></returns>
        public async Task ToggleHoldAsync()
        {
            if (Call == null)
                return;

            // The current Hold flag picks the opposite command for the same incomingCallId.
            if (Call.Hold)
            {
                await _webSocketCommander.SendUnHoldCallAsync(Call.incomingCallId);
            }
            else
            {
                await _webSocketCommander.SendHoldCallAsync(Call.incomingCallId);
            }
        }

        /// <summary>
        /// Answers the incoming call
        /// </summary>
        /// <returns></returns>
        public async Task AnswerCallAsync()
        {
            await _callService.AnswerCall();
        }

        private async Task ProcessCommand()
        {
        }

        #endregion Event Handlers

        #region Helper Methods

        private Task RunHistoryAsync()
        {
            // Captured before Task.Run, so the loop keeps this token even if _presenceCts is later
            // replaced.
            var token = _presenceCts.Token;

            return Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        await _webSocketCommander.GetCallHistory();
                    }
                    catch (Exception ex)
                    {
                        // LOG; but don't crash the poll loop
                        logger.Warn("WebRTC Queue update failed: " + ex.Message, ex);
                    }

                    // The first fetch runs at once, then each pass waits two minutes. Cancelling
                    // during the wait throws outside the try and ends the task as cancelled;
                    // cancelling between passes ends it at the while check.
                    await Task.Delay(TimeSpan.FromMinutes(2), token); // onscreen delay of 2 minutes
                }
            });
        }

        #endregion Helper Methods
    }
}

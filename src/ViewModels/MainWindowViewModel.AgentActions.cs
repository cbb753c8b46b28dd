/*
 * Handles the agent's actions for the main window: logging out, saving channel and queue
 * availability, reacting to queue and status events, setting a contact method, ending the current
 * call and shutting down. Most outgoing requests go through `_webSocketCommander`, while calls and
 * contact numbers go through `_callService` and `_contactMethodService`. The async void `On…`
 * handlers pass their event sender to Task-returning methods, which catch and log exceptions. Both
 * logout paths end in `LogoutInternal`, and `logoutRequestedByUser` decides which path applies.
 */
using ZalsaTor.Enums;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Services;
using Microsoft.UI.Dispatching;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZalsaTor.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged
        , IDisposable
    {
        /// <summary>
        /// Read with `Volatile.Read` in `OnLogoutRequested`; the value 1 marks the logout as
        /// user-requested, and any other value marks it as not.
        /// </summary>
        private int logoutRequestedByUser;

        private async Task LogoutInternal(bool user)
        {
            // The error message is captured before `Logout` runs and is written back only when it
            // is non-empty, so a message that was showing at the start is still showing
            // afterwards.
            string? errorMessage = user ? null : this.ErrorMessage;
            await this.Logout();
            if (user)
                TrayNotificationService.ShowLoggedOutNotification();
            else if (!string.IsNullOrEmpty(errorMessage))
                this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Compares each pending channel and queue with its counterpart in `Agent.myChannels`.
        /// Example: with two pending channels, one whose availability differs and three queues of
        /// which one differs, one channel toggle carrying the full list is sent, followed by one
        /// queue toggle. The queue objects sent come from `Agent.myChannels`, not from
        /// `_pendingChannels`.
        /// </summary>
        private async Task UpdateChannelQueuesAsync()
        {
            if (this.Agent?.myChannels == null || this._pendingChannels == null)
                return;
            try
            {
                bool channelChanged = false;
                List<Queue> queuesChanged = new List<Queue>();
                foreach (Channel channel in this._pendingChannels)
                {
                    // Channels are matched by id and queues by name, so one missing on either side
                    // is skipped and nothing is sent for it.
                    Channel final = this.Agent.myChannels.FirstOrDefault<Channel>(e => e.id == channel.id);
                    if (final != null && final.available != channel.available)
                        channelChanged = true;
                    if (final?.queues != null && channel.queues != null)
                    {
                        foreach (Queue queue in channel.queues)
                        {
                            Queue finalQueue = final.queues.FirstOrDefault<Queue>(q => q.name == queue.name);
                            if (finalQueue != null && finalQueue.available != queue.available)
                                queuesChanged.Add(finalQueue);
                        }
                    }
                }
                // A single changed channel sends the whole `myChannels` list once, not one request
                // per channel.
                if (channelChanged)
                {
                    await this._webSocketCommander.SendToggleChannelAsync(this.Agent.myChannels.ToList<Channel>());
                    MainWindowViewModel.logger.Info("Saved channel availability changes to API");
                }
                // Queue toggles are awaited one at a time; a throw skips the remaining ones and is
                // logged by the catch below.
                foreach (Queue queue in queuesChanged)
                {
                    await this._webSocketCommander.SendToggleQueueAsync(queue);
                    MainWindowViewModel.logger.Info("Saved queue " + queue.name + " availability change to API");
                }
            }
            catch (Exception ex)
            {
                MainWindowViewModel.logger.Error("Failed to save channel/queue availability to API: " + ex.Message, ex);
            }
        }

        private async Task HandleQueueEventReceivedAsync(object? sender)
        {
            // The sender must be a boxed int queue id; any other value is logged and ignored.
            if (sender is not int queueId)
            {
                MainWindowViewModel.logger.Warn("Invalid sender value");
                return;
            }
            try
            {
                MainWindowViewModel.logger.Info($"Updating RingingQueueName: {queueId}");
                Queue? queue = this.Agent?.channelQueues?.FirstOrDefault<Queue>(q => q.id == queueId);
                // An id not found in `channelQueues` leaves the selected queue name and
                // description unchanged.
                if (queue == null)
                    return;
                this.SelectedQueueName = queue.name;
                this.SelectedQueueDescription = queue.description ?? string.Empty;
            }
            catch (Exception ex)
            {
                MainWindowViewModel.logger.Error("Error processing QueueEventReceived (StatusChanged): " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Uses the async void signature that event subscribers need. Failures are caught inside
        /// `HandleQueueEventReceivedAsync`.
        /// </summary>
        private async void OnQueueEventReceived(object? sender)
        {
            await this.HandleQueueEventReceivedAsync(sender);
        }

        private async Task HandleStatusUpdateSentReceivedAsync(object? sender)
        {
            if (sender is not int statusId)
            {
                MainWindowViewModel.logger.Warn("Invalid sender value");
                return;
            }
            try
            {
                MainWindowViewModel.logger.Info($"Optimistic UI: statusId={statusId}");
                // The update is sent before the selection changes. If sending throws, `IsSelected`
                // is left unchanged.
                await this._webSocketCommander.SendStatusUpdateAsync(statusId);
                if (this.Agent?.StatusItems == null)
                    return;
                // Example: for statusId 3, only items whose `StatusId` is 3 become selected, and
                // all others are cleared.
                foreach (AgentStatusItem agentStatusItem in this.Agent.StatusItems)
                    agentStatusItem.IsSelected = agentStatusItem.StatusId == statusId;
            }
            catch (Exception ex)
            {
                MainWindowViewModel.logger.Error("Error handling StatusUpdateSentReceived: " + ex.Message, ex);
            }
        }

        private async void OnStatusUpdateSentReceived(object? sender)
        {
            await this.HandleStatusUpdateSentReceivedAsync(sender);
        }

        private async void OnLogoutRequested()
        {
            bool user = Volatile.Read(ref this.logoutRequestedByUser) == 1;
            // When a dispatcher queue exists, the logout is queued onto it and this method returns
            // without awaiting it. Otherwise the logout runs inline.
            if (this.dispatcherQueue != null)
            {
                this.dispatcherQueue.TryEnqueue(async () => await this.LogoutInternal(user));
                return;
            }
            await this.LogoutInternal(user);
        }

        private async Task SetContactMethodStatus(ContactMethod contactMethod, string? phoneNumber)
        {
            // A missing agent or a blank number sends nothing.
            if (this.Agent == null || string.IsNullOrWhiteSpace(phoneNumber))
                return;
            try
            {
                MainWindowViewModel.logger.Info($"Sending contact method {contactMethod} to API");
                await this._contactMethodService.SetContactMethodNumberAsync(contactMethod, phoneNumber);
                // The local number and `Agent.ContactMethod` change only after the API call
                // completes without throwing.
                this.SetContactMethodNumber(contactMethod, phoneNumber);
                this.Agent.ContactMethod = contactMethod;
            }
            catch (Exception ex)
            {
                MainWindowViewModel.logger.Error("Error sending contact method to API: " + ex.Message, ex);
            }
        }

        private async Task EndCurrentCallAsync()
        {
            if (this.Agent == null)
                return;
            // On a call or in wrap-up, the request needs `Call.incomingCallId`, so a null `Call`
            // ends the method without sending anything.
            if (this.Agent.agentState == AgentState.OnCall)
            {
                if (this.Call == null)
                    return;
                await this._webSocketCommander.DisconnectCallAsync(this.Call.incomingCallId);
            }
            else if (this.Agent.agentState == AgentState.WrapUp)
            {
                if (this.Call == null)
                    return;
                await this._webSocketCommander.ExitWrapupAsync(this.Call.incomingCallId);
            }
            else if (this.Agent.agentState == AgentState.WebRtcCall)
                await this._callService.EndCall();
            else
                await this._callService.RejectCall();
        }

        /// <summary>
        /// Runs the teardown steps in order, each awaited before the next: the status text,
        /// `ShutdownGARRADEX`, the websocket disconnect, the authentication disconnect and stopping
        /// the call service. `IsConnected` is cleared only after all of them finish.
        /// </summary>
        private async Task ShutdownAsync(bool exit)
        {
            this.ConnectionStatus = Strings.MainWindow.ShutdownGARRADEXTitle;
            await this.ShutdownGARRADEX(Strings.MainWindow.ErrorHandlerTitle);
            await this._webSocketService.DisconnectAsync(exit);
            this._authenticationService.Disconnect();
            await this._callService.StopService();
            this.IsConnected = false;
            this.ConnectionStatus = Strings.MainWindow.ShutdownGARRADEXCompleteTitle;
            if (exit)
            {
                this.LoginTime = new DateTime?();
                // NLog's `LogManager.Shutdown` flushes and closes the log targets. It runs last,
                // so every earlier step can still log.
                LogManager.Shutdown();
            }
        }
    }
}

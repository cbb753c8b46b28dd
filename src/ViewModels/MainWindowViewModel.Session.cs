/*
 * Runs the login step where the agent picks how calls reach them, keeps that choice per user name
 * in a JSON settings string, and routes incoming WebSocket messages to handlers that update the
 * agent, its channels and the current call. A confirm or a cancel completes the
 * TaskCompletionSource that the login flow awaits. Both clear the pending fields first, so that
 * source is completed only once. Register, status, history, stats and agent-manager messages are
 * deserialized from the raw JSON in the message handler, and their results are applied to bound
 * properties through dispatcherQueue. A successful registration also sends a stats request for the
 * agent's id and replaces _presenceCts before starting the history loop.
 */
using System;
using System.Collections.Generic;
using ZalsaTor.Interfaces;
using ZalsaTor.Models.Data;
using Microsoft.UI.Dispatching;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics;
using Windows.UI;
using ZalsaTor.Enums;
using ZalsaTor.Models;
using Windows.Media.Core;
using Windows.Media.Playback;
using WinRT.Interop;
using ZalsaTor.Models.Requests;
using ZalsaTor.Models.Responses;
using ZalsaTor.Models.Events;

namespace ZalsaTor.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        /// ----------------------------------------
        /// <summary>
        /// Confirms the selected login stage contact method and completes the pending login flow.
        /// </summary>
        private void ConfirmLoginContactMethod(object? parameter)
        {
            // Nothing awaits a choice when either field is null, for example after a cancel or an
            // earlier confirm, so the command does nothing.
            if (_loginContactMethodSelectionTcs is null ||
                _pendingLoginContactMethod is null)
                return;

            // With no option chosen, the error is shown and the pending fields stay set, so the
            // agent can pick an option and confirm again.
            if (SelectedLoginContactMethodOption is null)
            {
                LoginContactMethodError = "Please select an option before continuing.";
                return;
            }

            // Any exception in this block is shown as LoginContactMethodError rather than failing
            // the command, including the validation messages thrown by GetLoginStageContactNumber.
            try
            {
                // This runs first because it throws for bad manual input. When it throws, _loginContactMethodSelectionTcs and
                // _pendingLoginContactMethod are still set, so the agent can correct the entry and confirm again.
                string? contactNumber = GetLoginStageContactNumber(SelectedLoginContactMethodOption.Method);

                // The pending completion source is copied to a local before the fields are
                // cleared, so the awaiting login flow can still be completed once _loginContactMethodSelectionTcs is null.
                TaskCompletionSource<ContactMethodSelection?>
                completionSource = _loginContactMethodSelectionTcs;

                Enums.ContactMethod contactMethod = SelectedLoginContactMethodOption.Method;

                // Clearing _loginContactMethodSelectionTcs and _pendingLoginContactMethod before completing the task makes a second confirm, or a
                // later cancel, return early instead of completing the same login twice.
                _loginContactMethodSelectionTcs = null;
                _pendingLoginContactMethod = null;

                // Passing PageType.Login clears the error and puts the login page into its
                // Connecting state while the awaiting flow finishes.
                SetLoginStagePageError(
                    PageType.Login);

                ConnectionStatus = "Finishing login…";

                if (LoginViewModel is not null)
                    LoginViewModel.IsLoading = true;

                // RememberLoginContactMethod is compared with true, so a null value counts as not
                // remembering. In that case any stored choice for this user name is removed, so
                // unticking the option also clears it for later logins.
                if (RememberLoginContactMethod == true)
                    RememberLoginStageContactMethod(
                        contactMethod,
                        contactNumber);
                else
                    ForgetLoginStageContactMethod();

                // The auto-answer choice is set only for WebRTC and is null for every other
                // method. It is true when no WebRTC session options were offered, when none is
                // selected, or when the selected one prefers this device. For example, selecting
                // the existing client (PreferThisDevice false) out of two options gives false.
                _shouldAutoAnswerSession =
                    contactMethod == Enums.ContactMethod.WEB_RTC
                        ? LoginWebRtcSessionOptions.Count == 0 ||
                          (SelectedLoginWebRtcSessionOption?.PreferThisDevice ?? true)
                        : null;

                // The method and number are stored before the source is completed, because the
                // awaiting continuation may run inside TrySetResult and needs them in place.
                SetContactMethodNumber(
                    contactMethod,
                    contactNumber);

                // TrySetResult is used rather than SetResult, so a source that is already
                // completed does not throw.
                completionSource.TrySetResult(
                    new ContactMethodSelection
                    {
                        ContactMethod = contactMethod,
                        ContactNumber = contactNumber
                    });
            }
            catch (Exception ex)
            {
                LoginContactMethodError = ex.Message;
            }
        }

        /// <summary>
        /// Cancels the selection process; UI layer should navigate to WELCOME after calling this.
        /// </summary>
        private void CancelLoginStageChoice(object? parameter)
        {
            // The source is taken and the fields are cleared before it is completed, so a confirm
            // that follows finds nothing pending and returns.
            TaskCompletionSource<ContactMethodSelection?>? cs = _loginContactMethodSelectionTcs;
            _loginContactMethodSelectionTcs = null;
            _pendingLoginContactMethod = null;
            // Clearing the auto-answer choice means the next login decides it afresh.
            _shouldAutoAnswerSession = null;
            // Called with no page, this clears the error and returns the login page to its
            // Credentials state.
            SetLoginStagePageError();

            if (LoginViewModel is not null)
                LoginViewModel.IsLoading = false;

            // A null result tells the awaiting login flow that the agent cancelled. When nothing
            // was pending, cs is null and no task is completed.
            cs?.TrySetResult(null);
        }

        // ----------------------------------------
        // Contact-method memory
        // ----------------------------------------
        private bool TryApplyRememberedLoginStageChoice(
            ContactMethodResponse response,
            out ContactMethodSelection? selection)
        {
            // Looks up the stored choice for the current user and returns true only when the
            // contact centre still offers that method and a usable number exists for it. selection
            // is reset first, so it is null on every false return.
            selection = null;

            Dictionary<string, ContactMethodSelection> rememberedSelections =
                LoadRememberedLoginStageSelections();

            string? username =
                GetRememberedLoginStageUsernameKey();

            // A blank user name, or no stored entry for it, means there is nothing to apply.
            if (string.IsNullOrWhiteSpace(username) ||
                !rememberedSelections.TryGetValue(
                    username,
                    out ContactMethodSelection? rememberedSelection))
            {
                return false;
            }

            // The response maps each method to whether it is offered. A method that is absent, or
            // mapped to false, makes the stored choice unusable, so a method the contact centre
            // has withdrawn is ignored.
            if (!response.ContactMethods.TryGetValue(
                    rememberedSelection.ContactMethod,
                    out bool isOfferedByContactCentre) ||
                !isOfferedByContactCentre)
            {
                return false;
            }

            // Office and home numbers come from the current response rather than the stored entry,
            // so a number changed on the server is picked up. WebRTC has no number. The full,
            // extension and account-number methods reuse the number stored when the choice was
            // confirmed.
            string? resolvedContactNumber =
                rememberedSelection.ContactMethod switch
                {
                    Enums.ContactMethod.DEFAULT_NUMBER =>
                        response.DefaultNumber,

                    Enums.ContactMethod.WORK_FROM_HOME_NUMBER =>
                        response.HomeNumber,

                    Enums.ContactMethod.WEB_RTC =>
                        null,

                    _ =>
                        rememberedSelection.ContactNumber
                };

            // For the three methods whose number the agent types or picks, a blank number leaves
            // nothing to use, so the stored choice is not applied.
            if (RequiresManualNumberEntry(rememberedSelection.ContactMethod) &&
                string.IsNullOrWhiteSpace(resolvedContactNumber))
            {
                return false;
            }

            selection = new ContactMethodSelection
            {
                ContactMethod = rememberedSelection.ContactMethod,
                ContactNumber = resolvedContactNumber
            };

            return true;
        }

        /// <summary>
        /// Reads the whole stored map, replaces this user's entry and writes the map back as JSON,
        /// so entries kept for other user names are preserved.
        /// </summary>
        private void RememberLoginStageContactMethod(
            Enums.ContactMethod contactMethod,
            string? contactNumber)
        {
            string? username = GetRememberedLoginStageUsernameKey();

            // Without a user name there is no key, so nothing is stored.
            if (string.IsNullOrWhiteSpace(username))
                return;

            Dictionary<string, ContactMethodSelection> rememberedSelections =
                LoadRememberedLoginStageSelections();

            // The indexer adds or overwrites, so each user name has at most one remembered choice.
            rememberedSelections[username] = new ContactMethodSelection
            {
                ContactMethod = contactMethod,
                ContactNumber = contactNumber
            };

            _settingsProvider.RememberedContactMethodsJson =
                JsonConvert.SerializeObject(rememberedSelections);
        }

        /// <summary>
        /// Uses the same read-modify-write as RememberLoginStageContactMethod, but writes the
        /// setting back only when an entry was actually removed.
        /// </summary>
        private void ForgetLoginStageContactMethod()
        {
            string? username = GetRememberedLoginStageUsernameKey();

            if (string.IsNullOrWhiteSpace(username))
                return;

            Dictionary<string, ContactMethodSelection> rememberedSelections =
                LoadRememberedLoginStageSelections();

            // Remove returns false when the user had no entry, and the setting is then left
            // untouched.
            if (!rememberedSelections.Remove(username))
                return;

            _settingsProvider.RememberedContactMethodsJson =
                JsonConvert.SerializeObject(rememberedSelections);
        }

        /// <summary>
        /// Returns a new empty map when the setting is blank, deserializes to null or fails to
        /// parse, so callers can always read and index the result. An unparsable setting is logged
        /// and is replaced the next time a choice is remembered.
        /// </summary>
        private Dictionary<string, ContactMethodSelection> LoadRememberedLoginStageSelections()
        {
            if (string.IsNullOrWhiteSpace(
                    _settingsProvider.RememberedContactMethodsJson))
            {
                return new Dictionary<string, ContactMethodSelection>();
            }

            try
            {
                // A JSON literal null deserializes to null, which the null-coalescing operator
                // turns into an empty map.
                return JsonConvert.DeserializeObject<Dictionary<string, ContactMethodSelection>>(
                           _settingsProvider.RememberedContactMethodsJson)
                       ?? new Dictionary<string, ContactMethodSelection>();
            }
            catch (Exception ex)
            {
                logger.Warn(
                    "Remembered contact method settings were invalid: " +
                    ex.Message,
                    ex);

                return new Dictionary<string, ContactMethodSelection>();
            }
        }

        /// <summary>
        /// Trimming and lower-casing make the key ignore case and surrounding spaces, so " AGENT1 "
        /// and "agent1" share one remembered choice. The result is null with no login view model or
        /// user name, and empty for a whitespace-only name, which callers reject as blank.
        /// </summary>
        private string? GetRememberedLoginStageUsernameKey()
        {
            return LoginViewModel?.Username?
                .Trim()
                .ToLowerInvariant();
        }

        /// <summary>
        /// These three are the methods whose number comes from the agent rather than from the
        /// contact centre's response. They are the same methods that GetLoginStageContactNumber
        /// validates.
        /// </summary>
        private static bool RequiresManualNumberEntry(Enums.ContactMethod method)
        {
            return method is Enums.ContactMethod.FULL_NUMBER or
                   Enums.ContactMethod.EXTENSION_NUMBER or
                   Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER;
        }

        /// <summary>
        /// Resolves the number to send for a method, either from the pending response or from the
        /// entry fields. A blank or invalid manual entry throws InvalidOperationException carrying
        /// the message shown to the agent. Returns null when nothing is pending, and for WebRTC or
        /// any other method without a number.
        /// </summary>
        private string? GetLoginStageContactNumber(Enums.ContactMethod method)
        {
            if (_pendingLoginContactMethod is null)
                return null;

            switch (method)
            {
                // The office and home numbers are taken from the pending response as they are and
                // may be null; they are not checked here.
                case Enums.ContactMethod.DEFAULT_NUMBER:
                    return _pendingLoginContactMethod.DefaultNumber;

                case Enums.ContactMethod.WORK_FROM_HOME_NUMBER:
                    return _pendingLoginContactMethod.HomeNumber;

                case Enums.ContactMethod.FULL_NUMBER:
                {
                    if (string.IsNullOrWhiteSpace(LoginContactMethodFullNumber))
                        throw new InvalidOperationException(
                            "Please enter a full phone number.");

                    // Only a number that ParsedPhoneNumber accepts is used, and its
                    // E164WithoutPlus form is returned rather than the text as typed.
                    ParsedPhoneNumber parsedNumber =
                        new ParsedPhoneNumber(LoginContactMethodFullNumber);

                    if (!parsedNumber.IsValid)
                        throw new InvalidOperationException(
                            "Please enter a valid full phone number, including the area code.");

                    return parsedNumber.E164WithoutPlus;
                }

                case Enums.ContactMethod.EXTENSION_NUMBER:
                {
                    if (string.IsNullOrWhiteSpace(LoginContactMethodExtensionNumber))
                        throw new InvalidOperationException(
                            "Please enter an extension number.");

                    // Only the first offered extension prefix is used, and with no prefix the
                    // extension is sent as typed. For example, prefix "2" and extension "345" give
                    // "2345". The typed extension is not trimmed.
                    string extensionPrefix =
                        _pendingLoginContactMethod.ExtensionPrefixes.FirstOrDefault()
                        ?? string.Empty;

                    return extensionPrefix + LoginContactMethodExtensionNumber;
                }

                case Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER:
                {
                    // The account number comes from the selected list item, not from typed text.
                    if (string.IsNullOrWhiteSpace(SelectedLoginAccountNumber))
                        throw new InvalidOperationException(
                            "Please select a contact number.");

                    return SelectedLoginAccountNumber;
                }

                default:
                    return null;
            }
        }

        /// <summary>
        /// Yields the six login-stage methods in a fixed order, each exactly once.
        /// </summary>
        private static IEnumerable<Enums.ContactMethod> EnumerateStageContactMethods()
        {
            yield return Enums.ContactMethod.DEFAULT_NUMBER;
            yield return Enums.ContactMethod.WEB_RTC;
            yield return Enums.ContactMethod.WORK_FROM_HOME_NUMBER;
            yield return Enums.ContactMethod.FULL_NUMBER;
            yield return Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER;
            yield return Enums.ContactMethod.EXTENSION_NUMBER;
        }

        /// <summary>
        /// Builds at most two options: the top-ranked existing WebRTC client, which does not prefer
        /// this device, and a "desktop" option that does and starts selected. With no client that
        /// has an agent type, the list is empty, which ConfirmLoginContactMethod treats as
        /// auto-answer.
        /// </summary>
        private static ObservableCollection<LoginWebRtcSessionOption> BuildLoginStageWebRtcSessionOptions(
            ContactMethodResponse response)
        {
            ObservableCollection<LoginWebRtcSessionOption> options =
                new ObservableCollection<LoginWebRtcSessionOption>();

            // Clients with a blank agent type are dropped. The rest sort by type rank, then
            // non-preferred before preferred, then by type name. For example, a preferred browser
            // client and a non-preferred browser client put the non-preferred one first, and both
            // come before any desktop client.
            List<WebRtcClientDetails> webRtcClients = response.WebRtcClients
                .Where(client =>
                    !string.IsNullOrWhiteSpace(client.AgentType))
                .OrderBy(client => GetWebRtcSessionTypeRank(client.AgentType))
                .ThenBy(client => client.Preferred ? 1 : 0)
                .ThenBy(client => client.AgentType)
                .ToList();

            if (webRtcClients.Count == 0)
                return options;

            // Only the first client after sorting becomes an option; any others are not offered.
            WebRtcClientDetails activeClient =
                webRtcClients.First();

            options.Add(new LoginWebRtcSessionOption
            {
                Label = BuildWebRtcSessionOptionLabel(activeClient),
                PreferThisDevice = false
            });

            options.Add(new LoginWebRtcSessionOption
            {
                Label = "desktop",
                PreferThisDevice = true,
                IsSelected = true
            });

            return options;
        }

        private static string GetLoginContactMethodLabel(
            Enums.ContactMethod method,
            ContactMethodResponse response)
        {
            // Office and home labels include their number when the response has one. Methods not
            // listed fall back to the enum name.
            return method switch
            {
                Enums.ContactMethod.DEFAULT_NUMBER =>
                    BuildLoginStageChoiceLabel(
                        "Office PC",
                        response.DefaultNumber),

                Enums.ContactMethod.WEB_RTC =>
                    Services.Strings.WebRtc.Session,

                Enums.ContactMethod.WORK_FROM_HOME_NUMBER =>
                    BuildLoginStageChoiceLabel(
                        "Home PC",
                        response.HomeNumber),

                Enums.ContactMethod.FULL_NUMBER =>
                    "Mobile phone",

                Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER =>
                    "Numbers held against your account",

                Enums.ContactMethod.EXTENSION_NUMBER =>
                    "Extension number",

                _ => method.ToString()
            };
        }

        private static string BuildLoginStageChoiceLabel(
            string label,
            string? number)
        {
            // A blank number leaves the label bare, giving "Office PC" rather than "Office PC ()".
            // With number "0123" the result is "Office PC (0123)".
            if (string.IsNullOrWhiteSpace(number))
                return label;

            return label + " (" + number + ")";
        }

        private static string BuildWebRtcSessionOptionLabel(
            WebRtcClientDetails client)
        {
            // Known agent types map to display strings, an empty or null type shows the unknown
            // string, and any other type is shown exactly as received.
            string agentTypeLabel =
                client.AgentType switch
                {
                    "browser" =>
                        Services.Strings.WebRtc.WebBrowser,

                    "desktop" =>
                        "desktop",

                    "" =>
                        Services.Strings.WebRtc.Unknown,

                    null =>
                        Services.Strings.WebRtc.Unknown,

                    _ =>
                        client.AgentType
                };

            string preferredText =
                client.Preferred
                    ? Services.Strings.WebRtc.Preferred
                    : Services.Strings.WebRtc.NotPreferred;

            // For example, a preferred browser client gives the browser string followed by the
            // preferred string in brackets.
            return agentTypeLabel + " (" + preferredText + ")";
        }

        private static int GetWebRtcSessionTypeRank(string? agentType)
        {
            // Lower ranks sort first. Unknown types get int.MaxValue, so they follow all known
            // types and are ordered among themselves by the later sort keys.
            return agentType switch
            {
                "browser" => 0,
                "desktop" => 1,
                "mobile" => 2,
                "webgateway2.0" => 3,
                "cc-agent-simulator" => 4,
                _ => int.MaxValue
            };
        }

        /// <summary>
        /// Dispatches each message by its type and, for responses, by request name. Each handler
        /// receives a typed object deserialized again from RawJson, not the already-parsed Message.
        /// </summary>
        private void OnWebSocketMessageReceived(
            object? sender,
            MessageReceivedEventArgs e)
        {
            if (e?.Message == null)
            {
                return;
            }
            // Message types other than response, agent_manager_event and stats_event reach the end
            // of the method with no action and no log entry.
            string msgType = e.Message.type;
            if (msgType == "response")
            {
                string msgRequest = e.Message.request;
                switch (msgRequest)
                {
                    case "register_agent_response":
                        {
                            // A response that deserializes to null is skipped without a log entry.
                            var registerResponse = JsonConvert.DeserializeObject<RegisterResponse>(e.RawJson);
                            if (registerResponse != null)
                            {
                                HandleRegisterResponse(registerResponse);
                            }
                            return;
                        }

                    case "set_status_response":
                        {
                            var setStatusResponse = JsonConvert.DeserializeObject<Response>(e.RawJson);
                            if (setStatusResponse != null)
                            {
                                HandleSetStatusResponse(setStatusResponse);
                            }
                            return;
                        }

                    case "call_history_response":
                        {
                            var callHistoryResponse = JsonConvert.DeserializeObject<CallHistoryResponse>(e.RawJson);
                            if (callHistoryResponse != null)
                            {
                                HandleRawCallHistoryResponse(callHistoryResponse);
                            }
                            return;
                        }

                    default:
                        // Responses with an unrecognised request name are logged and dropped.
                        logger.Warn("Unhandled response received: " + e.Message.request);
                        return;
                }
            }

            // For the two event types, JSON errors are caught and logged here instead of leaving
            // the handler.
            if (msgType == "agent_manager_event")
            {
                try
                {
                    var agentManagerEvent = JsonConvert.DeserializeObject<AgentManagerEvent>(e.RawJson);
                    if (agentManagerEvent != null)
                    {
                        HandleRawAgentManagerEvent(agentManagerEvent);
                    }
                }
                catch (JsonException ex)
                {
                    logger.Error("Failed to deserialize agent_manager_event: " + ex.Message, ex);
                }

                return;
            }

            if (msgType == "stats_event")
            {
                try
                {
                    var statsEvent = JsonConvert.DeserializeObject<StatsRegisterResponse>(e.RawJson);
                    if (statsEvent != null)
                    {
                        HandleRawStatsRegisterResponse(statsEvent);
                    }
                }
                catch (JsonException ex)
                {
                    logger.Error("Failed to deserialize stats_event: " + ex.Message, ex);
                }
            }
        }

        // handler for register response
        private void HandleRegisterResponse(RegisterResponse response)
        {
            // Any status other than "success" shows a final error in ConnectionStatus and returns,
            // so none of the agent data below is built.
            if (response.status != "success")
            {
                logger.Warn("Registration failed with status: " + response.status);

            // The contact centre name from settings goes into the message, with a generic fallback
            // when it is null.
            string contactCentreName = _settingsProvider.ContactCentreName ?? "your integrator";

            // Get FINAL error message
            string finalStatusMessage = "Registration failed, Please contact " + contactCentreName + " as the connection details may have changed!";

            // ConnectionStatus is set through the dispatcher queue because it is bound to the
            // view. With no queue, the failure is only logged.
            if (dispatcherQueue != null)
                {
                    dispatcherQueue.TryEnqueue(() => ConnectionStatus = finalStatusMessage);
                }
                else
                {
                    logger.Warn("DispatcherQueue is null, cannot update UI status.");
                }
                return;
            }

            // The id is kept so that later agent-manager events for other agents can be filtered
            // out.
            _registeredUserId = response.data.userId;
            // GetServerName throws when userData has no entry with this id, which stops the rest
            // of the registration handling.
            string serverNameFromResponse = GetServerName(response.data.userData, _registeredUserId);

            // The agent's own queues are used for login when present. When they are null, the
            // combined nonCallQueues list is passed to PopulateDetails instead.
            var queuesForUserToLogin = response.data.userData.FirstOrDefault(user => user.id == _registeredUserId)?.queues;
           
            // Auto-answer is false when userData has no entry for this agent.
            var autoAnswerFlag = response.data.userData.FirstOrDefault(user => user.id == _registeredUserId)?.autoAnswer ?? false;
            // Only owned queues whose allowOutbound is exactly 1 are kept; any other value leaves
            // the queue out of myQueues.
            List<Queue> allowOutBoundQueues = new();
            for (int i = 0; i < response.data.userOwnedItems.queues.Count; i++)
            {
                if (response.data.userOwnedItems.queues[i].allowOutbound==1)
                {
                    allowOutBoundQueues.Add(response.data.userOwnedItems.queues[i]);
                }
            }

            // Non-call queues (agents can hold, transfer to, conference — not originate)
            List<Queue> nonCallQueues = new();
            // Both server lists are optional. When present, they are appended into the one
            // nonCallQueues list, non-call entries first.
            if (response.data.nonCallQueues != null)
            {
                foreach (var q in response.data.nonCallQueues)
                    nonCallQueues.Add(q);
            }
            // Call queues (agents can outbound call or handle inbound via routing)
            if (response.data.callQueues != null)
            {
                foreach (var q in response.data.callQueues)
                    nonCallQueues.Add(q);
            }

            // Missing break reasons give an empty list, so the status menu then holds only the two
            // fixed entries.
            var breakReasons = response.data.breakReasonData ?? new List<BreakReason>();

            ObservableCollection<AgentStatusItem> statusSource = new();

            // The fixed entries use the agent state codes: 100 (OFFLINE) to log out and 0
            // (AVAILABLE) to go active. Break reasons follow in server order.
            statusSource.Add(new AgentStatusItem
            {
                StatusId = AgentState.OFFLINE,
                Name = "Log Out",
                IsSelected = false
            });
            statusSource.Add(new AgentStatusItem
            {
                StatusId = AgentState.AVAILABLE,
                Name = "Go Active",
                IsSelected = false
            });


            // Each break reason is added in server order with its server id as StatusId, and none
            // starts selected.
            foreach (var breakReason in breakReasons)
            {
                statusSource.Add(new AgentStatusItem
                {
                    StatusId = breakReason.id,
                    Name = breakReason.name,
                    IsSelected = false
                });
            }


            List<ClassificationData> rawClassificationData = response.data.classificationData ?? new List<ClassificationData>();


            ObservableCollection<ClassificationData> ClsData = new ObservableCollection<ClassificationData>();
            // A server that omits classificationData leaves the list empty, as the others are.
            foreach (var item in rawClassificationData)
            {
                ClsData.Add(item);
            }

            // Keep full lists for SMS origination addresses and text blocks
            var originationAddressesData = response.data.smsOriginationAddressesData ?? new List<SMSOriginationAddress>();
            // SMS queues that have a deletedAt value are left out, and only text blocks whose
            // autoChat is 0 are kept.
            var messageSources = response.data.smsQueueData?.Where(u => u.deletedAt == null).ToList() ?? new List<SMSQueue>();
            var textBlocksData = response.data.textBlockData?.Where(u => u.autoChat == 0).ToList() ?? new List<TextBlock>();

            // Update UI
            if (dispatcherQueue != null)
            {
                // All agent properties are set in one queued action on the UI thread, so bound
                // views see the new registration together. PopulateDetails runs first because it
                // creates Agent when none exists, and the assignments after it need that object.
                dispatcherQueue.TryEnqueue(() =>
                {
                    PopulateDetails(serverNameFromResponse, autoAnswerFlag, queuesForUserToLogin ?? nonCallQueues);
                    Agent.myQueues = allowOutBoundQueues;
                    Agent.StatusItems = statusSource;

                    Agent.CallClassifications = ClsData;
                    Agent.SmsOriginationAddresses = originationAddressesData;
                    Agent.SmsQueues = messageSources;
                    Agent.SmsTemplates = textBlocksData;

                    // Registration ends the login: the login page goes back to its credentials and
                    // the window to the agent bar.
                    SetLoginStagePageError();
                    // The window leaves the login page only when it is currently showing; any
                    // other page is kept.
                    if (CurrentPage == PageType.Login)
                    {
                        NavigateToPage(PageType.None);
                    }

                });
            }
            else
            {
                logger.Warn("DispatcherQueue is null, cannot update UI.");
            }

            {

                                        // The stats request carries only this agent's id.
                                        var requestBody = new long[]
                                    {
                                            response.data.userId
                                    };

                StatsRegister statsData = new StatsRegister
                {
                    type = "request",
                    agents = requestBody,
                    id = 1,

                };


                logger.Warn("Requesting users state");

                // The returned task is not awaited, so registration handling goes on without
                // waiting for the send.
                _webSocketCommander.SendMessageAsync(statsData, false);

                // The call history is asked for now and every two minutes while the session lasts.
                _presenceCts.Cancel();
                // The previous source is cancelled before a new one is made for the history loop
                // started next.
                _presenceCts = new CancellationTokenSource();
                _ = RunHistoryAsync();


            }


           
        }

        /// <summary>
        /// The registered agent's user id, from the register response.
        /// </summary>
        private long _registeredUserId;

        /// <summary>
        /// Creates the agent on its first registration and fills in its name, auto-answer setting
        /// and the queues it logs in to.
        /// </summary>
        private void PopulateDetails(string serverName, bool autoAnswer, List<Queue> queues)
        {
            // Agent is created only when it is null, so a later registration updates the same
            // object and keeps the lists it already holds.
            Agent ??= new AgentModel();
            Agent.agentname = serverName;
            Agent.AutoAnswer = autoAnswer;
            Agent.channelQueues = queues;
            UpdateStatusBar();
        }

        /// <summary>
        /// Refreshes the agent bar, whose status, channels and buttons all read from the agent.
        /// </summary>
        private void UpdateStatusBar()
        {
            // Raising the change for Agent itself makes bindings through it read it again, along
            // with the three derived properties.
            OnPropertyChanged(nameof(Agent));
            OnPropertyChanged(nameof(AgentStatusVisibility));
            OnPropertyChanged(nameof(ChannelVisibility));
            OnPropertyChanged(nameof(AreButtonsEnabled));
        }

        /// <summary>
        /// Keeps the call history that the server sends and shows it through the history filters.
        /// </summary>
        private void ApplyCallHistoryResponse(CallHistoryResponse response)
        {
            // Without an agent there is nowhere to keep the history, so the response is dropped.
            if (Agent == null)
            {
                return;
            }

            // The list is replaced rather than merged, so each response is taken as the whole
            // history, and a response with no data empties it.
            Agent.callHistory.Clear();
            foreach (var item in response.data?.statusInfo ?? new List<CallHistoryItem>())
            {
                Agent.callHistory.Add(item);
            }

            // The filters are run again so the history view shows the new items.
            HistoryViewModel?.ApplyFilters();
        }

        /// <summary>
        /// Leaves the contact-method choice and clears its error: the login page then shows the
        /// wait for the login to finish, or the credentials again when no page is given.
        /// </summary>
        private void SetLoginStagePageError(PageType? page = null)
        {
            LoginContactMethodError = null;
            // Any page other than Login, including null, gives the Credentials state.
            LoginContactMethodState = page == PageType.Login ? LoginPageState.Connecting : LoginPageState.Credentials;
        }

        private string GetServerName(List<UserRegistrationData> userData, long userIdToCheck)
        {
            // Returns the name of the first entry whose id matches.
            for (int i = 0; i < userData.Count; i++)
            {
                if (userData[i].id == userIdToCheck)
                {
                    return userData[i].name;
                }
            }
            throw new Exception("No matching server name found for userId: " );
        }

        private void HandleSetStatusResponse(Response response)
        {
            // A failed status is only logged, and the status bar is not refreshed.
            if (response.status != "success")
            {
                logger.Warn("Registration failed with status: " + response.status);
                return;
            }
            if (dispatcherQueue != null)
            {
                // A successful response only refreshes the agent bar on the UI thread; the agent
                // state itself is not changed here.
                dispatcherQueue.TryEnqueue(() => UpdateStatusBar());

            }
        }

        private void HandleRawCallHistoryResponse(CallHistoryResponse raw)
        {
            if (raw.status != "success")
            {
                logger.Warn("Registration failed with status: " + raw.status);
                return;
            }

            // The history is applied through the dispatcher queue because Agent.callHistory feeds
            // the history view.
            dispatcherQueue.TryEnqueue(() => ApplyCallHistoryResponse(raw));
        }

        private void HandleRawStatsRegisterResponse(StatsRegisterResponse raw)
        {
            // no “status” here, always assume success
            if (raw?.data?.live == null)
            {
                logger.Warn("stats_register_response: Data or Live was null");
                return;
            }

            var live = raw.data.live;
            // The live state is applied on the UI thread, because the agent, channels and call
            // are bound to the view.
            dispatcherQueue?.TryEnqueue(() =>
            {
                // The contact method from the live stats is applied first. The startup-service
                // toggle is then started without awaiting, and the agent state is applied last.
                ApplyLiveStatsContactMethod(live);
                _ = toggleStartUpService();
                ApplyAgentLiveState(live.status, live.channelAvailability, live.call, live.outbound);
            });
        }

            private void HandleRawAgentManagerEvent(AgentManagerEvent raw)
            {
                if (raw == null)
                {
                    return;
                }

                // Only agentstatechange events whose agentid equals _registeredUserId pass; both
                // conditions must hold, so other subtypes and events for other agents are ignored.
                if (!((raw.subtype == "agentstatechange") & (raw.agentid == _registeredUserId)))
                {
                    return;
                }

                // The same ApplyAgentLiveState as the stats path is used, so both sources update
                // the agent the same way.
                dispatcherQueue?.TryEnqueue(() => ApplyAgentLiveState(raw.status, raw.channelAvailability, raw.call, raw.outbound));
        }

        /// <summary>
        /// Applies the agent's state as a stats or agent-manager event reports it: the status, the
        /// channels and the call in progress. Runs on the UI thread.
        /// </summary>
        private void ApplyAgentLiveState(long status, List<Channel>? channels, Call? call, bool outbound)
        {
            if (Agent == null)
            {
                return;
            }

            // A null channel list leaves the current channels unchanged, while an empty list
            // clears them.
            if (channels != null)
            {
                Agent.myChannels.Clear();
                foreach (var channel in channels)
                {
                    Agent.myChannels.Add(channel);
                }
            }

            // A missing call id means no call is reported, so only the agent state is updated
            // before returning.
            if (call?.callId == null)
            {
                Agent.agentState = (int)status;
                // The call stays through wrap-up so that it can still be classified.
                if (Agent.agentState != AgentState.WRAP_UP && Agent.agentState != AgentState.WAIT_FOR_CLASSIFICATION)
                {
                    Call = null;
                }
                return;
            }

            // A new CallModel is made only when the call id changes, so repeated events for one
            // call update the same model. For example, two events for call 7 update one model, and
            // an event for call 8 then replaces it.
            if (Call?.incomingCallId != call.callId)
            {
                // The queue is looked up by id among the agent's login queues. When it is not
                // found, a Queue is built from the id and name carried by the call. The caller
                // number is empty when caller info is missing.
                Call = new CallModel
                {
                    incomingCallId = call.callId,
                    outBoundCall = outbound,
                    queue = Agent.channelQueues?.FirstOrDefault(q => q.id == call.queueId)
                            ?? new Queue { id = call.queueId, name = call.queueName },
                    Cli = new ParsedPhoneNumber(call.callerInfo?.cli ?? string.Empty)
                };
            }

            // Any non-zero holdStatus counts as on hold.
            Call.Hold = call.holdStatus != 0;
            // The call's state goes before the agent's: a call that closes runs its end-of-call
            // steps with the agent still in the call, and the agent then stays in wrap-up.
            Call.CallState = call.callState;
            Agent.agentState = (int)status;
        }

        public void SaveChannelsState()
        {
            // With no channels there is nothing to restore later, so any state saved earlier is
            // dropped.
            if (Agent?.myChannels == null)
            {
                _pendingChannels = null;
                return;
            }

            // Channels and their queues are rebuilt as new objects, so later changes to the live
            // channel and queue objects do not alter the saved list.
            _pendingChannels = Agent.myChannels.Select(c => new Channel
            {
                id = c.id,
                available = c.available,
                queues = c.queues?.Select(q => new Queue
                {
                    id = q.id,
                    type = q.type,
                    name = q.name,
                    description = q.description,
                    agentIds = q.agentIds,
                    allowOutbound = q.allowOutbound,
                    Configuration = q.Configuration,
                    available = q.available
                }).ToList()
            }).ToList();
        }

        public void RestoreChannelsState()
        {
            // Nothing is restored without a saved state and an agent whose channel list exists.
            if (_pendingChannels == null || Agent?.myChannels == null)
            {
                return;
            }

            // The saved channel objects themselves are added back, not fresh copies of them.
            dispatcherQueue?.TryEnqueue(() =>
            {
                // Clear current channels
                Agent.myChannels.Clear();

                // Restore saved channels
                foreach (var savedChannel in _pendingChannels)
                {
                    Agent.myChannels.Add(savedChannel);
                }
            });
        }

        /// <summary>
        /// Sends the channel and queue toggles made in the channels menu, then refreshes the status
        /// bar.
        /// </summary>
        public async Task ApplyQueueChangesAsync()
        {
            // The status bar is refreshed only after the queue update completes; an exception from
            // the update skips the refresh and reaches the caller.
            await UpdateChannelQueuesAsync();

            dispatcherQueue?.TryEnqueue(() => UpdateStatusBar());
        }

        /// <summary>
        /// Initiates a shutdown of the GARRADEX application
        /// </summary>
        /// <param name="message">
        /// Error details.
        /// </param>
        public async Task ShutdownGARRADEX(string message = "User closing application")
        {
            // Disconnect is awaited with finalDisconnect true before exit is queued, so the
            // session ends before the app closes. If any step throws, the error is logged and the
            // app is not exited.
            try
            {
                logger.Info(message);

                // disconnect from the server correctly
                await DisconnectAsync(finalDisconnect: true);

                // Request application closure via WinUI
                dispatcherQueue?.TryEnqueue(() =>
                {
                    Microsoft.UI.Xaml.Application.Current.Exit();
                });
            }
            catch (Exception ex)
            {
                logger.Error("Error during application shutdown: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Initiates the GARRADEX login once the contact centre is connected, and again on Retry.
        /// </summary>
        public async Task InitiateGARRADEXLogin()
        {
            // Once IsLoading has been set, it is cleared again on every path, including the catch,
            // so the login view does not stay busy.
            try
            {
                if (LoginViewModel == null)
                {
                    logger.Warn("InitiateGARRADEXLogin: LoginViewModel is null");
                    return;
                }

                // The connection sets the GP system up once its details arrive; only a link that is
                // not up is tried again.
                if (gpConnected == true)
                {
                    LoginViewModel.IsLoading = false;
                    return;
                }

                LoginViewModel.IsLoading = true;

                logger.Info("Starting GARRADEX login");
                // The outcome reaches the view through the GARRADEX connection status.
                await InitialiseGARRADEX();

                LoginViewModel.IsLoading = false;


            }
            catch (Exception ex)
            {
                logger.Error($"InitiateGARRADEXLogin failed: {ex.Message}", ex);
                if (LoginViewModel != null)
                    LoginViewModel.IsLoading = false;
                ConnectionStatus = "Connection error";
            }
        }

        /// <summary>
        /// Navigate to a page by type
        /// </summary>
        /// <param name="pageType">Page to navigate</param>
        public void NavigateToPage(PageType pageType)
        {
            // Asking for the current page does nothing, so NavigationRequested fires only on a
            // real change.
            if (CurrentPage != pageType)
            {
                CurrentPage = pageType;
                NavigationRequested?.Invoke(this, pageType);
                logger.Info($"Navigation requested to {pageType}");
            }
        }

        /// <summary>
        /// Disconnects WebSocket and cleans up resources.
        /// Use finalDisconnect: true only when the user logs out or the app is closed.
        /// Use finalDisconnect: false for a temporary disconnect (e.g. reconnect attempt) so scheduled outbound ring works.
        /// </summary>
        /// <param name="finalDisconnect">True = logging out/closing app (clears reconnect credentials and scheduled calls). False = temporary disconnect.</param>
        public async Task DisconnectAsync(bool finalDisconnect = false)
        {
            logger.Info("MainWindowViewModel.DisconnectAsync() called (finalDisconnect=" + finalDisconnect + ")");
            // finalDisconnect is passed unchanged to the WebSocket service, which does the
            // disconnect.
            await _webSocketService.DisconnectAsync(finalDisconnect);
            logger.Info("MainWindowViewModel.DisconnectAsync() completed");
        }
    }
}

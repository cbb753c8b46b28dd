/*
 * Holds the bindable state of the main window: connection indicators for horizon and the GP
 * system, error text, the login contact-method flow, agent status, the current patient and the
 * child view models. Most setters go through SetProperty and, only when the value really changes,
 * raise notifications for the derived Visibility, colour and enabled properties that read it. The
 * derived getters store nothing, so those notifications are what keep the view current. Service
 * events arrive off the UI thread and are marshalled through dispatcherQueue before they touch
 * bound properties. A contact-method request from the web socket service becomes a
 * TaskCompletionSource whose result carries the user's choice back to the service.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Input;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Events;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services.ConnectionStatus;

using ZalsaTor.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

using NLog;

namespace ZalsaTor.ViewModels;

public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
{
    private bool _isConnected;
    private string _connectionStatus;
    private DateTime? _loginTime;
    /// <summary>
    /// Tri-state: true is connected, false is disconnected or failed, and null is not yet known.
    /// The colour, retry and panel visibility getters each read all three cases.
    /// </summary>
    private bool? _horizonConnected;
    private bool? _gpConnected;
    private string _gpSystem;
    private string _errorMessage;
    private string _errorMessageGARRADEX;
    private ICommand _setStatusCommand;
    private ContactMethodResponse _contactMethod;
    /// <summary>
    /// Starts as an empty collection, so a binding never sees null before the first contact-method
    /// request replaces it.
    /// </summary>
    private ObservableCollection<string> _loginContactMethodPhoneNumbers = new();
    private string _loginContactMethodFullNumber;
    private string _loginContactMethodExtensionNumber;
    private string _selectedLoginAccountNumber;
    private bool? _rememberLoginContactMethod;
    private string _selectedQueueName;
    private string _selectedQueueDescription;
    private ICommand _selectQueueCommand;
    private ICommand _selectContactMethodCommand;
    private ICommand _continueLoginContactMethodCommand;
    private ICommand _cancelLoginContactMethodCommand;

    #region Properties

    public bool IsConnected
    {
        get => _isConnected;
        set => SetProperty(ref _isConnected, value, nameof(IsConnected));
    }

    #endregion

    #region Properties

    public string ConnectionStatus
    {
        get => _connectionStatus;
        set => SetProperty(ref _connectionStatus, value, nameof(ConnectionStatus));
    }

    #endregion

    #region Properties

    public DateTime? LoginTime
    {
        get => _loginTime;
        set => SetProperty(ref _loginTime, value, nameof(LoginTime));
    }

    #endregion

    #region Properties

    public bool? horizonConnected
    {
        get => _horizonConnected;
        set
        {
            // SetProperty reports whether the value changed. The dependants are refreshed only
            // then, because each one is computed from horizonConnected on every read.
            if (SetProperty(ref _horizonConnected, value, nameof(horizonConnected)))
            {
                OnPropertyChanged(nameof(AgentStatusVisibility));
                OnPropertyChanged(nameof(IsAgentAvailable));
                OnPropertyChanged(nameof(ChannelVisibility));
                OnPropertyChanged(nameof(horizonConnectionColor));
                OnPropertyChanged(nameof(LoginCredentialsVisibility));
            }
        }
    }

    /// <summary>
    /// Maps the tri-state to a colour name for the view: true gives "Green", false "Red", and null
    /// (status not yet known) "Gray".
    /// </summary>
    public string horizonConnectionColor
    {
        get
        {
            if (horizonConnected == true)
            {
                return "Green";
            }
            else if (horizonConnected == false)
            {
                return "Red";
            }
            else
            {
                return "Gray";
            }
        }
    }

    public bool? gpConnected
    {
        get => _gpConnected;
        set
        {
            // Retry visibility and the GP buttons are computed from gpConnected, so they must be
            // re-announced here or the view keeps showing the old state.
            if (SetProperty(ref _gpConnected, value, nameof(gpConnected)))
            {
                OnPropertyChanged(nameof(gpConnectionColor));
                OnPropertyChanged(nameof(ButtonsVisibility));
                OnPropertyChanged(nameof(LoginCredentialsVisibility));
                OnPropertyChanged(nameof(LoginRetryVisibility));
            }
        }
    }

    public string gpConnectionColor
    {
        get
        {
            if (gpConnected == true)
            {
                return "Green";
            }
            else if (gpConnected == false)
            {
                return "Red";
            }
            else
            {
                return "Gray";
            }
        }
    }

    /// <summary>
    /// The GP buttons show only for an explicit true. Both null (unknown) and false hide them.
    /// </summary>
    public Visibility ButtonsVisibility =>
        gpConnected == true
            ? Visibility.Visible
            : Visibility.Collapsed;

    public string gpSystem
    {
        get => _gpSystem;
        set => SetProperty(ref _gpSystem, value, nameof(gpSystem));
    }

    #endregion

    #region Properties

    public PageType CurrentPage
    {
        get => _currentPage;
        set
        {
            // The icon sources and button-enabled flags are derived from CurrentPage. They are
            // re-announced only on a real page change.
            if (SetProperty(ref _currentPage, value, nameof(CurrentPage)))
            {
                // Notify when properties dependent on CurrentPage change
                OnPropertyChanged(nameof(SearchIconSource));
                OnPropertyChanged(nameof(PatientIconSource));
                OnPropertyChanged(nameof(CallHistoryIconSource));
                OnPropertyChanged(nameof(SearchButtonEnabled));
                OnPropertyChanged(nameof(PatientButtonEnabled));
            }
        }
    }

    #endregion

    #region Properties
    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {

            // IsErrorMessageGARRADEXVisible reads _errorMessage, so any change to the general
            // error has to refresh it.
            if (SetProperty(ref _errorMessage, value, nameof(ErrorMessage)))
            {
                OnPropertyChanged(nameof(IsErrorMessageGARRADEXVisible));
            }

        }
    }

    public string ErrorMessageGARRADEX
    {
        get => _errorMessageGARRADEX;
        set => SetProperty(ref _errorMessageGARRADEX, value, nameof(ErrorMessageGARRADEX));
    }

    public Visibility IsErrorMessageGARRADEXVisible
    {

        // The GARRADEX error area is shown only while ErrorMessage is null or empty. The general error
        // therefore takes priority over the GARRADEX one.
        get =>
               !string.IsNullOrEmpty(_errorMessage) ? Visibility.Collapsed : Visibility.Visible;

    }
    #endregion

    #region Controls and View Models

    public IWebSocketService WebSocketService => _webSocketService;
    public IWebSocketCommander WebSocketCommander => _webSocketCommander;
    public INHSComms GARRADEXComms => _garradexComms;

    public ICommand SetStatusCommand => _setStatusCommand;

    /// <summary>
    /// The setter raises no notification. Code that swaps the instance calls
    /// OnPropertyChanged(nameof(LoginViewModel)) itself.
    /// </summary>
    public LoginViewModel? LoginViewModel
    {
        get => _loginViewModel;
        private set => _loginViewModel = value;
    }

    public PatientViewModel? PatientViewModel
    {
        get => _patientViewModel;
        private set => _patientViewModel = value;
    }

    public SearchViewModel? SearchViewModel
    {
        get => _searchViewModel;
        private set => _searchViewModel = value;
    }

    public HistoryViewModel? HistoryViewModel
    {
        get => _historyViewModel;
        private set => _historyViewModel = value;
    }

    public ContactMethodResponse ContactMethod
    {
        get => _contactMethod;
        private set
        {
            // Replacing the contact method rebuilds the selectable options and refreshes the
            // display name and button image, both of which depend on it.
            if (SetProperty(ref _contactMethod, value, nameof(ContactMethod)))
            {
                UpdateContactMethodOptions();
                NotifyContactMethodDisplayChanged();
            }
        }
    }

    public ObservableCollection<ContactMethodOption> ContactMethodOptions
    {
        get => _contactMethodOptions;
        private set => SetProperty(ref _contactMethodOptions, value, nameof(ContactMethodOptions));
    }

    /// <summary>
    /// Drives the login page's panels. Each panel visibility below reads this state, so every real
    /// change re-announces all four of them.
    /// </summary>
    private LoginPageState LoginContactMethodState
    {
        get => _loginContactMethodState;
        set
        {
            if (SetProperty(ref _loginContactMethodState, value, nameof(LoginContactMethodState)))
            {
                OnPropertyChanged(nameof(LoginCredentialsVisibility));
                OnPropertyChanged(nameof(LoginContactMethodSelectionVisibility));
                OnPropertyChanged(nameof(LoginContactMethodConnectingVisibility));
                OnPropertyChanged(nameof(LoginRetryVisibility));
            }
        }
    }

    /// <summary>
    /// The credentials panel is hidden once horizon is connected, when only the GP system's retry
    /// is left. Not yet known, and after a failed, refused or reset logon, it shows.
    /// </summary>
    public Visibility LoginCredentialsVisibility =>
        LoginContactMethodState == LoginPageState.Credentials && horizonConnected != true
            ? Visibility.Visible
            : Visibility.Collapsed;

    public Visibility LoginContactMethodSelectionVisibility =>
        LoginContactMethodState == LoginPageState.ContactMethodSelection
            ? Visibility.Visible
            : Visibility.Collapsed;

    public Visibility LoginContactMethodConnectingVisibility =>
        LoginContactMethodState == LoginPageState.Connecting
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Shown whenever the GP system has explicitly failed, except while the user is choosing a
    /// contact method. Example: state Connecting with gpConnected false shows retry; state
    /// ContactMethodSelection with gpConnected false hides it; gpConnected null hides it in any
    /// state.
    /// </summary>
    public Visibility LoginRetryVisibility =>
        LoginContactMethodState != LoginPageState.ContactMethodSelection && gpConnected == false
            ? Visibility.Visible
            : Visibility.Collapsed;

    public ObservableCollection<LoginContactMethodOption> LoginContactMethodOptions
    {
        get => _loginContactMethodOptions;
        private set => SetProperty(ref _loginContactMethodOptions, value, nameof(LoginContactMethodOptions));
    }

    public ObservableCollection<LoginWebRtcSessionOption> LoginWebRtcSessionOptions
    {
        get => _loginWebRtcSessionOptions;
        private set
        {
            // The WebRTC panel's visibility depends on this collection's Count. Replacing the
            // collection must refresh it.
            if (SetProperty(ref _loginWebRtcSessionOptions, value, nameof(LoginWebRtcSessionOptions)))
            {
                OnPropertyChanged(nameof(LoginWebRtcSessionSelectionVisibility));
            }
        }
    }

    public ObservableCollection<string> LoginContactMethodPhoneNumbers
    {
        get => _loginContactMethodPhoneNumbers;
        private set => SetProperty(ref _loginContactMethodPhoneNumbers, value, nameof(LoginContactMethodPhoneNumbers));
    }

    public LoginContactMethodOption? SelectedLoginContactMethodOption
    {
        get => _currentLoginContactMethodOption;
        set
        {
            // Marks selection by reference, so only the exact instance passed in is flagged. A
            // null value clears IsSelected on every option.
            if (SetProperty(ref _currentLoginContactMethodOption, value, nameof(SelectedLoginContactMethodOption)))
            {
                foreach (var option in LoginContactMethodOptions)
                {
                    option.IsSelected = ReferenceEquals(option, value);
                    // An option shows its WebRTC session picker only when it is selected, is
                    // WEB_RTC, and at least one session exists. An empty session list keeps the
                    // picker collapsed even for WEB_RTC.
                    option.WebRtcSessionSelectionVisibility =
                        option.IsSelected && option.Method == ZalsaTor.Enums.ContactMethod.WEB_RTC && LoginWebRtcSessionOptions.Count > 0
                            ? Visibility.Visible
                            : Visibility.Collapsed;
                }

                // Choosing another method clears any validation error left from the previous one.
                // The field visibilities are then refreshed because each depends on the selected
                // method.
                LoginContactMethodError = null;
                OnPropertyChanged(nameof(LoginFullNumberVisibility));
                OnPropertyChanged(nameof(LoginExtensionNumberVisibility));
                OnPropertyChanged(nameof(LoginAccountNumberVisibility));
                OnPropertyChanged(nameof(LoginWebRtcSessionSelectionVisibility));
            }
        }
    }

    public LoginWebRtcSessionOption? SelectedLoginWebRtcSessionOption
    {
        get => _currentLoginWebRtcSessionOption;
        set
        {
            if (SetProperty(ref _currentLoginWebRtcSessionOption, value, nameof(SelectedLoginWebRtcSessionOption)))
            {
                foreach (var option in LoginWebRtcSessionOptions)
                {
                    // Same reference-based marking as for contact methods: one session flagged, or
                    // none when value is null.
                    option.IsSelected = ReferenceEquals(option, value);
                }
            }
        }
    }

    public string LoginContactMethodFullNumber
    {
        get => _loginContactMethodFullNumber;
        set => SetProperty(ref _loginContactMethodFullNumber, value, nameof(LoginContactMethodFullNumber));
    }

    public string LoginContactMethodExtensionNumber
    {
        get => _loginContactMethodExtensionNumber;
        set => SetProperty(ref _loginContactMethodExtensionNumber, value, nameof(LoginContactMethodExtensionNumber));
    }

    public string SelectedLoginAccountNumber
    {
        get => _selectedLoginAccountNumber;
        set => SetProperty(ref _selectedLoginAccountNumber, value, nameof(SelectedLoginAccountNumber));
    }

    public string? LoginContactMethodError
    {
        get => _loginContactMethodError;
        private set
        {
            if (SetProperty(ref _loginContactMethodError, value, nameof(LoginContactMethodError)))
            {
                OnPropertyChanged(nameof(LoginContactMethodErrorVisibility));
            }
        }
    }

    public bool? RememberLoginContactMethod
    {
        get => _rememberLoginContactMethod;
        set => SetProperty(ref _rememberLoginContactMethod, value, nameof(RememberLoginContactMethod));
    }

    /// <summary>
    /// Each input field shows only for its own method. With no option selected, the
    /// null-conditional yields null, which never equals a method, so all of them collapse.
    /// </summary>
    public Visibility LoginFullNumberVisibility =>
        SelectedLoginContactMethodOption?.Method == ZalsaTor.Enums.ContactMethod.FULL_NUMBER
            ? Visibility.Visible
            : Visibility.Collapsed;

    public Visibility LoginExtensionNumberVisibility =>
        SelectedLoginContactMethodOption?.Method == ZalsaTor.Enums.ContactMethod.EXTENSION_NUMBER
            ? Visibility.Visible
            : Visibility.Collapsed;

    public Visibility LoginAccountNumberVisibility =>
        SelectedLoginContactMethodOption?.Method == ZalsaTor.Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// WEB_RTC alone is not enough. With zero sessions available, there is nothing to pick and the
    /// panel stays collapsed.
    /// </summary>
    public Visibility LoginWebRtcSessionSelectionVisibility =>
        SelectedLoginContactMethodOption?.Method == ZalsaTor.Enums.ContactMethod.WEB_RTC &&
        LoginWebRtcSessionOptions.Count > 0
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Whitespace-only error text counts as no error and keeps the message hidden.
    /// </summary>
    public Visibility LoginContactMethodErrorVisibility =>
        !string.IsNullOrWhiteSpace(LoginContactMethodError)
            ? Visibility.Visible
            : Visibility.Collapsed;

    public string AgentContactMethodDisplayName
    {
        get
        {
            if (Agent != null)
            {
                // The display name is taken from the agent's own contact method, with _contactMethod
                // supplying details. When there is no agent, the name is "Unknown".
                return GetContactMethodDisplayName(Agent.ContactMethod);
            }

            return "Unknown";
        }
    }

    /// <summary>
    /// Picks the open or closed button image. With an agent, the image is named after the agent's
    /// method; without one, a generic pair of images is used. The flyout state is read on every
    /// call.
    /// </summary>
    public string ContactMethodMainButtonImageSource
    {
        get
        {
            if (Agent != null)
            {
                return IsContactMethodFlyoutOpen
                    ? GetContactMethodOpenImageSource(Agent.ContactMethod)
                    : GetContactMethodImageSource(Agent.ContactMethod);
            }

            return IsContactMethodFlyoutOpen
                ? "ms-appx:///Assets/ContactMethodOpen.png"
                : "ms-appx:///Assets/ContactMethod.png";
        }
    }

    public Visibility AgentStatusVisibility
    {
        get
        {
            // Reads the backing field directly, so it depends only on whether an agent object
            // exists, not on its state.
            return _agent != null
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    public bool IsAgentAvailable
    {
        get
        {
            // Only an explicit false from horizon blocks availability. A null (unknown) connection
            // still lets the agent state decide.
            if (_agent == null || horizonConnected == false)
                return false;

            int[] availableStates =
            {
                (int)AgentModel.AgentStateEnum.Available,
                (int)AgentModel.AgentStateEnum.LoggedIn,
                (int)AgentModel.AgentStateEnum.Receiving,
                (int)AgentModel.AgentStateEnum.Ready,
                (int)AgentModel.AgentStateEnum.Connected,
                (int)AgentModel.AgentStateEnum.Established,
                (int)AgentModel.AgentStateEnum.Initiated,
                (int)AgentModel.AgentStateEnum.ACWork,
                (int)AgentModel.AgentStateEnum.Complete,
                (int)AgentModel.AgentStateEnum.Connect,
                (int)AgentModel.AgentStateEnum.NotReady,
                (int)AgentModel.AgentStateEnum.ContactDnd,
                (int)AgentModel.AgentStateEnum.AfterCallWork,
                (int)AgentModel.AgentStateEnum.LogoutHandoff,
                (int)AgentModel.AgentStateEnum.ACWorkUntilLogout,
                (int)AgentModel.AgentStateEnum.WrapUp,
                (int)AgentModel.AgentStateEnum.OutboundNotListed,
                (int)AgentModel.AgentStateEnum.Preview,
                (int)AgentModel.AgentStateEnum.OutboundRequested,
                (int)AgentModel.AgentStateEnum.OutboundMalfunctioning,
                (int)AgentModel.AgentStateEnum.OutboundOffhook
            };

            // The agent counts as available when its state is in the list or its numeric value is
            // 1000 or more. Example: Ready with horizonConnected null gives true. Any state with
            // horizonConnected false gives false.
            return availableStates.Contains((int)_agent.agentState) || (int)_agent.agentState >= 1000;
        }
    }

    public Visibility ChannelVisibility
    {
        get
        {
            // Visible if the agent has at least one channel or horizon is connected. A missing
            // agent or channel list makes the first test null, which compares as false.
            return _agent?.myChannels?.Count > 0 || horizonConnected == true
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    public PatientModel? Patient
    {
        get => _patient;
        set
        {
            // Compared with !=, so assigning the same patient raises no notification.
            if (_patient != value)
            {
                _patient = value;
                OnPropertyChanged(nameof(Patient));
            }
        }
    }

    public string SelectedQueueName
    {
        get => _selectedQueueName;
        set
        {
            if (_selectedQueueName != value)
            {
                _selectedQueueName = value;
                OnPropertyChanged(nameof(SelectedQueueName));
            }
        }
    }

    public string SelectedQueueDescription
    {
        get => _selectedQueueDescription;
        set
        {
            if (_selectedQueueDescription != value)
            {
                _selectedQueueDescription = value;
                OnPropertyChanged(nameof(SelectedQueueDescription));
            }
        }
    }

    public ICommand SelectQueueCommand
    {
        get => _selectQueueCommand;
        private set => _selectQueueCommand = value;
    }

    public ICommand SelectContactMethodCommand
    {
        get => _selectContactMethodCommand;
        private set => _selectContactMethodCommand = value;
    }

    public ICommand ContinueLoginContactMethodCommand
    {
        get => _continueLoginContactMethodCommand;
        private set => _continueLoginContactMethodCommand = value;
    }

    public ICommand CancelLoginContactMethodCommand
    {
        get => _cancelLoginContactMethodCommand;
        private set => _cancelLoginContactMethodCommand = value;
    }

    #endregion

    #region Event Handlers / Login Contact Method Selection

    private void ApplyLiveStatsContactMethod(LiveStatsData liveStats)
    {
        // Nothing to apply without a current agent or agent data in the update.
        if (Agent == null || liveStats?.agent == null)
        {
            return;
        }

        if (!liveStats.agent.contactMethod.HasValue)
        {
            logger.Debug("Live stats received without a contact method.");
            return;
        }

        var contactMethod = liveStats.agent.contactMethod.Value;

        // A live-stats contact method is applied only when _pendingContactMethodSelection is set or it matches the agent's
        // current method. Otherwise a stale update could switch the agent to a method they did not
        // choose. The pstn number is still copied onto ContactMethod first, so the displayed
        // number tracks live stats.
        if (_pendingContactMethodSelection || Agent.ContactMethod == contactMethod)
        {
            _pendingContactMethodSelection = false;
            if (ContactMethod != null)
            {
                ContactMethod.pstn = liveStats.agent.pstn;
            }

            Agent.ContactMethod = contactMethod;

            // For FULL_NUMBER with a blank number, the agent's method is still updated, but the
            // session is not told. Sending a full-number method with no number to dial is avoided.
            if (contactMethod == ZalsaTor.Enums.ContactMethod.FULL_NUMBER && string.IsNullOrWhiteSpace(liveStats.agent.pstn))
            {
                logger.Debug($"Live stats contact method {contactMethod} has no number; session contact method left unchanged.");
                return;
            }

            // Pushes the accepted method and number to the web socket session so the server side
            // matches what the agent shows.
            _webSocketService.SetSessionContactMethod(contactMethod, liveStats.agent.pstn);
            return;
        }

        logger.Debug($"Ignoring live stats contact method {contactMethod}; agent contact method is {Agent.ContactMethod}.");
    }

    private void AgentChannels_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Availability and channel visibility both read the agent's channel list, so any add or
        // remove must refresh them.
        OnPropertyChanged(nameof(IsAgentAvailable));
        OnPropertyChanged(nameof(ChannelVisibility));
    }

    private void GARRADEXComms_ConnectionStatusChanged(object? sender, GARRADEXConnectionStatusChangeEventArgs e)
    {
        logger.Info($"GARRADEX connection status changed: {e.Status}");

        bool? connected;
        // Initialised maps to connected. Both failure states map to disconnected. Every other
        // status is treated as unknown (null), which shows grey.
        switch (e.Status)
        {
            case GARRADEXConnectionStatus.Initialised:
                connected = true;
                break;
            case GARRADEXConnectionStatus.ConnectionFailed:
            case GARRADEXConnectionStatus.InitialisationFailed:
                connected = false;
                break;
            default:
                connected = null;
                break;
        }

        // Only a connection failure produces GP error text. Every other status clears it to null,
        // so a recovery removes the old message.
        var errorMessage = e.Status == GARRADEXConnectionStatus.ConnectionFailed
            ? "Unable to connect to " + _garradexComms.gpSystem + "."
            : null;

        // Both bound properties are set in one queued action, so the indicator and the error text
        // change together on the UI thread.
        if (dispatcherQueue != null)
        {
            dispatcherQueue.TryEnqueue(() =>
            {
                gpConnected = connected;
                ErrorMessageGARRADEX = errorMessage;
            });
            return;
        }

        // Without a dispatcher queue, this status update is logged and dropped; gpConnected keeps
        // its previous value.
        logger.Warn("No dispatcher queue available to apply the GARRADEX connection status.");
    }

    private void OnConnectionStatusChanged(object? sender, ContactCentreConnectionStatusChangeEventArgs e)
    {
        logger.Info($"Contact centre connection status changed: {e.Status}");

        // Connected maps to connected (Green), None and Connecting to unknown (Gray), and every
        // failure to disconnected (Red).
        bool? connected = e.Status switch
        {
            ContactCentreConnectionStatus.Connected => true,
            ContactCentreConnectionStatus.None or ContactCentreConnectionStatus.Connecting => null,
            _ => false
        };

        // Marshalled to the UI thread because horizonConnected raises bound notifications. If
        // dispatcherQueue is null, the update is not applied.
        dispatcherQueue?.TryEnqueue(() => horizonConnected = connected);
    }

    private void NotifyContactMethodDisplayChanged()
    {
        // Both display values are derived from the agent's method and ContactMethod. Callers use
        // this after either one changes.
        OnPropertyChanged(nameof(AgentContactMethodDisplayName));
        OnPropertyChanged(nameof(ContactMethodMainButtonImageSource));
    }

    private static string GetContactMethodImageSource(ZalsaTor.Enums.ContactMethod method) => $"ms-appx:///Assets/ContactMethod{method}.png";

    private static string GetContactMethodOpenImageSource(ZalsaTor.Enums.ContactMethod method) => $"ms-appx:///Assets/ContactMethod{method}Open.png";

    /// <summary>
    /// Pairs with DetachAgentServiceEvents. Both must name the same handler methods, or
    /// unsubscribing leaves a handler attached.
    /// </summary>
    private void AttachAgentServiceEvents()
    {
        _webSocketService.ResetLoginRequested += WebSocketService_ResetLoginRequested;
        _webSocketService.MessageReceived += OnWebSocketMessageReceived;
        _webSocketService.ContactMethodSelectionRequested += WebSocketService_ContactMethodSelectionRequested;
    }

    private void DetachAgentServiceEvents()
    {
        _webSocketService.ResetLoginRequested -= WebSocketService_ResetLoginRequested;
        _webSocketService.MessageReceived -= OnWebSocketMessageReceived;
        _webSocketService.ContactMethodSelectionRequested -= WebSocketService_ContactMethodSelectionRequested;
    }

    private void WebSocketService_ResetLoginRequested(object? sender, EventArgs e)
    {
        // This is async void because it is an event handler. The reset is marshalled onto the UI
        // thread through dispatcherQueue, since it changes bound properties.
        dispatcherQueue.TryEnqueue(async () => await ResetLoginForNewServerSessionAsync(clearSignupToken: false));
    }

    /// <summary>
    /// Returns the window to a fresh login for a new server session. Flags drop to disconnected
    /// first, so the retry and panel visibilities update before navigation.
    /// </summary>
    private async Task ResetLoginForNewServerSessionAsync(bool clearSignupToken)
    {
        IsConnected = false;
        gpConnected = false;

        // A contact-method choice still in progress belongs to the old session, so it is cancelled
        // rather than left waiting.
        if (LoginContactMethodState is LoginPageState.ContactMethodSelection or LoginPageState.Connecting)
        {
            CancelLoginStageChoice(null);
        }

        _authenticationService.ClearToken();

        // A fresh LoginViewModel replaces the old one, so no credentials or loading state carry
        // over into the new server session; the login page shown next takes it.
        LoginViewModel = new LoginViewModel(_webSocketService, _authenticationService, this, _settingsProvider);
        OnPropertyChanged(nameof(LoginViewModel));
        // The page error is set after the new LoginViewModel exists, and navigation comes last, so
        // the login page opens with its state already in place.
        SetLoginStagePageError();
        NavigateToPage(PageType.Login);
    }

    private Task<ContactMethodSelection?> WebSocketService_ContactMethodSelectionRequested(ContactMethodResponse response)
    {
        // RunContinuationsAsynchronously keeps code awaiting this task from running inline on the
        // UI thread when a result is set there.
        var taskCompletionSource = new TaskCompletionSource<ContactMethodSelection?>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        // If the UI thread cannot take the work, the request resolves at once with null instead of
        // waiting forever.
        if (dispatcherQueue is null || !dispatcherQueue.TryEnqueue(
                () => ShowLoginContactMethodSelection(response, taskCompletionSource)))
        {
            taskCompletionSource.TrySetResult(null);
        }

        return taskCompletionSource.Task;
    }

    private void ShowLoginContactMethodSelection(
        ContactMethodResponse response,
        TaskCompletionSource<ContactMethodSelection?> taskCompletionSource)
    {
        // A remembered choice answers the request at once, with no UI. When it yields a selection,
        // the number is stored first so the display matches the method sent back.
        if (TryApplyRememberedLoginStageChoice(response, out var selection))
        {
            if (selection is not null)
            {
                SetContactMethodNumber(selection.ContactMethod, selection.ContactNumber);
            }

            taskCompletionSource.TrySetResult(selection);
            return;
        }

        // The request and its completion source are kept so the user's later continue or cancel
        // can complete the same task.
        _pendingLoginContactMethod = response;
        _loginContactMethodSelectionTcs = taskCompletionSource;
        LoginContactMethodError = null;
        LoginContactMethodFullNumber = string.Empty;
        LoginContactMethodExtensionNumber = string.Empty;
        // The state is forced to Credentials here and set to ContactMethodSelection at the end.
        // The final assignment is therefore always a real change, and its visibility notifications
        // always fire.
        LoginContactMethodState = LoginPageState.Credentials;
        RememberLoginContactMethod = false;
        LoginContactMethodPhoneNumbers = new ObservableCollection<string>(
            response.PhoneNumbersFromAuth ?? new System.Collections.Generic.List<string>());
        // Defaults to the first number from the response, or null when the response carries none.
        SelectedLoginAccountNumber = LoginContactMethodPhoneNumbers.FirstOrDefault();

        var webRtcSessionOptions = BuildLoginStageWebRtcSessionOptions(response);
        var options = new ObservableCollection<LoginContactMethodOption>();

        foreach (var method in EnumerateStageContactMethods())
        {
            // A method missing from the response, or one marked false, is left out. The loop order
            // from EnumerateStageContactMethods sets the order the options are shown in.
            if (!response.ContactMethods.TryGetValue(method, out var enabled) || !enabled)
            {
                continue;
            }

            // Only the WEB_RTC option receives the real session list; every other option gets its
            // own empty collection.
            options.Add(new LoginContactMethodOption
            {
                Method = method,
                Label = GetLoginContactMethodLabel(method, response),
                WebRtcSessionOptions = method == ZalsaTor.Enums.ContactMethod.WEB_RTC
                    ? webRtcSessionOptions
                    : new ObservableCollection<LoginWebRtcSessionOption>(),
            });
        }

        // If the response enables no known method, a single Full Number option is offered so the
        // user always has something to choose.
        if (options.Count == 0)
        {
            options.Add(new LoginContactMethodOption
            {
                Method = ZalsaTor.Enums.ContactMethod.FULL_NUMBER,
                Label = "Full Number"
            });
        }

        LoginContactMethodOptions = options;
        // Sessions are assigned before the contact method is selected, because that setter reads
        // LoginWebRtcSessionOptions.Count to decide each option's session visibility.
        LoginWebRtcSessionOptions = webRtcSessionOptions;
        // The session already marked selected (this device) is kept. Otherwise the first session is
        // used, or null if there are none.
        SelectedLoginWebRtcSessionOption = LoginWebRtcSessionOptions
            .FirstOrDefault(option => option.IsSelected)
            ?? LoginWebRtcSessionOptions.FirstOrDefault();
        // WEB_RTC is preferred when sessions exist and the option is offered. Otherwise the first
        // option is selected. Example: options [FULL_NUMBER, WEB_RTC] with one session selects
        // WEB_RTC; with no sessions it selects FULL_NUMBER.
        SelectedLoginContactMethodOption = LoginWebRtcSessionOptions.Count > 0
            ? options.FirstOrDefault(option => option.Method == ZalsaTor.Enums.ContactMethod.WEB_RTC) ?? options.FirstOrDefault()
            : options.FirstOrDefault();
        ConnectionStatus = "Connected";
        if (LoginViewModel is not null)
        {
            // The login spinner stops before the selection panel is shown.
            LoginViewModel.IsLoading = false;
        }
        LoginContactMethodState = LoginPageState.ContactMethodSelection;
    }
    #endregion

    #region Clear ViewModel Methods

    public void ClearLoginViewModel()
    {
        // Announcing null first makes bound views release the old instance. The new instance set
        // after it raises no notification of its own.
        LoginViewModel = null;
        OnPropertyChanged(nameof(LoginViewModel));
        LoginViewModel = new LoginViewModel(_webSocketService, _authenticationService, this, _settingsProvider);
    }

    public void ClearPatientViewModel()
    {
        PatientViewModel = null;
        // The patient is kept while a call is active, so clearing the page does not drop the
        // caller's record.
        if (Call == null)
        {
            Patient = null;
        }
        OnPropertyChanged(nameof(PatientViewModel));
        // The replacement is created with the same shared services and this window model, so it
        // behaves like the first instance.
        PatientViewModel = new PatientViewModel(_webSocketCommander, _garradexComms, _settingsProvider, _callService, _apiClient, _authenticationService, this);
    }

    public void ClearSearchViewModel()
    {
        SearchViewModel = null;
        OnPropertyChanged(nameof(SearchViewModel));
        // Resets search state by replacing the instance rather than clearing its fields.
        SearchViewModel = new SearchViewModel(_garradexComms, this);
    }

    public void ClearHistoryViewModel()
    {
        HistoryViewModel = null;
        OnPropertyChanged(nameof(HistoryViewModel));
        // Same null-then-replace pattern. Only the null assignment is announced to the view.
        HistoryViewModel = new HistoryViewModel(this);
    }

    #endregion

}

/*
 * Acts as the main window's view model, built once from injected services. The constructor creates
 * the login, patient, search and history child view models, handing each this instance. It then
 * subscribes to call-service and connection-status events. The Call and Agent setters move change
 * handlers from the old object to the new one. They also raise notifications for the icon glyphs
 * and button-enable flags derived from the current page, the call and the agent's state. A call
 * entering Closing starts the wrap-up countdown and the end-of-call path. Contact-method state is
 * shared by SetContactMethodNumber, ApplySessionContactNumber,
 * ApplyLoginContactMethodSelectionState and ClearSessionContactMethodOverride, and feeds the
 * display helpers.
 */
using ZalsaTor.Services;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using System.Windows.Input;
using Microsoft.UI.Dispatching;
using ZalsaTor.Models;
using ZalsaTor.Models.Responses;
using ZalsaTor.Services.ConnectionStatus;
using ZalsaTor.Enums;
using ZalsaTor.Commands;
using ZalsaTor.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using ZalsaTor.Models.Data;
using System.Threading;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using System.Threading.Channels;
using Timer = System.Timers.Timer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Net.Mime.MediaTypeNames;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Runtime.InteropServices.JavaScript;
using System.Runtime.CompilerServices;
using AdysTech.CredentialManager;
using System.Xml.Serialization;
using SIPSorceryMedia.Windows;
using SIPSorcery.Media;
using System.Diagnostics.Tracing;
using Microsoft.UI.Xaml.Media;

namespace ZalsaTor.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Services supplied by the constructor; each is null-checked there, so none of these
        /// fields is null once construction succeeds.
        /// </summary>
        private readonly IWebSocketService _webSocketService;
        private readonly IWebSocketCommander _webSocketCommander;
        private readonly IConnectionStatusManager _connectionStatusManager;
        private readonly IEndpointManager _endpointManager;
        private readonly INHSComms _garradexComms;
        private readonly IAuthenticationService _authenticationService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ICallService _callService;
        private readonly IContactMethodService _contactMethodService;
        private readonly IAuthenticatedApiClient _apiClient;
        /// <summary>
        /// Queue of the thread that ran the constructor; it is used with ?. so a thread without a
        /// dispatcher leaves it null without a crash.
        /// </summary>
        private readonly DispatcherQueue dispatcherQueue;
        private static readonly ILogger logger = Services.Logger.GenLogger;
        /// <summary>
        /// Cancelled by CancelStartupLoginAndResetAsync to release a login that is waiting on a
        /// contact-method choice.
        /// </summary>
        private CancellationTokenSource? _startupLoginCts;
        private bool _startupLoginCompleted;
        private DateTime? _startupTimerStartUtc;
        private bool _pendingContactMethodSelection;
        private int activateHoldInProgress = 0;
        private List<ZalsaTor.Models.Data.Channel> _pendingChannels;
        private bool _webSocketCommanderSubscribed;
        private bool? _shouldAutoAnswerSession; 
        private bool? _shouldIncludeAudio;      
        private string? _pendingNumberCandidate;
        private ContactMethodResponse? _pendingContactMethod;
        private ContactMethodResponse? _pendingLoginContactMethod;
        private TaskCompletionSource<ContactMethodSelection?>? _loginContactMethodSelectionTcs;
        private LoginPageState _loginContactMethodState;
        private LoginContactMethodOption? _currentLoginContactMethodOption;
        private LoginWebRtcSessionOption? _currentLoginWebRtcSessionOption;
        private string _loginContactMethodHeadline = "Choose how to sign in";
        private string _loginContactMethodBody = string.Empty;
        private string _startLoginSessionLabel;
        private string _joinLoginSessionLabel;
        private bool? _startLoginSessionsVideoEnabled;
        private bool? _joinLoginSessionsVideoEnabled;
        /// <summary>
        /// Written by SetContactMethodNumber and set to null by ClearSessionContactMethodOverride;
        /// ApplySessionContactNumber and ApplyLoginContactMethodSelectionState read it.
        /// </summary>
        private ContactMethodSelection? _sessionContactMethodSelection;
        private int _loginContactMethodCountdownSeconds;
        public List<Queue> AllQueues;
        public List<UserRegistrationData> AllAgents;
        /// <summary>
        /// These collections start empty rather than null, so a binding or a LINQ query over them
        /// never meets null.
        /// </summary>
        private ObservableCollection<ContactMethodOption> _contactMethodOptions = new();
        private ObservableCollection<LoginContactMethodOption> _loginContactMethodOptions = new();
        private ObservableCollection<LoginWebRtcSessionOption> _loginWebRtcSessionOptions = new();
        private ObservableCollection<string> _stickyNotes = new();

        /// <summary>
        /// Read by the icon getters and enable flags; writing this field raises no notification by
        /// itself.
        /// </summary>
        public PageType _currentPage;
        private string _loginContactMethodError = string.Empty;
        private string _pendingContactMethodNumber = string.Empty;
        private string _pendingContactMethodLabel = string.Empty;
        /// <summary>
        /// Starts true; SetContactMethodNumber sets it to false and
        /// ClearSessionContactMethodOverride sets it back to true.
        /// </summary>
        private bool _suppressContactMethodPrompt = true;
        /// <summary>
        /// Checks run in order, so being on the Patient page wins over an active call; the call
        /// glyph appears only when a call exists while the Search page is shown.
        /// </summary>
        public string PatientIconSource
        {
            get
            {
                if (_currentPage == PageType.Patient)
                {
                    return "\uE8BD";
                }

                if (Call != null && _currentPage == PageType.Search)
                {
                    return "\ue730";
                }

                return "\uE8C1";
            }
        }



        /// <summary>
        /// Being on the Search page wins; otherwise only an outbound call changes the glyph, and an
        /// inbound call shares the glyph used when there is no call.
        /// </summary>
        public string SearchIconSource
        {
            get
            {
                if (_currentPage == PageType.Search)
                {
                    return "\ue728";
                }

                if (Call != null)
                {
                    if (Call.outBoundCall)
                    {
                        return "\ue745";
                    }

                    return "\uf3a0";
                }

                return "\uf3a0";

            }
        }



        /// <summary>
        /// The History page wins over a call; with neither, the default glyph is returned.
        /// </summary>
        public string CallHistoryIconSource
        {
            get
            {
                if (_currentPage == PageType.History)
                {
                    return "\ue787";
                }

                if (Call != null)
                {
                    return "\ue789";
                }

                return "\ue783";
            }
        }

        /// <summary>
        /// A null Call falls through ?? false and gets the inbound glyph.
        /// </summary>
        public string CallIconSource
        {
            get
            {
                if (Call?.outBoundCall ?? false)
                {
                    return "\ue89a"; // Outbound call icon
                }
                else
                {
                    return "\ue947"; // Inbound call icon
                }
            }
        }
        /// <summary>
        /// Read live from the call service on each get; nothing is cached here.
        /// </summary>
        public bool LocalCall => _callService.IsActive;
        /// <summary>
        /// The bottom bar is hidden only while no page is selected.
        /// </summary>
        public bool BottomBar => _currentPage != PageType.None;
        private string login = "\"Login failed";

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so assigning the same
        /// string again is silent.
        /// </summary>
        public string appVersion
        {
            get { return _appVersion; }
            set
            {
                if (_appVersion != value)
                {
                    _appVersion = value;
                    OnPropertyChanged(nameof(appVersion));
                }
            }
        }
        /// <summary>
        /// Construction order matters: dependencies are validated first, then child view models and
        /// event hookups are created, and commands come last. The Call setter uses ?. on commands,
        /// so it tolerates commands that do not exist yet.
        /// </summary>
        public MainWindowViewModel(
            IWebSocketService webSocketService, 
            IWebSocketCommander webSocketCommander, 
            IEndpointManager endpointManager, 
            INHSComms garradexComms, 
            IConnectionStatusManager connectionStatusManager, 
            IAuthenticationService authenticationService,
            ISettingsProvider settingsProvider,
            ICallService callService,
            IContactMethodService contactMethodService,
            IAuthenticatedApiClient apiClient
            )
        {
            // Each missing dependency throws ArgumentNullException naming that parameter before
            // any subscription is made.
            _webSocketService = webSocketService ?? throw new ArgumentNullException(nameof(webSocketService));
            _webSocketCommander = webSocketCommander ?? throw new ArgumentNullException(nameof(webSocketCommander));
            _connectionStatusManager = connectionStatusManager ?? throw new ArgumentNullException(nameof(connectionStatusManager));
            _endpointManager = endpointManager ?? throw new ArgumentNullException(nameof(endpointManager));
            _garradexComms = garradexComms ?? throw new ArgumentNullException(nameof(garradexComms));
            _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            _settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            _callService = callService ?? throw new ArgumentNullException(nameof(callService));
            _contactMethodService = contactMethodService ?? throw new ArgumentNullException(nameof(contactMethodService));
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            // Subscribed before the child view models exist, so call-service changes reach this
            // view model from the start.
            _callService.PropertyChanged += OnCallServicePropertyChanged;


            // GetForCurrentThread returns the calling thread's queue, so building this object on
            // the UI thread is what lets later work be enqueued back onto it.
            dispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();

            // Every child view model receives this instance as a back-reference, so they can read
            // shared state such as Call and Agent.
            LoginViewModel = new LoginViewModel(webSocketService, authenticationService, this, settingsProvider);
            PatientViewModel = new PatientViewModel(webSocketCommander, garradexComms, settingsProvider, callService, apiClient, authenticationService, this);
            SearchViewModel = new SearchViewModel(garradexComms, this);
            HistoryViewModel = new HistoryViewModel(this);

            AttachAgentServiceEvents();
            _connectionStatusManager.OnGARRADEXConnectionStatusChange += GARRADEXComms_ConnectionStatusChanged;
            _connectionStatusManager.OnCcConnectionStatusChange += OnConnectionStatusChanged;

            // No session selection exists yet at this point. The current
            // SelectedLoginContactMethodOption is kept unless an option's Method matches a null
            // contact method.
            ApplyLoginContactMethodSelectionState();

            // Concatenation with a null version yields just "Version: ", because ?.ToString()
            // gives null and + treats null as empty.
            appVersion = "Version: " + endpointManager.ApplicationVersionProvider.GetRunningVersion()?.ToString();

            // Read from the comms object once, during construction.
            gpSystem = _garradexComms.gpSystem;

            // Selection is guarded by CanSelectContactMethod; the continue and cancel commands
            // have no guard.
            SelectContactMethodCommand = new RelayCommand(OnChangeContactMethod, CanSelectContactMethod);
            ContinueLoginContactMethodCommand = new RelayCommand(ConfirmLoginContactMethod);
            CancelLoginContactMethodCommand = new RelayCommand(_ => CancelContactMethodSelection());

            // Mute and hold share CanExecuteCallAction, which is why the Call setter re-raises
            // CanExecuteChanged when the call changes.
            MuteCommand = new RelayCommand(async _ => await MuteMicrophone(), CanExecuteCallAction);
            HoldCommand = new RelayCommand(async _ => await ToggleHoldAsync(), CanExecuteCallAction);
            EndCallCommand = new RelayCommand(async _ => await EndCurrentCallAsync());
            AnswerCallCommand = new RelayCommand(async _ => await AnswerCallAsync());
            _setStatusCommand = new RelayCommand(OnStatusUpdateSentReceived);
            _completeCommand = new RelayCommand(CompleteCommandExecute);
            _extendWrapupCommand = new RelayCommand(ExtendWrapupExecute);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// A subscriber receives the available WebRTC clients and answers asynchronously with a
        /// bool.
        /// </summary>
        public event Func<IReadOnlyList<WebRtcClientDetails>, Task<bool>>? WebRtcPreferenceRequested;
        public event EventHandler<PageType>? CurrentPageChanged;
        public event EventHandler<int>? TimeChanged;
        private Timer _callTimer;
        private DateTime? _callStartTime;
        private string _connectingTime = string.Empty;
        private ICommand _toggleMenuPaneCommand;
        private ICommand _goToLoginCommand;
        private ICommand _goToPatientCommand;
        private ICommand _goToSearchCommand;
        private ICommand _goToHistoryCommand;
        private bool DiallingCode = false;
        private ClassificationData _classificationData;
        private string _wrapupTimeString = string.Empty;
        private int _wrapupTime;
        private readonly ICommand _selectStartupLocationCommand;
        private readonly ICommand _cancelStartupLocationSelectionCommand;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so its handler can touch bound properties
        /// directly.
        /// </summary>
        private DispatcherTimer _wrapupTimer;
        /// <summary>
        /// Together with _wrapupTime, these are copied from the call when it enters Closing.
        /// </summary>
        private int _wrapupTimeElapsed;
        private int _wrapupExtension;
        private CancellationTokenSource? _loginContactMethodCountdownCts;

        /// <summary>
        /// Fire-and-forget: CancelAndResetAsync catches and logs any exception, so the discarded
        /// task cannot fault unobserved.
        /// </summary>
        private void CancelContactMethodSelection()
        {
            _ = CancelAndResetAsync();
        }

        /// <summary>
        /// Releases a login that waits for a contact-method choice and returns the login page to
        /// the credentials.
        /// </summary>
        private Task CancelStartupLoginAndResetAsync()
        {
            // The token is cancelled first, so a waiting login stops waiting before the page reset
            // is queued. If dispatcherQueue is null, no reset is queued, and a false result from
            // TryEnqueue is ignored.
            _startupLoginCts?.Cancel();
            dispatcherQueue?.TryEnqueue(() => CancelLoginStageChoice(null));
            return Task.CompletedTask;
        }

        /// <summary>
        /// ConfigureAwait(false) is harmless here because the UI work is queued through the
        /// dispatcher, not run after the await.
        /// </summary>
        private async Task CancelAndResetAsync()
        {
            try
            {
                await CancelStartupLoginAndResetAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failure is logged at debug level only and does not reach the caller.
                logger.Debug(ex, "Failed to cancel and reset startup login.");
            }
        }

        private string _appVersion;
        private string _currentStatusText;
        private string _connectionTimerString;
        private long _connectionTimer;
        private CallModel _call;
        private AgentModel _agent;
        private PatientModel _patient;

        private ICommand _muteCommand;
        private ICommand _endCallCommand;
        private ICommand _answerCallCommand;
        private ICommand _holdCommand;
        private readonly ICommand _queueCodeCheckCommand;


        private LoginViewModel _loginViewModel;
        private PatientViewModel _patientViewModel;
        private SearchViewModel _searchViewModel;
        private HistoryViewModel _historyViewModel;

        /// <summary>
        /// Replacing the call unhooks OnCallPropertyChanged from the old call and hooks it to the
        /// new one. This keeps the old call's changes out, and a call reassigned later does not get
        /// a second handler. Assigning the same reference does nothing.
        /// </summary>
        public CallModel Call
        {
            get => _call;
            set
            {
                if (_call != value)
                {
                    if (_call != null)
                    {
                        _call.PropertyChanged -= OnCallPropertyChanged;
                        // The GARRADEX error is cleared only when a previous call existed, so an error
                        // shown before the first call survives until a call is replaced.
                        ErrorMessageGARRADEX = null;
                    }

                    _call = value;

                    if (_call != null)
                    {
                        _call.PropertyChanged += OnCallPropertyChanged;
                    }
                    // Every property derived from Call is raised here, because their getters read
                    // Call and have no notification of their own.
                    OnPropertyChanged(nameof(Call));
                    OnPropertyChanged(nameof(CallDisplay));
                    OnPropertyChanged(nameof(CallVisibility));
                    OnPropertyChanged(nameof(SearchIconSource));
                    OnPropertyChanged(nameof(CallIconSource));
                    OnPropertyChanged(nameof(PatientIconSource));
                    OnPropertyChanged(nameof(AreButtonsEnabled));
                    OnPropertyChanged(nameof(SearchButtonEnabled));
                    OnPropertyChanged(nameof(PatientButtonEnabled));
                    OnPropertyChanged(nameof(RecentsButtonEnabled));
                    OnPropertyChanged(nameof(CallHistoryIconSource));
                    (MuteCommand as RelayCommand)?.RaiseCanExecuteChanged();
                    (HoldCommand as RelayCommand)?.RaiseCanExecuteChanged();
                    (TransferCommand as RelayCommand)?.RaiseCanExecuteChanged();
                    (EndCallCommand as RelayCommand)?.RaiseCanExecuteChanged();
                    (AnswerCallCommand as RelayCommand)?.RaiseCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Only CallState changes are acted on; every other call property change, and states other
        /// than Connected and Closing, are ignored.
        /// </summary>
        private void OnCallPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CallModel.CallState))
            {
                // Reaching Connected starts the local handling for a live call through
                // OnCallStarted.
                if (_call?.CallState == ZalsaTor.Enums.CallState.Connected)
                {
                    OnCallStarted();
                }
                else if (_call?.CallState == ZalsaTor.Enums.CallState.Closing)
                {
                    // Closing ends the local call timer first, then copies the wrap-up limit,
                    // elapsed time and extension from the call, starts the wrap-up countdown, then
                    // calls EndCurrentCallAsync. The wrap-up display is then refreshed from those
                    // copied values.
                    OnCallEnded();
                    // A missing limit, elapsed time or extension becomes 0. For example,
                    // wrapupTimeLimit null and wrapupTime 12 give _wrapupTime 0 and
                    // _wrapupTimeElapsed 12.
                    _wrapupTime = _call.wrapupTimeLimit ?? 0;
                    _wrapupTimeElapsed = _call.wrapupTime ?? 0;
                    _wrapupExtension = _call.wrapupTimeExtension ?? 0;
                    StartCountdown();
                    // EndCurrentCallAsync runs on every transition to Closing, including calls ended
                    // from the other side, so the local end-of-call handling is never skipped.
                    EndCurrentCallAsync();
                    // The enable flags are raised again because ending the call changes what they
                    // compute from the call's state.
                    OnPropertyChanged(nameof(AreButtonsEnabled));
                    OnPropertyChanged(nameof(SearchButtonEnabled));
                    OnPropertyChanged(nameof(PatientButtonEnabled));
                    OnPropertyChanged(nameof(RecentsButtonEnabled));
                    OnPropertyChanged(nameof(RecentsButtonEnabled));
                }
            }
        }

        /// <summary>
        /// Visible exactly when a call object is present, whatever its state.
        /// </summary>
        public Visibility CallVisibility
        {
            get
            {
                if(Call == null) 
                { 
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// True only with no call, a known agent, and a state other than LoggedOut or LoggedIn. For
        /// example, an agent in LoggedIn with no call gets false.
        /// </summary>
        public bool AreButtonsEnabled => Call == null && Agent != null && Agent.agentState != AgentState.LoggedOut && Agent.agentState != AgentState.LoggedIn;

        /// <summary>
        /// The second clause keeps the patient button usable during a call, for an agent not in
        /// LoggedOut or LoggedIn, unless the Search page is shown. On the Patient page during a
        /// call it is true; on Search it is false.
        /// </summary>
        public bool PatientButtonEnabled => AreButtonsEnabled || (Agent != null && Agent.agentState != AgentState.LoggedOut && Agent.agentState != AgentState.LoggedIn && _currentPage != PageType.Search);


        /// <summary>
        /// During a call, search is enabled only from the Patient page and only when the call is
        /// not outbound. An inbound call shown on Patient gives true; an outbound one gives false.
        /// </summary>
        public bool SearchButtonEnabled => AreButtonsEnabled || (_currentPage == PageType.Patient && CallVisibility == Visibility.Visible && Call?.outBoundCall != true);

        /// <summary>
        /// Mirrors AreButtonsEnabled, so recents are disabled for the whole of any call.
        /// </summary>
        public bool RecentsButtonEnabled => AreButtonsEnabled;

        /// <summary>
        /// The channel collection is hooked only if myChannels is non-null at assignment time; this
        /// setter does not hook a collection assigned to the agent afterwards.
        /// </summary>
        public AgentModel Agent
        {
            get => _agent;
            set
            {
                if (_agent != value)
                {
                    if (_agent != null)
                    {
                        if (_agent.myChannels != null)
                        {
                            _agent.myChannels.CollectionChanged -= AgentChannels_CollectionChanged;
                        }
                        _agent.PropertyChanged -= OnAgentPropertyChanged;
                    }
                    _agent = value;
                    if (_agent != null)
                    {
                        if (_agent.myChannels != null)
                        {
                            _agent.myChannels.CollectionChanged += AgentChannels_CollectionChanged;
                        }
                        _agent.PropertyChanged += OnAgentPropertyChanged;
                    }

                    OnPropertyChanged(nameof(Agent));
                    OnPropertyChanged(nameof(PatientIconSource));
                }
            }
        }


        /// <summary>
        /// A state change can flip every enable flag and both wrap-up visibilities, so all of them
        /// are raised; a ContactMethod change goes to its own handler.
        /// </summary>
        private void OnAgentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (e.PropertyName == nameof(AgentModel.agentState))
            {
                OnPropertyChanged(nameof(AreButtonsEnabled));
                OnPropertyChanged(nameof(SearchButtonEnabled));
                OnPropertyChanged(nameof(PatientButtonEnabled));
                OnPropertyChanged(nameof(RecentsButtonEnabled));
                OnPropertyChanged(nameof(WrapupVisibility));
                OnPropertyChanged(nameof(SecondClassificationVisibility));
            }
            else if (e.PropertyName == nameof(AgentModel.ContactMethod))
            {
                HandleAgentContactMethodChanged();
            }
        }

        /// <summary>
        /// Order: notify the bindings, rebuild the options from the new method, then drop any
        /// pending selection prompt before switching the softphone.
        /// </summary>
        private void HandleAgentContactMethodChanged()
        {
            OnPropertyChanged(nameof(ContactMethod));
            NotifyContactMethodDisplayChanged();
            UpdateContactMethodOptions();
            CancelContactMethodSelection();
            // The softphone runs only while the agent's contact method is WebRTC.
            _ = toggleStartUpService();
        }

        /// <summary>
        /// Only methods whose dictionary value is true become options; {WEB_RTC: true,
        /// DEFAULT_NUMBER: false} yields one option. A null ContactMethod or dictionary yields an
        /// empty list. The whole collection is replaced, not edited in place.
        /// </summary>
        private void UpdateContactMethodOptions()
        {
            var methods = ContactMethod?.ContactMethods?
                           .Where(pair => pair.Value)
                           .Select(pair => pair.Key)
                           .ToList()
                       ?? new List<ZalsaTor.Enums.ContactMethod>();

            ContactMethodOptions = new ObservableCollection<ContactMethodOption>(methods.Select(CreateContactMethodOption));
        }

        /// <summary>
        /// Stores the session override, for the next live stats to apply to the agent, and
        /// re-enables the contact-method prompt, which ClearSessionContactMethodOverride suppresses
        /// again.
        /// </summary>
        private void SetContactMethodNumber(ZalsaTor.Enums.ContactMethod method, string number)
        {
            // Both the method and the number are kept, so later live stats can apply the choice to
            // the agent.
            _sessionContactMethodSelection = new ContactMethodSelection
            {
                ContactMethod = method,
                ContactNumber = number,
            };
            _suppressContactMethodPrompt = false;
            _pendingContactMethodSelection = true;
            _webSocketService.SetSessionContactMethod(method, number);

            // Only FULL_NUMBER is written into the local response at once, and only when a
            // response exists; other methods leave ContactMethod untouched here.
            if (ContactMethod != null && method == ZalsaTor.Enums.ContactMethod.FULL_NUMBER)
            {
                ApplySessionContactNumber();
            }
        }

        /// <summary>
        /// Marks the session's contact method as the chosen login option, so the next login offers
        /// it first.
        /// </summary>
        private void ApplyLoginContactMethodSelectionState()
        {
            // If no option matches the session method, or there is no session selection, ?? keeps
            // the option already selected.
            SelectedLoginContactMethodOption = LoginContactMethodOptions
                .FirstOrDefault(option => option.Method == _sessionContactMethodSelection?.ContactMethod)
                ?? SelectedLoginContactMethodOption;
        }

        /// <summary>
        /// Writes a new number into the field of the contact-method response that shows it.
        /// </summary>
        private static void UpdateContactMethodNumber(ContactMethodResponse response, ZalsaTor.Enums.ContactMethod method, string number)
        {
            // Methods other than the three listed fall through the switch and leave the response
            // unchanged.
            switch (method)
            {
                case ZalsaTor.Enums.ContactMethod.DEFAULT_NUMBER:
                    response.DefaultNumber = number;
                    break;
                case ZalsaTor.Enums.ContactMethod.WORK_FROM_HOME_NUMBER:
                    response.HomeNumber = number;
                    break;
                case ZalsaTor.Enums.ContactMethod.FULL_NUMBER:
                    response.pstn = number;
                    break;
            }
        }

        /// <summary>
        /// Only a FULL_NUMBER session selection is applied; a null number becomes an empty pstn,
        /// not null.
        /// </summary>
        private void ApplySessionContactNumber()
        {
            if (ContactMethod != null)
            {
                if (_sessionContactMethodSelection?.ContactMethod == ZalsaTor.Enums.ContactMethod.FULL_NUMBER)
                {
                    ContactMethod.pstn = _sessionContactMethodSelection.ContactNumber ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Dropping the override also suppresses the contact-method prompt again.
        /// </summary>
        private void ClearSessionContactMethodOverride()
        {
            _sessionContactMethodSelection = null;
            _suppressContactMethodPrompt = true;
        }

        /// <summary>
        /// This method does not write _sessionContactMethodSelection itself. When ContactMethod is
        /// null, only the socket update and the server status call run.
        /// </summary>
        public async Task SetContactMethodNumberAsync(ZalsaTor.Enums.ContactMethod contactMethod, string number)
        {
            _webSocketService.SetSessionContactMethod(contactMethod, number);

            // The server keeps the agent's contact method and number; once it has them they are
            // the session's choice, which the login selection state below reads.
            await SetContactMethodStatus(contactMethod, number);

            if (ContactMethod != null)
            {
                UpdateContactMethodNumber(ContactMethod, contactMethod, number);
                ApplyLoginContactMethodSelectionState();

                // Awaited last, after the local response and the login selection reflect the new
                // number.
                await _authenticationService.EnsureContactMethodAsync();
            }
        }

        /// <summary>
        /// WEB_RTC and WORK_FROM_HOME_NUMBER each get their own accent; every other method,
        /// including unknown ones, shares a single value.
        /// </summary>
        private static string GetContactMethodAccentColor(ZalsaTor.Enums.ContactMethod method)
        {
            return method switch
            {
                ZalsaTor.Enums.ContactMethod.WEB_RTC => "#FF1E6FBA",
                ZalsaTor.Enums.ContactMethod.DEFAULT_NUMBER => "#FF2E7D32",
                ZalsaTor.Enums.ContactMethod.WORK_FROM_HOME_NUMBER => "#FFF57F17",
                ZalsaTor.Enums.ContactMethod.FULL_NUMBER => "#FF2E7D32",
                ZalsaTor.Enums.ContactMethod.EXTENSION_NUMBER => "#FF2E7D32",
                ZalsaTor.Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER => "#FF2E7D32",
                _ => "#FF2E7D32",
            };
        }

        /// <summary>
        /// Same split as the accent: WEB_RTC and WORK_FROM_HOME_NUMBER have their own glyphs, and
        /// all other methods share one.
        /// </summary>
        private static string GetContactMethodIconGlyph(ZalsaTor.Enums.ContactMethod method)
        {
            return method switch
            {
                ZalsaTor.Enums.ContactMethod.WEB_RTC => "\uE8BD",
                ZalsaTor.Enums.ContactMethod.DEFAULT_NUMBER => "\uE7BA",
                ZalsaTor.Enums.ContactMethod.WORK_FROM_HOME_NUMBER => "\uE80F",
                ZalsaTor.Enums.ContactMethod.FULL_NUMBER => "\uE7BA",
                ZalsaTor.Enums.ContactMethod.EXTENSION_NUMBER => "\uE7BA",
                ZalsaTor.Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER => "\uE7BA",
                _ => "\uE7BA",
            };
        }

        /// <summary>
        /// Only WEB_RTC and WORK_FROM_HOME_NUMBER get their own label; every other method,
        /// including unlisted values, shows "Reception".
        /// </summary>
        private static string GetContactMethodDisplayName(ZalsaTor.Enums.ContactMethod method)
        {
            return method switch
            {
                ZalsaTor.Enums.ContactMethod.DEFAULT_NUMBER => "Reception",
                ZalsaTor.Enums.ContactMethod.WEB_RTC => "Telephone by Us",
                ZalsaTor.Enums.ContactMethod.WORK_FROM_HOME_NUMBER => "My Home",
                ZalsaTor.Enums.ContactMethod.FULL_NUMBER => "Reception",
                ZalsaTor.Enums.ContactMethod.EXTENSION_NUMBER => "Reception",
                ZalsaTor.Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER => "Reception",
                _ => "Reception",
            };
        }

        /// <summary>
        /// Numbers come from the response and become empty strings when the response or the field
        /// is null; an unlisted method shows its enum name.
        /// </summary>
        private static string GetContactMethodDisplayValue(ZalsaTor.Enums.ContactMethod method, ContactMethodResponse? response)
        {
            switch (method)
            {
                case ZalsaTor.Enums.ContactMethod.DEFAULT_NUMBER:
                    return response?.DefaultNumber ?? string.Empty;
                case ZalsaTor.Enums.ContactMethod.WEB_RTC:
                    return "Outbound telephone calls made by the contact centre.";
                case ZalsaTor.Enums.ContactMethod.WORK_FROM_HOME_NUMBER:
                    return response?.HomeNumber ?? string.Empty;
                case ZalsaTor.Enums.ContactMethod.FULL_NUMBER:
                    return response?.pstn ?? string.Empty;
                case ZalsaTor.Enums.ContactMethod.EXTENSION_NUMBER:
                    return "Retrieve an external number.";
                case ZalsaTor.Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER:
                    return "Retrieve an external number.";
                default:
                    return method.ToString();
            }
        }

        /// <summary>
        /// DEFAULT_NUMBER embeds the number, so a null response gives "Extension  (NB: ...)" with
        /// an empty gap in the text.
        /// </summary>
        private static string GetContactMethodDisplayDetail(ZalsaTor.Enums.ContactMethod method, ContactMethodResponse? response)
        {
            switch (method)
            {
                case ZalsaTor.Enums.ContactMethod.DEFAULT_NUMBER:
                    return $"Extension {response?.DefaultNumber ?? string.Empty} (NB: This maybe be subject to change outside the contact centre.)";
                case ZalsaTor.Enums.ContactMethod.WEB_RTC:
                    return "Outbound telephone calls made by the contact centre.";
                case ZalsaTor.Enums.ContactMethod.WORK_FROM_HOME_NUMBER:
                    return response?.HomeNumber ?? string.Empty;
                case ZalsaTor.Enums.ContactMethod.FULL_NUMBER:
                    return "Place of work number";
                case ZalsaTor.Enums.ContactMethod.EXTENSION_NUMBER:
                    return "Stops ringing the phone at your desk and routes the call to an external telephone number.";
                case ZalsaTor.Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER:
                    return "Stops ringing the phone at your desk and routes the call to an external telephone number.";
                default:
                    return method.ToString();
            }
        }

        /// <summary>
        /// Unlike the value and detail helpers, this one takes no response; only WEB_RTC and
        /// WORK_FROM_HOME_NUMBER differ from the shared desk-phone text.
        /// </summary>
        private static string GetContactMethodDescription(ZalsaTor.Enums.ContactMethod method)
        {
            switch (method)
            {
                case ZalsaTor.Enums.ContactMethod.WEB_RTC:
                    return "This requires a browser and microphone or dial pad. The Name and number must exactly match the details stored in the callers medical records.\n(NB: This maybe be subject to change outside the contact centre.)";
                case ZalsaTor.Enums.ContactMethod.DEFAULT_NUMBER:
                    return "Rings the phone at your desk.";
                case ZalsaTor.Enums.ContactMethod.WORK_FROM_HOME_NUMBER:
                    return "Home number (If you are working from home)";
                case ZalsaTor.Enums.ContactMethod.FULL_NUMBER:
                    return "Rings the phone at your desk.";
                case ZalsaTor.Enums.ContactMethod.EXTENSION_NUMBER:
                    return "Rings the phone at your desk.";
                case ZalsaTor.Enums.ContactMethod.LOGIN_ACCOUNT_NUMBER:
                    return "Rings the phone at your desk.";
                default:
                    return "Rings the phone at your desk.";
            }
        }
    }
}

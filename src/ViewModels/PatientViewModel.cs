/*
 * Backs the patient page. It loads the current patient from the comms service into the parent's
 * Patient, and fetches appointments and the journal only when their tabs are opened. It keeps the
 * SMS composer's state, where each unset selection falls back to the first item in the agent's
 * lists. It dials a call through the web socket commander and posts SMS through the authenticated
 * API client. The parent's Patient, Agent and Call are the shared state: this class listens to the
 * parent's PropertyChanged and re-raises every property derived from them. A patient must be
 * loaded before appointments or the journal can load.
 */
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.Responses;
using ZalsaTor.Models.Requests;
using ZalsaTor.Services;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;

namespace ZalsaTor.ViewModels;

/// <summary>
/// Most public properties are computed from parent state and have no backing field. Bindings learn
/// of a change only when this class raises PropertyChanged for that name, which is why setters and
/// the parent handler raise long lists of dependent names.
/// </summary>
public class PatientViewModel : INotifyPropertyChanged
{
    private readonly IWebSocketCommander _webSocketCommander;
    private readonly INHSComms _garradexComms;
    private readonly ISettingsProvider _settings;
    private readonly ICallService _callService;
    private readonly IAuthenticatedApiClient _authenticatedApiClient;
    private readonly IAuthenticationService _authenticationService;
    /// <summary>
    /// Records whether entering the SMS segment asked the parent for the +218 size change. Leaving
    /// the segment then sends -218 only if that request was made, so the two always balance.
    /// </summary>
    private bool _smsPanelVisible;
    private readonly MainWindowViewModel _parentViewModel;
    private PatientSegment _activeSegment;
    private JournalSegment _journalSegment;
    /// <summary>
    /// Null means no explicit choice; the SelectedQueue getter then falls back to the agent's first
    /// queue.
    /// </summary>
    private Queue? _selectedQueue;
    private bool _isLoading;
    private PhoneNumber? _selectedPhoneNumber;
    /// <summary>
    /// Raw text that was typed or copied from a chosen option. When it is blank, the getter shows
    /// the current call's number instead.
    /// </summary>
    private string? _smsDestinationText;
    /// <summary>
    /// Holds either an SmsDestinationOption or a plain string. The setter copies text from both and
    /// ignores any other type.
    /// </summary>
    private object? _selectedSmsDestinationPhoneNumber;
    private SMSOriginationAddress? _selectedSmsOriginationAddress;
    private SMSQueue? _selectedSmsQueue;
    /// <summary>
    /// May point at a template outside the current queue's list. The SelectedSmsTemplate getter
    /// checks this before returning it.
    /// </summary>
    private TextBlock? _selectedSmsTemplate;
    /// <summary>
    /// Empty means "use the selected template's text". The SmsMessageText getter substitutes that
    /// text.
    /// </summary>
    private string? _smsMessageText;
    private bool _isSendingSms;
    private string? _smsSendStatusMessage;
    private bool _smsSendSucceeded;
    private static readonly NLog.ILogger _logger = Services.Logger.GenLogger;
    /// <summary>
    /// Matches opening and closing hc tags in any letter case. CleanSmsText applies this first and
    /// GenericTagRegex second.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex HighContrastTagRegex = new System.Text.RegularExpressions.Regex(@"</?hc>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    /// <summary>
    /// Matches any run from '&lt;' to the next '&gt;', so "&lt;b&gt;Hi&lt;/b&gt;" becomes "Hi".
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex GenericTagRegex = new System.Text.RegularExpressions.Regex(@"<[^>]+>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    /// <summary>
    /// Each dependency except the parent is null-checked. The constructor subscribes to the
    /// parent's PropertyChanged, and Dispose removes that subscription.
    /// </summary>
    public PatientViewModel(
        IWebSocketCommander webSocketCommander,
        INHSComms garradexComms,
        ISettingsProvider settings,
        ICallService callService,
        IAuthenticatedApiClient apiClient,
        IAuthenticationService authenticationService,
        MainWindowViewModel parentViewModel)
    {
        _webSocketCommander = webSocketCommander ?? throw new ArgumentNullException(nameof(webSocketCommander));
        _garradexComms = garradexComms ?? throw new ArgumentNullException(nameof(garradexComms));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _callService = callService ?? throw new ArgumentNullException(nameof(callService));
        _authenticatedApiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        _parentViewModel = parentViewModel;
        ParentViewModel.PropertyChanged += ParentViewModel_PropertyChanged;
    }

    public MainWindowViewModel ParentViewModel => _parentViewModel;

    /// <summary>
    /// The SMS panel's size change is undone before the new segment is stored. The new segment's
    /// loading or resizing then runs, and the dependent visibility properties are raised last.
    /// </summary>
    public PatientSegment ActiveSegment
    {
        get => _activeSegment;
        set
        {
            if (_activeSegment != value)
            {
                if (_activeSegment == PatientSegment.SMS && _smsPanelVisible)
                {
                    ParentViewModel.RaisePageUpdateSizeRequested(-218);
                    _smsPanelVisible = false;
                }
                _activeSegment = value;
                // The load helpers are async void. The setter returns before the data arrives, and
                // the bindings update later through the events raised when the loads finish.
                switch (_activeSegment)
                {
                    case PatientSegment.Appointments:
                        LoadAppointmentsIfNeeded();
                        break;
                    case PatientSegment.Journal:
                        LoadJournalIfNeeded();
                        break;
                    case PatientSegment.SMS:
                        // The panel grows only when SMS can actually be used and no call is
                        // active. Otherwise _smsPanelVisible stays false, so leaving the segment
                        // sends no shrink.
                        if (IsSmsAvailable && ParentViewModel.Call == null)
                        {
                            ParentViewModel.RaisePageUpdateSizeRequested(218);
                            _smsPanelVisible = true;
                        }
                        break;
                }
                OnPropertyChanged(nameof(ActiveSegment));
                OnPropertyChanged(nameof(ActiveSegmentIndex));
                OnPropertyChanged(nameof(MainContentAreaVisible));
                OnPropertyChanged(nameof(JournalContentAreaVisible));
            }
        }
    }

    /// <summary>
    /// The "no results" and alert visibilities depend on which journal tab is active, so they are
    /// raised whenever the tab changes.
    /// </summary>
    public JournalSegment JournalSegment
    {
        get => _journalSegment;
        set
        {
            if (_journalSegment != value)
            {
                _journalSegment = value;
                OnPropertyChanged(nameof(JournalSegment));
                OnPropertyChanged(nameof(JournalSegmentIndex));
                OnPropertyChanged(nameof(RemindersNoResultsVisibility));
                OnPropertyChanged(nameof(AllergiesNoResultsVisibility));
                OnPropertyChanged(nameof(AllergiesAlertVisibility));
                OnPropertyChanged(nameof(ReferralsNoResultsVisibility));
            }
        }
    }

    /// <summary>
    /// The segments as the index of the page's tabs, which follow the order of their enums.
    /// </summary>
    public int ActiveSegmentIndex
    {
        // An index with no matching enum member still converts; the setter's switch then runs no
        // load and no resize.
        get => (int)ActiveSegment;
        set => ActiveSegment = (PatientSegment)value;
    }

    /// <summary>
    /// Same index-to-enum mapping for the journal tabs.
    /// </summary>
    public int JournalSegmentIndex
    {
        get => (int)JournalSegment;
        set => JournalSegment = (JournalSegment)value;
    }

    public Queue? SelectedQueue
    {
        // Returns null when the parent, agent or queue list is missing or empty. Setting null
        // brings the fallback back.
        get => _selectedQueue ?? ParentViewModel?.Agent?.myQueues?.FirstOrDefault();
        set
        {
            // Compares against the stored field, not the getter. Setting the queue that is already
            // shown by fallback therefore stores it and raises the events.
            if (_selectedQueue != value)
            {
                _selectedQueue = value;
                OnPropertyChanged(nameof(SelectedQueue));
                OnPropertyChanged(nameof(CanCall));
                OnPropertyChanged(nameof(CanCallButton));
            }
        }
    }

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                // IsLoadingChanged fires before PropertyChanged, and it carries the new value.
                OnIsLoadingChanged();
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    public PhoneNumber? SelectedPhoneNumber
    {
        get => _selectedPhoneNumber;
        set
        {
            if (_selectedPhoneNumber != value)
            {
                _selectedPhoneNumber = value;
                OnPropertyChanged(nameof(SelectedPhoneNumber));
                OnPropertyChanged(nameof(CanCall));
                OnPropertyChanged(nameof(CanCallButton));
            }
        }
    }

    public string? SmsDestinationText
    {
        // Whitespace-only text counts as empty. Example: with "  " typed and an active call, this
        // returns the call's Cli.Local; with no call it returns an empty string, never null.
        get => string.IsNullOrWhiteSpace(_smsDestinationText)
            ? ParentViewModel?.Call?.Cli?.Local ?? string.Empty
            : _smsDestinationText;
        set
        {
            // Compares against the raw field, so storing the value the getter already shows by
            // fallback still counts as a change.
            if (_smsDestinationText != value)
            {
                _smsDestinationText = value;
                OnPropertyChanged(nameof(SmsDestinationText));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }
    }

    public object? SelectedSmsDestinationPhoneNumber
    {
        get => _selectedSmsDestinationPhoneNumber;
        set
        {
            if (_selectedSmsDestinationPhoneNumber != value)
            {
                _selectedSmsDestinationPhoneNumber = value;

                // Picking an option copies its DisplayText into the text box.
                // GetSelectedDestinationDisplayValue maps it back to the option's DestinationText
                // for as long as the text stays unchanged.
                if (value is SmsDestinationOption selectedOption)
                {
                    SmsDestinationText = selectedOption.DisplayText;
                }
                else if (value is string text)
                {
                    SmsDestinationText = text;
                }

                OnPropertyChanged(nameof(SelectedSmsDestinationPhoneNumber));
            }
        }
    }

    /// <summary>
    /// Builds a new list with new option objects on every read, with Caller ID first and then the
    /// patient's numbers in their stored order. Because the objects are new each time, restoring a
    /// draft matches options by DisplayText rather than by reference.
    /// </summary>
    public List<SmsDestinationOption> SmsDestinationOptions
    {
        get
        {
            var options = new List<SmsDestinationOption>();

            if (ParentViewModel?.Call?.Cli != null)
            {
                options.Add(new SmsDestinationOption
                {
                    Label = "Caller ID",
                    Number = ParentViewModel.Call.Cli
                });
            }

            if (ParentViewModel?.Patient?.PhoneNumbers != null)
            {
                options.AddRange(ParentViewModel.Patient.PhoneNumbers.Select(p => new SmsDestinationOption
                {
                    Label = p.Label,
                    Number = p.Number
                }));
            }

            return options;
        }
    }

    public SMSOriginationAddress? SelectedSmsOriginationAddress
    {
        // Falls back to the agent's first origination address when none was chosen.
        get => _selectedSmsOriginationAddress ?? ParentViewModel?.Agent?.SmsOriginationAddresses?.FirstOrDefault();
        set
        {
            if (_selectedSmsOriginationAddress != value)
            {
                _selectedSmsOriginationAddress = value;
                OnPropertyChanged(nameof(SelectedSmsOriginationAddress));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }
    }

    public SMSQueue? SelectedSmsQueue
    {
        // Falls back to the agent's first SMS queue when none was chosen.
        get => _selectedSmsQueue ?? ParentViewModel?.Agent?.SmsQueues?.FirstOrDefault();
        set
        {
            if (_selectedSmsQueue != value)
            {
                _selectedSmsQueue = value;
                // Templates belong to a queue, so a new queue drops the chosen template and the
                // message text. Both then fall back to the first template of the new queue.
                _selectedSmsTemplate = null;
                _smsMessageText = string.Empty;
                OnPropertyChanged(nameof(SelectedSmsQueue));
                OnPropertyChanged(nameof(AvailableSmsTemplates));
                OnPropertyChanged(nameof(SelectedSmsTemplate));
                OnPropertyChanged(nameof(SmsMessageText));
                OnPropertyChanged(nameof(IsSmsMessageReadOnly));
                OnPropertyChanged(nameof(IsSmsMessageEditable));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }
    }

    /// <summary>
    /// Maps the queue's template IDs to the agent's templates, in queue order. IDs with no matching
    /// template are dropped, and repeated IDs repeat. Example: IDs [5, 9, 5] with templates 5 and 7
    /// known gives [template 5, template 5].
    /// </summary>
    public List<TextBlock> AvailableSmsTemplates
    {
        get
        {
            var templateIds = SelectedSmsQueue?.templates;
            var templates = ParentViewModel?.Agent?.SmsTemplates;
            if (templateIds == null || templates == null)
            {
                return new List<TextBlock>();
            }

            return templateIds
                .Select(id => templates.FirstOrDefault(t => t.id == id))
                .Where(t => t != null)
                .Cast<TextBlock>()
                .ToList();
        }
    }

    public TextBlock? SelectedSmsTemplate
    {
        get
        {
            // The stored template is returned only while the current queue's list still contains
            // its id. Otherwise the first available template is returned, or null if there is
            // none.
            if (_selectedSmsTemplate != null && AvailableSmsTemplates.Any(t => t.id == _selectedSmsTemplate.id))
            {
                return _selectedSmsTemplate;
            }

            return AvailableSmsTemplates.FirstOrDefault();
        }
        set
        {
            if (_selectedSmsTemplate != value)
            {
                _selectedSmsTemplate = value;
                // Choosing a template replaces the message with that template's cleaned text, so
                // any earlier edits are lost.
                _smsMessageText = CleanSmsText(value?.text);
                OnPropertyChanged(nameof(SelectedSmsTemplate));
                OnPropertyChanged(nameof(SmsMessageText));
                OnPropertyChanged(nameof(IsSmsMessageReadOnly));
                OnPropertyChanged(nameof(IsSmsMessageEditable));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }
    }

    public string? SmsMessageText
    {
        // Because an empty stored value falls back to the template, setting "" brings back the
        // selected template's cleaned text rather than leaving the box empty.
        get => !string.IsNullOrEmpty(_smsMessageText)
            ? _smsMessageText
            : CleanSmsText(SelectedSmsTemplate?.text);
        set
        {
            if (_smsMessageText != value)
            {
                _smsMessageText = value;
                OnPropertyChanged(nameof(SmsMessageText));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }
    }

    /// <summary>
    /// Saves the values currently shown, fallbacks included, into the patient. Queue, address and
    /// template are saved by id; the chosen destination is saved by display text, because option
    /// objects are rebuilt on every read.
    /// </summary>
    public void BackupSmsDraftToPatient()
    {
        if (ParentViewModel?.Patient == null)
        {
            return;
        }

        ParentViewModel.Patient.SmsDraft = new SmsDraftState
        {
            SelectedQueueId = SelectedSmsQueue?.id,
            SelectedOriginationAddressId = SelectedSmsOriginationAddress?.id,
            SelectedTemplateId = SelectedSmsTemplate?.id,
            DestinationText = SmsDestinationText,
            SelectedDestinationText = (SelectedSmsDestinationPhoneNumber as SmsDestinationOption)?.DisplayText
                ?? SelectedSmsDestinationPhoneNumber as string,
            MessageText = SmsMessageText,
            ActiveSegment = ActiveSegment
        };
    }

    /// <summary>
    /// Each lookup that finds no match is skipped and keeps the current selection. The steps run in
    /// order: queue (which clears template and message), address, template (which rewrites the
    /// message), destination option (which rewrites the destination text). The saved texts then
    /// overwrite what those setters produced, and the segment is set last.
    /// </summary>
    public void RestoreSmsDraftFromPatient()
    {
        var draft = ParentViewModel?.Patient?.SmsDraft;
        if (draft == null)
        {
            return;
        }

        // The id comparison is done on each queue. A saved null id matches only a queue whose id
        // is also null.
        var restoredQueue = ParentViewModel.Agent?.SmsQueues
            ?.FirstOrDefault(q => q.id == draft.SelectedQueueId);
        if (restoredQueue != null)
        {
            SelectedSmsQueue = restoredQueue;
        }

        var restoredOriginationAddress = ParentViewModel.Agent?.SmsOriginationAddresses
            ?.FirstOrDefault(o => o.id == draft.SelectedOriginationAddressId);
        if (restoredOriginationAddress != null)
        {
            SelectedSmsOriginationAddress = restoredOriginationAddress;
        }

        // AvailableSmsTemplates is filtered by SelectedSmsQueue.templates, so restore the
        // template after the queue so the lookup against AvailableSmsTemplates can succeed.
        var restoredTemplate = AvailableSmsTemplates
            .FirstOrDefault(t => t.id == draft.SelectedTemplateId);
        if (restoredTemplate != null)
        {
            SelectedSmsTemplate = restoredTemplate;
        }

        // Matching is by DisplayText, because the saved option object no longer exists in the
        // rebuilt list.
        var restoredDestination = SmsDestinationOptions
            .FirstOrDefault(o => o.DisplayText == draft.SelectedDestinationText);
        if (restoredDestination != null)
        {
            SelectedSmsDestinationPhoneNumber = restoredDestination;
        }

        SmsDestinationText = draft.DestinationText ?? string.Empty;
        SmsMessageText = draft.MessageText ?? string.Empty;
        // Set last, so that if the draft was on SMS, the panel resize runs only after every field
        // has been restored.
        ActiveSegment = draft.ActiveSegment;
    }

    /// <summary>
    /// The message is editable only when the template's templateEditable is exactly 1. With no
    /// template it is read-only.
    /// </summary>
    public bool IsSmsMessageReadOnly => (SelectedSmsTemplate?.templateEditable != 1);

    public bool IsSmsMessageEditable => !IsSmsMessageReadOnly;

    public bool IsSendingSms
    {
        get => _isSendingSms;
        set
        {
            if (_isSendingSms != value)
            {
                _isSendingSms = value;
                OnPropertyChanged(nameof(IsSendingSms));
                OnPropertyChanged(nameof(CanSendSms));
            }
        }
    }

    public string? SmsSendStatusMessage
    {
        get => _smsSendStatusMessage;
        set
        {
            if (_smsSendStatusMessage != value)
            {
                _smsSendStatusMessage = value;
                OnPropertyChanged(nameof(SmsSendStatusMessage));
                OnPropertyChanged(nameof(SmsSendStatusVisible));
            }
        }
    }

    public bool SmsSendSucceeded
    {
        get => _smsSendSucceeded;
        set
        {
            if (_smsSendSucceeded != value)
            {
                _smsSendSucceeded = value;
                OnPropertyChanged(nameof(SmsSendSucceeded));
            }
        }
    }

    public bool SmsSendStatusVisible => !string.IsNullOrWhiteSpace(SmsSendStatusMessage);

    public bool IsSmsConfigured
    {
        get
        {
            // All three lists must exist and be non-empty. A missing agent makes every check
            // false.
            var smsQueuesConfigured = ParentViewModel?.Agent?.SmsQueues?.Any() == true;
            var smsOriginationAddressesConfigured = ParentViewModel?.Agent?.SmsOriginationAddresses?.Any() == true;
            var smsTemplatesConfigured = ParentViewModel?.Agent?.SmsTemplates?.Any() == true;

            return smsQueuesConfigured && smsOriginationAddressesConfigured && smsTemplatesConfigured;
        }
    }

    public bool HasOutboundSmsEntitlement
    {
        get
        {
            const int smsFeatureCode = 111;
            var loginResponse = _authenticationService.LoginResponse;
            // The feature level must equal 1. A missing login response compares null to 1 and
            // yields false.
            var hasSmsFeature = loginResponse?.GetFeatureLevel(smsFeatureCode) == 1;
            if (!hasSmsFeature)
            {
                return false;
            }

            const int smsMainPrivilegeId = 77;
            var outboundPrivilege = _authenticationService.LoginResponse?.GetUserPrivilege(smsMainPrivilegeId);
            // The privilege must be present and not negative. Null or any negative value denies
            // outbound SMS.
            return outboundPrivilege.HasValue && outboundPrivilege.Value >= 0;
        }
    }

    public bool IsSmsAvailable => IsSmsConfigured && HasOutboundSmsEntitlement;

    public Visibility SmsConfigurationVisibility => IsSmsAvailable ? Visibility.Visible : Visibility.Collapsed;

    public Visibility SmsNotConfiguredVisibility => IsSmsAvailable ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Destination and message are read through their fallback getters, so the caller's number and
    /// the template text count as filled. IsSendingSms blocks a second send while one is in flight.
    /// </summary>
    public bool CanSendSms =>
        IsSmsAvailable &&
        SelectedSmsQueue != null &&
        SelectedSmsOriginationAddress != null &&
        !string.IsNullOrWhiteSpace(SmsDestinationText) &&
        !string.IsNullOrWhiteSpace(SmsMessageText) &&
        !IsSendingSms;

    /// <summary>
    /// Uses the fallback queue, so calling is possible without an explicit queue choice as long as
    /// the agent has a queue.
    /// </summary>
    public bool CanCall => (SelectedQueue != null) && (SelectedPhoneNumber != null);

    /// <summary>
    /// A missing parent counts as buttons disabled.
    /// </summary>
    public bool CanCallButton => CanCall && (ParentViewModel?.AreButtonsEnabled ?? false);

    public bool MainContentAreaVisible => ActiveSegment != PatientSegment.Journal;

    public bool JournalContentAreaVisible => ActiveSegment == PatientSegment.Journal;

    /// <summary>
    /// A null Appointments list makes the lifted comparison false. Before appointments load, the
    /// results area is collapsed and the "no results" area is shown.
    /// </summary>
    public Visibility AppointmentsResultsVisibility => ParentViewModel?.Patient?.Appointments?.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

    public Visibility AppointmentsNoResultsVisibility => ParentViewModel?.Patient?.Appointments?.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// "No results" appears only on the Reminders tab with a loaded, empty list. A null journal
    /// makes Count == 0 false, so the message stays hidden until data exists.
    /// </summary>
    public Visibility RemindersNoResultsVisibility => ((JournalSegment == JournalSegment.Reminders) & (ParentViewModel?.Patient?.Journal?.Reminders?.Count == 0)) ? Visibility.Visible : Visibility.Collapsed;

    public Visibility AllergiesNoResultsVisibility => ((JournalSegment == JournalSegment.Sensitivities) & (ParentViewModel?.Patient?.Journal?.Allergies?.Count == 0)) ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ReferralsNoResultsVisibility => ((JournalSegment == JournalSegment.Referrals) & (ParentViewModel?.Patient?.Journal?.Referrals?.Count == 0)) ? Visibility.Visible : Visibility.Collapsed;

    public Visibility AllergiesAlertVisibility => ((JournalSegment == JournalSegment.Sensitivities) & (ParentViewModel?.Patient?.Journal?.Allergies?.Count != 0)) ? Visibility.Visible : Visibility.Collapsed;
    
    /// <summary>
    /// Returns the patient's live collection. Replacing the collection needs a PropertyChanged for
    /// this name, which LoadAppointments raises.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Appointment>? PatientAppointments => ParentViewModel?.Patient?.Appointments;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// These return the journal's live collections. Replacing the journal is signalled through
    /// Patient_PropertyChanged.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<string>? PatientAlerts => ParentViewModel?.Patient?.Journal?.Alerts;
    public System.Collections.ObjectModel.ObservableCollection<string>? PatientReminders => ParentViewModel?.Patient?.Journal?.Reminders;
    public System.Collections.ObjectModel.ObservableCollection<string>? PatientAllergies => ParentViewModel?.Patient?.Journal?.Allergies;
    public System.Collections.ObjectModel.ObservableCollection<string>? PatientReferrals => ParentViewModel?.Patient?.Journal?.Referrals;

    public async Task LoadGARRADEXPatientAsync()
    {
        // The IsLoading guard ignores a second call while any load is running; the finally block
        // releases it on every exit path.
        if (!IsLoading)
        {
            IsLoading = true;

            try
            {
                // Identify the current patient
                var result = await _garradexComms.GetCurrentPatientIDAsync();
                // The error description is logged on every response, successful or not.
                Logger.StoreLog(result.errorDescriptionFromGARRADEX, LoggingEventFrom.GARRADEX);
                if (!result.success)
                {
                    ParentViewModel.ErrorMessageGARRADEX = result.extraExplanationForUser ?? "Unable to get patient ID.";
                    return;
                }
                
                // The code treats "-1" as no patient being available and stops before asking for
                // demographics.
                if (result.garradexData.currentPatientId == "-1")
                {
                    ParentViewModel.ErrorMessageGARRADEX = "There are no patients available.";
                    return;
                }

                // The same result variable is reused for the second request, and its data is read
                // only after the success check.
                result = await _garradexComms.GetPatientDemographicAsync(result.garradexData.currentPatientId);
                Logger.StoreLog(result.errorDescriptionFromGARRADEX, LoggingEventFrom.GARRADEX);
                if (!result.success)
                {
                    ParentViewModel.ErrorMessageGARRADEX = result.extraExplanationForUser;
                    return;
                }

                var patientRecord = result.garradexData.patientRecord;
                // Appointments and Journal are left unset on the new patient, so the Appointments
                // and Journal segments fetch them on first visit.
                var newPatient = new PatientModel();
                newPatient.Id = patientRecord.DBID;
                newPatient.DateOfBirth = patientRecord.DateOfBirth;
                newPatient.FirstNames = patientRecord.FirstNames;
                newPatient.LastName = patientRecord.FamilyName;
                // The address is copied field by field. A missing Address on the record throws
                // here, and the catch block below handles it.
                var address = new Address
                {
                    HouseNameFlat = patientRecord.Address.HouseNameFlat,
                    Street = patientRecord.Address.Street,
                    Town = patientRecord.Address.Town,
                    Village = patientRecord.Address.Village,
                    County = patientRecord.Address.County,
                    PostCode = patientRecord.Address.PostCode
                };
                newPatient.Address = address;
                // Numbers are added in a fixed order (Alternate, Home, Mobile, Work), and blank
                // ones are skipped. Example: a record with only Home and Mobile set gives two
                // entries, which appear after Caller ID in the SMS destination list.
                var phoneNumbers = new List<PhoneNumber>();
                if (!string.IsNullOrWhiteSpace(patientRecord.AlternateTelephone))
                {
                    phoneNumbers.Add(new PhoneNumber
                    {
                        Label = "Alternate",
                        Number = new ParsedPhoneNumber(patientRecord.AlternateTelephone)
                    });
                }
                if (!string.IsNullOrWhiteSpace(patientRecord.HomeTelephone))
                {
                    phoneNumbers.Add(new PhoneNumber
                    {
                        Label = "Home",
                        Number = new ParsedPhoneNumber(patientRecord.HomeTelephone)
                    });
                }
                if (!string.IsNullOrWhiteSpace(patientRecord.Mobile))
                {
                    phoneNumbers.Add(new PhoneNumber
                    {
                        Label = "Mobile",
                        Number = new ParsedPhoneNumber(patientRecord.Mobile)
                    });
                }
                if (!string.IsNullOrWhiteSpace(patientRecord.WorkTelephone))
                {
                    phoneNumbers.Add(new PhoneNumber
                    {
                        Label = "Work",
                        Number = new ParsedPhoneNumber(patientRecord.WorkTelephone)
                    });
                }
                newPatient.PhoneNumbers = phoneNumbers;

                // Setting Patient raises the parent's change, which clears the GARRADEX error and
                // subscribes to the new patient's changes here.
                ParentViewModel.Patient = newPatient;
            }
            catch (Exception ex)
            {
                Logger.StoreLog(ex.Message, LoggingEventFrom.GARRADEX);
                ParentViewModel.ErrorMessageGARRADEX = "An unknown error occurred retrieving patient information from GARRADEX";
            }
            finally
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Unlike the patient load, this method has no IsLoading guard. Each run replaces the patient's
    /// Appointments, and a failed run leaves the previous value in place.
    /// </summary>
    public async Task LoadAppointments()
    {
        if (ParentViewModel.Patient != null)
        {
            IsLoading = true;

            try
            {
                var result = await _garradexComms.GetPatientAppointmentsAsync(ParentViewModel.Patient.Id);
                Logger.StoreLog(result.errorDescriptionFromGARRADEX, LoggingEventFrom.GARRADEX);
                if (!result.success)
                {
                    // Clearing IsLoading here and again in finally is harmless, because the setter
                    // ignores an unchanged value.
                    IsLoading = false;
                    ParentViewModel.ErrorMessageGARRADEX = result.extraExplanationForUser;
                    return;
                }

                // Each slot keeps the holders the GP system lists for it.
                var appointments = result.garradexData.patientAppointments.Appointments;
                // A new collection is assigned rather than cleared, so the three notifications
                // below are needed to rebind the page to it.
                ParentViewModel.Patient.Appointments = new System.Collections.ObjectModel.ObservableCollection<Appointment>();

                foreach (var appointment in appointments)
                    ParentViewModel.Patient.Appointments.Add(appointment);

                OnPropertyChanged(nameof(PatientAppointments));
                OnPropertyChanged(nameof(AppointmentsResultsVisibility));
                OnPropertyChanged(nameof(AppointmentsNoResultsVisibility));
            }
            catch (Exception ex)
            {
                Logger.StoreLog(ex.Message, LoggingEventFrom.GARRADEX);
                ParentViewModel.ErrorMessageGARRADEX = "An unknown error occurred retrieving patient information from GARRADEX";
            }
            finally
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Assigning Journal raises the patient's own change event. Patient_PropertyChanged then
    /// refreshes the journal lists and visibilities.
    /// </summary>
    public async Task LoadJournal()
    {
        if (ParentViewModel.Patient != null)
        {
            IsLoading = true;

            try
            {
                var journal = await _garradexComms.GetPatientJournalAsync(ParentViewModel.Patient.Id);
                ParentViewModel.Patient.Journal = journal;
            }
            catch (Exception ex)
            {
                Logger.StoreLog(ex.Message, LoggingEventFrom.GARRADEX);
                ParentViewModel.ErrorMessageGARRADEX = "An unknown error occurred retrieving patient information from GARRADEX";
            }
            finally
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Runs only while Appointments is still null. A failed load leaves it null, so opening the tab
    /// again retries.
    /// </summary>
    private async void LoadAppointmentsIfNeeded()
    {
        if (ParentViewModel.Patient != null && ParentViewModel.Patient.Appointments == null)
        {
            try
            {
                await LoadAppointments();
            }
            catch (Exception ex)
            {
                Logger.StoreLog(ex.Message, LoggingEventFrom.GARRADEX);
            }
        }
    }

    /// <summary>
    /// Same rule for the journal: it loads once per patient unless an earlier attempt left it null.
    /// </summary>
    private async void LoadJournalIfNeeded()
    {
        if (ParentViewModel.Patient != null && ParentViewModel.Patient.Journal == null)
        {
            try
            {
                await LoadJournal();
            }
            catch (Exception ex)
            {
                Logger.StoreLog(ex.Message, LoggingEventFrom.GARRADEX);
            }
        }
    }

    private void ParentViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A new patient clears the error message and subscribes to that patient's changes, so a
        // later journal assignment reaches Patient_PropertyChanged.
        if (e.PropertyName == nameof(MainWindowViewModel.Patient))
        {
            if (ParentViewModel.Patient != null)
            {
                ParentViewModel.ErrorMessageGARRADEX = null;
                ParentViewModel.Patient.PropertyChanged += Patient_PropertyChanged;
            }

            OnPropertyChanged(nameof(SmsDestinationOptions));
            OnPropertyChanged(nameof(AppointmentsResultsVisibility));
            OnPropertyChanged(nameof(AppointmentsNoResultsVisibility));
            OnPropertyChanged(nameof(PatientAlerts));
            OnPropertyChanged(nameof(PatientReminders));
            OnPropertyChanged(nameof(PatientAllergies));
            OnPropertyChanged(nameof(PatientReferrals));
        }

        if (e.PropertyName == nameof(MainWindowViewModel.Call))
        {
            // The destination getter reads the call only when no text has been typed, so it is
            // re-raised only in that case.
            if (string.IsNullOrWhiteSpace(_smsDestinationText))
            {
                OnPropertyChanged(nameof(SmsDestinationText));
            }

            OnPropertyChanged(nameof(SmsDestinationOptions));
            OnPropertyChanged(nameof(CanCall));
            OnPropertyChanged(nameof(CanCallButton));
            OnPropertyChanged(nameof(CanSendSms));
        }

        // Queue, address and template fallbacks, as well as the SMS configuration, all read the
        // agent, so every property derived from it is raised.
        if (e.PropertyName == nameof(MainWindowViewModel.Agent))
        {
            OnPropertyChanged(nameof(SelectedQueue));
            OnPropertyChanged(nameof(SelectedSmsQueue));
            OnPropertyChanged(nameof(SelectedSmsOriginationAddress));
            OnPropertyChanged(nameof(AvailableSmsTemplates));
            OnPropertyChanged(nameof(SelectedSmsTemplate));
            OnPropertyChanged(nameof(SmsMessageText));
            OnPropertyChanged(nameof(IsSmsMessageReadOnly));
            OnPropertyChanged(nameof(IsSmsMessageEditable));
            OnPropertyChanged(nameof(IsSmsConfigured));
            OnPropertyChanged(nameof(HasOutboundSmsEntitlement));
            OnPropertyChanged(nameof(IsSmsAvailable));
            OnPropertyChanged(nameof(SmsConfigurationVisibility));
            OnPropertyChanged(nameof(SmsNotConfiguredVisibility));
            OnPropertyChanged(nameof(CanCall));
            OnPropertyChanged(nameof(CanCallButton));
            OnPropertyChanged(nameof(CanSendSms));
        }

        if (e.PropertyName == nameof(MainWindowViewModel.AreButtonsEnabled))
        {
            OnPropertyChanged(nameof(CanCallButton));
        }
    }

    private void Patient_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PatientModel.Journal))
        {
            OnPropertyChanged(nameof(PatientAlerts));
            OnPropertyChanged(nameof(PatientReminders));
            OnPropertyChanged(nameof(PatientReferrals));
            OnPropertyChanged(nameof(PatientAllergies));
            OnPropertyChanged(nameof(RemindersNoResultsVisibility));
            OnPropertyChanged(nameof(AllergiesNoResultsVisibility));
            OnPropertyChanged(nameof(AllergiesAlertVisibility));
            OnPropertyChanged(nameof(ReferralsNoResultsVisibility));
        }
    }

    public async Task MakeCall()
    {
        // The direction is set before dialing, presumably so anything triggered by the call
        // already sees it as outbound.
        _callService.CallDirection = Enums.CallDirection.outbound;

        // In test mode, the number from DevTestNumber in the settings is dialed instead of the
        // selected patient number, while the selected queue is still used.
        if (_settings.TestMode)
        {
            string destinationNumber = _settings.DevTestNumber;
            await _webSocketCommander.CallCurrentPatient(SelectedQueue.id, new ParsedPhoneNumber(destinationNumber));
        }
        else
        {
            await _webSocketCommander.CallCurrentPatient(SelectedQueue.id, SelectedPhoneNumber.Number);
        }

        // Switching to Details runs the ActiveSegment setter, which shrinks the SMS panel if it
        // was shown.
        ActiveSegment = PatientSegment.Details;
    }

    public async Task SendSms()
    {
        try
        {
            // The status is cleared and sending is blocked before any work starts. The finally
            // block unblocks sending on success, failure or exception.
            IsSendingSms = true;
            SmsSendStatusMessage = null;

            // Example: picking an option and leaving its DisplayText unchanged sends its
            // DestinationText. If that text parses as a valid number, the E.164 form without the
            // plus is sent; otherwise the raw text is sent as it is.
            var destinationText = GetSelectedDestinationDisplayValue();
            var destinationNumber = new ParsedPhoneNumber(destinationText);
            var receiver = destinationNumber.IsValid ? destinationNumber.E164WithoutPlus : destinationText;

            var request = new SendSmsRequest
            {
                receiver = receiver,
                originator = SelectedSmsOriginationAddress!.smsOriginationAddress,
                templateUsed = SelectedSmsTemplate?.id,
                templateUsedName = SelectedSmsTemplate?.name,
                message = CleanSmsText(SmsMessageText)
            };

            _logger.Info($"Sending SMS to {request.receiver} from {request.originator} using template {request.templateUsed} ({request.templateUsedName}) with message {request.message}");
            var response = await _authenticatedApiClient.PostForResponseAsync("/sms/v1/send", request);
            // The body is parsed before the status check, so a failure can show the server's own
            // message. An empty body gives null and the default text.
            var payload = string.IsNullOrWhiteSpace(response.Content)
                ? null
                : Newtonsoft.Json.JsonConvert.DeserializeObject<SendSmsResponse>(response.Content);

            // 200 and 202 both count as success but show different messages. Any other status
            // counts as failure.
            if (response.StatusCode == 200 || response.StatusCode == 202)
            {
                SmsSendSucceeded = true;
                SmsSendStatusMessage = response.StatusCode == 202 ? "SMS accepted." : "SMS sent.";
            }
            else
            {
                SmsSendSucceeded = false;
                SmsSendStatusMessage = payload?.message ?? "Failed to send SMS.";
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Failed to send SMS.");
            SmsSendSucceeded = false;
            SmsSendStatusMessage = "Failed to send SMS.";
        }
        finally
        {
            IsSendingSms = false;
        }
    }

    public async Task ResetSMS()
    {
        // An empty status makes SmsSendStatusVisible false, which hides the banner.
        SmsSendSucceeded = true;
        SmsSendStatusMessage = string.Empty;
        // Only an editable message is cleared. Clearing it makes the getter fall back to the
        // template's text.
        if (IsSmsMessageEditable)
        {
            SmsMessageText = string.Empty;
        }

        // A null destination makes the getter fall back to the active call's number.
        SmsDestinationText = null;
        SelectedSmsDestinationPhoneNumber = null;
    }

    /// <summary>
    /// Example: "&lt;hc&gt;Hello&lt;/hc&gt; &lt;b&gt;there&lt;/b&gt;" becomes "Hello there". Null
    /// or empty input gives an empty string.
    /// </summary>
    private static string CleanSmsText(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        var cleaned = HighContrastTagRegex.Replace(text, "");
        return GenericTagRegex.Replace(cleaned, string.Empty);
    }

    private string GetSelectedDestinationDisplayValue()
    {
        if (SelectedSmsDestinationPhoneNumber is SmsDestinationOption selectedOption)
        {
            // The comparison is ordinal. If the text was edited after an option was picked, even
            // by one character, the typed text is used.
            if (string.Equals(SmsDestinationText, selectedOption.DisplayText, StringComparison.Ordinal))
            {
                return selectedOption.DestinationText;
            }
        }

        return SmsDestinationText;
    }

    public void Dispose()
    {
        // Detaches from the parent so the parent no longer updates this instance.
        ParentViewModel.PropertyChanged -= ParentViewModel_PropertyChanged;
    }
    
    /// <summary>
    /// The argument carries the new IsLoading value.
    /// </summary>
    public event EventHandler<bool> IsLoadingChanged;

    private void OnIsLoadingChanged()
    {
        IsLoadingChanged?.Invoke(this, _isLoading);
    }
}

using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ZalsaTor.Commands;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Models.ExoPhoneService;
using ZalsaTor.Models.Messages;
using ZalsaTor.Pages;
using ZalsaTor.Services;
using ZalsaTor.Services.ConnectionStatus;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using NLog;
using ZalsaTor.Models.Requests;


namespace ZalsaTor.ViewModels;

public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
{
    public event EventHandler<PageType>? NavigationRequested
    {
        add => chj += value;
        remove => chj -= value;
    }

    public event EventHandler<int>? PageUpdateSizeRequested
    {
        add => chk += value;
        remove => chk -= value;
    }
    

    public void RaisePageUpdateSizeRequested(int size)
    {
        chk?.Invoke(this, size);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        chi?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Returns false and raises no notification when the value is unchanged.
        if (Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }


    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Disposal runs once; a second call returns at once.
        if (cfo) return;

        if (disposing)
        {
            cif(null);
            StopRegistrationMonitorAsync();
            cid?.Dispose();
            cid = null;

            StopTimer();

            if (cia != null)
            {
                // The Tick handler is detached so the dispatcher timer stops calling into this
                // view model after disposal.
                cia.Stop();
                cia.Tick -= OnTimerTick;
                cia = null;
            }

            cik();

            cez?.Dispose();
        }

        cfo = true;
    }


    #region Call Management Properties

    public string CallTimer
    {
        get => chn;
        set
        {
            if (chn != value)
            {
                chn = value;
                OnPropertyChanged(nameof(CallTimer));
            }
        }
    }

    public string CallDisplay
    {
        get
        {
            // With no patient numbers, fall back to the caller's local number, or an empty string
            // when there is no call.
            if (Call is null || Patient?.PhoneNumbers is null)
            {
                return Call?.Cli?.Local ?? string.Empty;
            }

            // The patient's first names are shown only when the caller's E164 number matches one
            // of the patient's numbers; otherwise the local form of the caller number is shown.
            var matchedNumber = Patient.PhoneNumbers.FirstOrDefault(pn => pn.Number?.E164 == Call.Cli?.E164);
            return matchedNumber is not null ? Patient.FirstNames : Call.Cli?.Local ?? string.Empty;
        }
    }

    private void StartTimer()
    {
        // The start time is kept so each tick recomputes elapsed time from the clock, and a late
        // or skipped tick does not make the display drift.
        chm = DateTime.Now;
        chl = new System.Timers.Timer(1000);
        chl.Elapsed += OnTimerElapsed;
        chl.Start();
    }

    private void StopTimer()
    {
        chl?.Stop();
        chl?.Dispose();
        chl = null;
        // Clearing the start time makes any Elapsed callback still in flight after the stop return
        // early instead of overwriting the reset "00:00".
        chm = null;
        CallTimer = "00:00";
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the text is handed to the UI
    /// dispatcher when one is available; bound properties must change on the UI thread.
    /// </summary>
    private void OnTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        if (!chm.HasValue) return;

        var elapsed = DateTime.Now - chm.Value;
        var timerText = elapsed.Minutes.ToString(l.ls(599727246)) + l.ls(599727281) +
                        elapsed.Seconds.ToString(l.ls(599727246));

        if (cfj != null)
        {
            cfj.TryEnqueue(() => CallTimer = timerText);
            return;
        }

        CallTimer = timerText;
    }

    public void OnCallStarted() => StartTimer();
    public void OnCallEnded() => StopTimer();
    #endregion

    #region Command Implementations

    public ICommand MuteCommand { get => cho; private set => cho = value; }
    public ICommand HoldCommand { get => chp; private set => chp = value; }
    public ICommand TransferCommand { get => chq; private set => chq = value; }
    public ICommand EndCallCommand { get => chr; private set => chr = value; }
    public ICommand AnswerCallCommand { get => chs; private set => chs = value; }

    private async void AgentCommandExecute(object parameter)
    {
        await cig(parameter);
    }

    private bool CanExecuteAgentAction(object parameter) => Agent != null;

    private bool CanExecuteAgentRequest(object parameter) => Agent != null;

    private bool CanSelectContactMethod(object parameter) => Agent != null && parameter is ContactMethod;

    private bool CanExecuteCallAction(object parameter) => Call != null;

    private bool CanExecuteCallRequest(object parameter) => Call != null;

    private bool CanExecuteCallUpdate(object parameter) => Call != null;

    private ContactMethodOption CreateContactMethodOption(ContactMethod method)
    {
        return new ContactMethodOption
        {
            Method = method,
            DisplayName = cif(method, cfw),
            IconSource = cie(method),
            IconSourceSelected = cif(method),
            IsSelected = Agent?.ContactMethod == method
        };
    }

    private void RefreshChannels()
    {
        Agent.myChannels.Clear();
        foreach (var channel in cfr)
        {
            Agent.myChannels.Add(channel);
        }
    }

    private void ToggleMute()
    {
        if (Call != null)
        {
            Call.Mute = !Call.Mute;
        }
    }

    private void ResetGpConnection()
    {
        cfb.GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus.Initialising);
        gpConnected = null;
    }

    #endregion

    private void OnAgentViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CallService.IncomingCall))
        {
            // The call service can raise this from any thread, so the visibility notifications are
            // queued onto the UI dispatcher.
            cfj.TryEnqueue(() =>
            {
                OnPropertyChanged(nameof(EndCallControlsVisibility));
                OnPropertyChanged(nameof(AnswerCallControlsVisibility));
            });
        }

        if (e.PropertyName == nameof(CallModel.Mute))
        {
            cfj.TryEnqueue(() =>
            {
                OnPropertyChanged(nameof(MuteIconSource));
            });
        }
    }

    #region UI Properties

    public string MuteIconSource => Call?.Mute == true ? "Assets/btnUnMute.png" : "Assets/btnMute.png";
    public string HoldIconSource => Call?.Hold == true ? "Assets/btnRelease.png" : "Assets/btnHold.png";
    public string EndCallIconSource => "Assets/btnHangUp.png";
    public string AnswerCallIconSource => "Assets/btnAnswerCall.png";

    public Visibility CallControlsVisibility =>
        Agent?.agentState == FusionWebSocketClient.AgentStates.Interaction ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// A forced agent state is shown with the same wrap-up panel as a normal wrap-up.
    /// </summary>
    public Visibility WrapupVisibility =>
        Agent?.agentState == FusionWebSocketClient.AgentStates.Wrapup ||
        Agent?.agentState == FusionWebSocketClient.AgentStates.AgentForced
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// End-call controls stay visible while ringing or while an incoming call is flagged, not only
    /// during an interaction.
    /// </summary>
    public Visibility EndCallControlsVisibility =>
        Agent?.agentState == FusionWebSocketClient.AgentStates.Interaction ||
        Agent?.agentState == FusionWebSocketClient.AgentStates.Ringing ||
        cfg?.IncomingCall == true
            ? Visibility.Visible
            : Visibility.Collapsed;

    public Visibility AnswerCallControlsVisibility =>
        cfg?.IncomingCall == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// The second classification input is shown only during wrap-up and only when the call's queue
    /// asks for it.
    /// </summary>
    public Visibility SecondClassificationVisibility =>
        Call?.queue.secondClassification == true && WrapupVisibility == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;

    public string CallTitleText
    {
        get
        {
            if (Agent?.agentState == FusionWebSocketClient.AgentStates.Wrapup ||
                Agent?.agentState == FusionWebSocketClient.AgentStates.AgentForced)
                return "WRAPPING UP";
            // With no call loaded, the title falls back to "INCOMING CALL".
            if (Call?.outBoundCall != true)
                return "INCOMING CALL";
            return "OUTGOING CALL";
        }
    }

    public bool IsContactMethodFlyoutOpen
    {
        get => cht;
        set
        {
            if (cht != value)
            {
                cht = value;
                OnPropertyChanged(nameof(IsContactMethodFlyoutOpen));
                // The contact-method icon depends on whether the flyout is open, so both
                // notifications are raised together.
                OnPropertyChanged(nameof(ContactMethodIconSource));
            }
        }
    }

    public ClassificationData SelectedClassification
    {
        get => chu;
        set
        {
            chu = value;
            OnPropertyChanged(nameof(SelectedClassification));
            OnPropertyChanged(nameof(CharactersRemainingDisplay));
            OnPropertyChanged(nameof(CanCompleteCallButton));
            OnPropertyChanged(nameof(HasValidPrimary));
        }
    }

    public string SecondaryClassification
    {
        get => chv;
        set
        {
            chv = value;
            OnPropertyChanged(nameof(SecondaryClassification));
            OnPropertyChanged(nameof(CharactersRemainingDisplay));
            OnPropertyChanged(nameof(CanCompleteCallButton));
            OnPropertyChanged(nameof(HasValidSecondary));
            OnPropertyChanged(nameof(MessageLengthDisplay));
        }
    }

    /// <summary>
    /// The count is shown against a 500-character limit, e.g. "12/500"; a null text counts as 0.
    /// </summary>
    public string MessageLengthDisplay => $"{SecondaryClassification?.Length ?? 0}/500";



    public int TimerExtend
    {
        get => chw;
        set
        {
            chw = value;
            OnPropertyChanged(nameof(TimerExtend));
            OnPropertyChanged(nameof(TimerButtonText));
        }
    }

    public string TimerText
    {
        get => chx;
        set
        {
            chx = value;
            OnPropertyChanged(nameof(TimerText));
        }
    }

    /// <summary>
    /// Shows the remaining extension count as a label, e.g. TimerExtend 2 gives "+2:00".
    /// </summary>
    public string TimerButtonText => $"+{TimerExtend}:00";

    public ICommand CompleteCommand => chy;

    public ICommand ExtendWrapup => chz;

    private void StartCountdown()
    {
        // Restarting stops the old countdown timer and detaches its handler first, so two timers
        // never decrement the same counter.
        if (cia is not null)
        {
            cia.Stop();
            cia.Tick -= OnTimerTick;
        }

        // Formatted as minutes and seconds, e.g. 125 seconds shows "2:05".
        TimerText = TimeSpan.FromSeconds(cib).ToString(@"m\:ss");
        cia = new()
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        cia.Tick += OnTimerTick;
        cia.Start();
    }

    private void OnTimerTick(object? sender, object e)
    {
        // The countdown stops at zero and never goes negative; the timer is stopped on the first
        // tick that finds it at zero.
        if (cib > 0)
        {
            cib--;
            TimerText = TimeSpan.FromSeconds(cib).ToString(@"m\:ss");
            return;
        }

        cia.Stop();
    }

    private void CompleteCommandExecute(object parameter)
    {
        if (Call is null) return;

        // These checks are the same rules as HasValidPrimary and HasValidSecondary, so completion
        // is refused exactly when the button would be disabled.
        if ((Call.queue.mandatoryClassification && SelectedClassification == null) ||
            (Call.queue.mandatorySecondClassification && string.IsNullOrEmpty(SecondaryClassification)))
        {
            ErrorMessage = l.ls(599727915);
            return;
        }

        cia?.Stop();
        // With no classification selected, 0 is sent as the classification id.
        var classificationId = (int)(SelectedClassification?.id ?? 0L);
        cfa.ClassifyCall(Call.incomingCallId, classificationId).ConfigureAwait(false);
        cfa.ExitTimedStatus(Call.incomingCallId, classificationId, SecondaryClassification).ConfigureAwait(false);
        // Clearing both selections also raises the change notifications that re-evaluate
        // CanCompleteCallButton for the next wrap-up.
        SelectedClassification = null;
        SecondaryClassification = null;
        ErrorMessage = null;
        cfa.GetCallHistory().ConfigureAwait(false);
    }

    private void ExtendWrapupExecute(object parameter)
    {
        if (Call is null) return;

        // Each extension adds cic seconds to the remaining time and uses up one of the TimerExtend
        // allowance.
        cib += cic;
        TimerExtend -= 1;
        TimerText = TimeSpan.FromSeconds(cib).ToString(@"m\:ss");
        cfa.ExtendAgentStatustime(Call.outBoundCall ? l.ls(599727257) : l.ls(599727339)).ConfigureAwait(false);
    }

    /// <summary>
    /// True when the queue does not require a primary classification or one is selected.
    /// </summary>
    public bool HasValidPrimary => Call?.queue.mandatoryClassification != true || SelectedClassification != null;

    public bool HasValidSecondary => Call?.queue.mandatorySecondClassification != true ||
                                     !string.IsNullOrEmpty(SecondaryClassification);

    public bool CanCompleteCallButton
    {
        get => HasValidPrimary && HasValidSecondary;
    }

    #endregion


    #region Registration Monitoring Methods

    private void StartRegistrationMonitorAsync()
    {
        // Cancel any existing monitoring
        cid?.Cancel();
        // Each run gets a new token source; the previous run is cancelled first so only one
        // monitor loop is active.
        cid = new CancellationTokenSource();

        var token = cid.Token;

        // Launch monitoring in background thread to avoid UI freezing
        _ = Task.Run(async () => await MonitorRegistrationStatus(token), token);
    }

    private void StopRegistrationMonitorAsync()
    {
        cid?.Cancel();
    }


}
#endregion

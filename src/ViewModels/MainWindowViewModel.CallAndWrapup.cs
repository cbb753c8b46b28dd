/*
 * Runs the call and wrap-up side of the main window's view model. A one-second pool-thread timer
 * formats the call duration and hands the text to the UI dispatcher. Visibilities, icons and
 * titles are derived from the agent state, the current call and the call service's incoming flag.
 * The wrap-up countdown can be extended, and completion first checks the queue's mandatory
 * classifications, then sends classify and exit-timed-status through the web socket commander
 * before clearing the form. Setters raise notifications for the computed properties that depend on
 * them, and Dispose tears down the monitor, both timers, agent event handlers and the web socket
 * service once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ZalsaTor.Commands;
using ZalsaTor.Enums;
using ZalsaTor.Interfaces;
using ZalsaTor.Models;
using ZalsaTor.Models.Data;
using ZalsaTor.Services;
using ZalsaTor.Services.ConnectionStatus;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using NLog;
using ZalsaTor.Models.Requests;


namespace ZalsaTor.ViewModels;

public partial class MainWindowViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Set at the end of Dispose(bool) so later calls return at once and nothing is stopped or
    /// disposed twice.
    /// </summary>
    private bool _disposed;
    private CancellationTokenSource? _registrationMonitorCts;
    private ICommand _transferCommand;
    private bool _isContactMethodFlyoutOpen;
    private string _secondaryClassification;
    /// <summary>
    /// The number of wrap-up extensions left; ExtendWrapupExecute takes one per use, and
    /// TimerButtonText shows it, so 2 gives "+2:00".
    /// </summary>
    private int _timerExtend;
    private ICommand _completeCommand;
    private ICommand _extendWrapupCommand;

    public event EventHandler<PageType>? NavigationRequested;

    public event EventHandler<int>? PageUpdateSizeRequested;
    

    /// <summary>
    /// Passes the size to subscribers; with none subscribed, the null-conditional call does
    /// nothing.
    /// </summary>
    public void RaisePageUpdateSizeRequested(int size)
    {
        PageUpdateSizeRequested?.Invoke(this, size);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns false and raises nothing when object.Equals reports the values equal, including both
    /// null; otherwise it stores the value and notifies under the caller's property name.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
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

    /// <summary>
    /// With disposing false it only marks the instance disposed; managed teardown runs only from
    /// the public Dispose.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;

        if (disposing)
        {
            // The token is cancelled before its source is disposed, so the monitor observes
            // cancellation first.
            StopRegistrationMonitor();
            _registrationMonitorCts?.Dispose();
            _registrationMonitorCts = null;

            StopTimer();

            // The Tick handler is removed as well as the timer stopped, so the dropped timer no
            // longer calls OnTimerTick.
            if (_wrapupTimer != null)
            {
                _wrapupTimer.Stop();
                _wrapupTimer.Tick -= OnTimerTick;
                _wrapupTimer = null;
            }

            DetachAgentServiceEvents();

            _webSocketService?.Dispose();
        }

        _disposed = true;
    }


    #region Call Management Properties

    /// <summary>
    /// Backed by _connectingTime and written by StopTimer and the elapsed handler; it notifies only
    /// when the text actually changes.
    /// </summary>
    public string CallTimer
    {
        get => _connectingTime;
        set
        {
            if (_connectingTime != value)
            {
                _connectingTime = value;
                OnPropertyChanged(nameof(CallTimer));
            }
        }
    }

    /// <summary>
    /// Shows the patient's first names when one of the patient's numbers has the same E164 value as
    /// the caller, otherwise the caller's local number. With no call it is empty, and with no
    /// patient or number list it falls back to the local number.
    /// </summary>
    public string CallDisplay
    {
        get
        {
            if (Call is null || Patient?.PhoneNumbers is null)
            {
                return Call?.Cli?.Local ?? string.Empty;
            }

            var matchedNumber = Patient.PhoneNumbers.FirstOrDefault(pn => pn.Number?.E164 == Call.Cli?.E164);
            return matchedNumber is not null ? Patient.FirstNames : Call.Cli?.Local ?? string.Empty;
        }
    }

    /// <summary>
    /// Records the start time that OnTimerElapsed reads, then starts a System.Timers.Timer that
    /// raises Elapsed every 1000 ms on a pool thread.
    /// </summary>
    private void StartTimer()
    {
        _callStartTime = DateTime.Now;
        _callTimer = new System.Timers.Timer(1000);
        _callTimer.Elapsed += OnTimerElapsed;
        _callTimer.Start();
    }

    /// <summary>
    /// Clearing _callStartTime makes any elapsed callback already running return early or skip its
    /// queued update, and the display resets to "00:00".
    /// </summary>
    private void StopTimer()
    {
        _callTimer?.Stop();
        _callTimer?.Dispose();
        _callTimer = null;
        _callStartTime = null;
        CallTimer = "00:00";
    }

    private void OnTimerElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Read once: the call may end, clearing it, while this runs on the pool thread.
        var callStartTime = _callStartTime;
        if (!callStartTime.HasValue) return;

        var elapsed = DateTime.Now - callStartTime.Value;
        // Minutes come from the truncated total, so they do not wrap at 60, while seconds are the
        // 0–59 component; 125 seconds elapsed gives 2 minutes and 5 seconds.
        var timerText = ((int)elapsed.TotalMinutes).ToString(l.ls(599727246)) + l.ls(599727281) +
                        elapsed.Seconds.ToString(l.ls(599727246));

        // Without a dispatcher queue, the property is set directly on the timer's thread.
        if (dispatcherQueue != null)
        {
            // A call that ended before this runs keeps its reset timer.
            dispatcherQueue.TryEnqueue(() => { if (_callStartTime == callStartTime) CallTimer = timerText; });
            return;
        }

        CallTimer = timerText;
    }

    public void OnCallStarted() => StartTimer();
    public void OnCallEnded() => StopTimer();
    #endregion

    #region Command Implementations

    public ICommand MuteCommand { get => _muteCommand; private set => _muteCommand = value; }
    public ICommand HoldCommand { get => _holdCommand; private set => _holdCommand = value; }
    public ICommand TransferCommand { get => _transferCommand; private set => _transferCommand = value; }
    public ICommand EndCallCommand { get => _endCallCommand; private set => _endCallCommand = value; }
    public ICommand AnswerCallCommand { get => _answerCallCommand; private set => _answerCallCommand = value; }

    /// <summary>
    /// As an async void command handler it returns at the first await, and no caller can await or
    /// catch the contact method change.
    /// </summary>
    private async void AgentCommandExecute(object parameter)
    {
        await ChangeContactMethodAsync(parameter);
    }

    /// <summary>
    /// The agent predicates need only an Agent and the call predicates only a Call;
    /// CanSelectContactMethod alone also checks the parameter's type.
    /// </summary>
    private bool CanExecuteAgentAction(object parameter) => Agent != null;

    private bool CanExecuteAgentRequest(object parameter) => Agent != null;

    private bool CanSelectContactMethod(object parameter) => Agent != null && parameter is ContactMethod;

    private bool CanExecuteCallAction(object parameter) => Call != null;

    private bool CanExecuteCallRequest(object parameter) => Call != null;

    private bool CanExecuteCallUpdate(object parameter) => Call != null;

    private ContactMethodOption CreateContactMethodOption(ContactMethod method)
    {
        // The same glyph serves as both the normal and selected icon; IsSelected is false when
        // there is no agent.
        return new ContactMethodOption
        {
            Method = method,
            DisplayName = GetContactMethodDisplayName(method),
            IconSource = GetContactMethodIconGlyph(method),
            IconSourceSelected = GetContactMethodIconGlyph(method),
            IsSelected = Agent?.ContactMethod == method
        };
    }

    /// <summary>
    /// Replaces the agent's channels with _pendingChannels in their order; Agent is dereferenced
    /// without a check, so it must be set.
    /// </summary>
    private void RefreshChannels()
    {
        Agent.myChannels.Clear();
        foreach (var channel in _pendingChannels)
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

    /// <summary>
    /// Reports Initialising to the connection status manager before clearing gpConnected back to
    /// null.
    /// </summary>
    private void ResetGpConnection()
    {
        _connectionStatusManager.GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus.Initialising);
        gpConnected = null;
    }

    #endregion

    /// <summary>
    /// Maps service property names to the view properties that depend on them and raises those
    /// through the dispatcher queue: IncomingCall refreshes both end and answer control visibility,
    /// and Mute refreshes the mute icon.
    /// </summary>
    private void OnCallServicePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CallService.IncomingCall))
        {
            dispatcherQueue.TryEnqueue(() =>
            {
                OnPropertyChanged(nameof(EndCallControlsVisibility));
                OnPropertyChanged(nameof(AnswerCallControlsVisibility));
            });
        }

        if (e.PropertyName == nameof(CallModel.Mute))
        {
            dispatcherQueue.TryEnqueue(() =>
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
        Agent?.agentState == AgentState.ON_CALL ? Visibility.Visible : Visibility.Collapsed;

    public Visibility WrapupVisibility =>
        Agent?.agentState == AgentState.WRAP_UP ||
        Agent?.agentState == AgentState.WAIT_FOR_CLASSIFICATION
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>
    /// Because an incoming call also shows these, the end-call controls appear alongside the answer
    /// controls while a call is being offered.
    /// </summary>
    public Visibility EndCallControlsVisibility =>
        Agent?.agentState == AgentState.ON_CALL ||
        Agent?.agentState == AgentState.ALERTING ||
        _callService?.IncomingCall == true
            ? Visibility.Visible
            : Visibility.Collapsed;

    public Visibility AnswerCallControlsVisibility =>
        _callService?.IncomingCall == true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Visible only when the call's queue asks for a second classification and the wrap-up panel
    /// itself is visible.
    /// </summary>
    public Visibility SecondClassificationVisibility =>
        Call?.queue.secondClassification == true && WrapupVisibility == Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;

    public string CallTitleText
    {
        // The wrap-up states take priority; after them, a missing call or a false outBoundCall
        // both read as incoming.
        get
        {
            if (Agent?.agentState == AgentState.WRAP_UP ||
                Agent?.agentState == AgentState.WAIT_FOR_CLASSIFICATION)
                return "WRAPPING UP";
            if (Call?.outBoundCall != true)
                return "INCOMING CALL";
            return "OUTGOING CALL";
        }
    }

    public bool IsContactMethodFlyoutOpen
    {
        get => _isContactMethodFlyoutOpen;
        set
        {
            if (_isContactMethodFlyoutOpen != value)
            {
                _isContactMethodFlyoutOpen = value;
                OnPropertyChanged(nameof(IsContactMethodFlyoutOpen));
            }
        }
    }

    public ClassificationData SelectedClassification
    {
        get => _classificationData;
        // Notifies on every set, with no equality check, together with the validity properties
        // that depend on the selection.
        set
        {
            _classificationData = value;
            OnPropertyChanged(nameof(SelectedClassification));
            OnPropertyChanged(nameof(CanCompleteCallButton));
            OnPropertyChanged(nameof(HasValidPrimary));
        }
    }

    public string SecondaryClassification
    {
        get => _secondaryClassification;
        set
        {
            _secondaryClassification = value;
            OnPropertyChanged(nameof(SecondaryClassification));
            OnPropertyChanged(nameof(CanCompleteCallButton));
            OnPropertyChanged(nameof(HasValidSecondary));
            // MessageLengthDisplay counts the text, so 12 characters show "12/500" and null shows
            // "0/500"; nothing here enforces the 500.
            OnPropertyChanged(nameof(MessageLengthDisplay));
        }
    }

    public string MessageLengthDisplay => $"{SecondaryClassification?.Length ?? 0}/500";



    public int TimerExtend
    {
        get => _timerExtend;
        set
        {
            _timerExtend = value;
            OnPropertyChanged(nameof(TimerExtend));
            OnPropertyChanged(nameof(TimerButtonText));
        }
    }

    public string TimerText
    {
        get => _wrapupTimeString;
        set
        {
            _wrapupTimeString = value;
            OnPropertyChanged(nameof(TimerText));
        }
    }

    public string TimerButtonText => $"+{TimerExtend}:00";

    public ICommand CompleteCommand => _completeCommand;

    public ICommand ExtendWrapup => _extendWrapupCommand;

    private void StartCountdown()
    {
        // The old timer is stopped and unhooked before it is replaced, so only one countdown
        // ticks.
        if (_wrapupTimer is not null)
        {
            _wrapupTimer.Stop();
            _wrapupTimer.Tick -= OnTimerTick;
        }

        // The starting text comes from _wrapupTime in minutes and seconds, so 90 shows "1:30".
        TimerText = TimeSpan.FromSeconds(_wrapupTime).ToString(@"m\:ss");
        _wrapupTimer = new()
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _wrapupTimer.Tick += OnTimerTick;
        _wrapupTimer.Start();
    }

    private void OnTimerTick(object? sender, object e)
    {
        // One second comes off per tick until zero; the tick that reaches 0 shows "0:00", and the
        // next tick stops the timer.
        if (_wrapupTime > 0)
        {
            _wrapupTime--;
            TimerText = TimeSpan.FromSeconds(_wrapupTime).ToString(@"m\:ss");
            return;
        }

        _wrapupTimer.Stop();
    }

    private async void CompleteCommandExecute(object parameter)
    {
        if (Call is null) return;

        // A mandatory primary needs a selection and a mandatory secondary needs non-empty text;
        // failing either shows the localized error and leaves the countdown running.
        if ((Call.queue.mandatoryClassification && SelectedClassification == null) ||
            (Call.queue.mandatorySecondClassification && string.IsNullOrEmpty(SecondaryClassification)))
        {
            ErrorMessage = l.ls(599727915);
            return;
        }

        // The countdown stops before sending, so a failed send leaves it stopped.
        _wrapupTimer?.Stop();
        // With no selection the id sent is 0; the long id is cast to int.
        var classificationId = (int)(SelectedClassification?.id ?? 0L);
        try
        {
            // The classification goes out before the exit from wrap-up; a send that fails keeps
            // the form as it is, with the failure shown.
            await _webSocketCommander.ClassifyCall(Call.incomingCallId, classificationId);
            await _webSocketCommander.ExitTimedStatus(Call.incomingCallId, classificationId, SecondaryClassification);
        }
        catch (Exception ex)
        {
            logger.Error("Failed to complete the call: " + ex.Message, ex);
            ErrorMessage = ex.Message;
            return;
        }
        // Only a successful send clears the form and the error, and the call history request is
        // not awaited, so its failures are not seen here.
        SelectedClassification = null;
        SecondaryClassification = null;
        ErrorMessage = null;
        _webSocketCommander.GetCallHistory().ConfigureAwait(false);
    }

    private void ExtendWrapupExecute(object parameter)
    {
        if (Call is null) return;

        // Each extension adds _wrapupExtension seconds to the remaining time and uses up one of the TimerExtend
        // allowance.
        _wrapupTime += _wrapupExtension;
        TimerExtend -= 1;
        TimerText = TimeSpan.FromSeconds(_wrapupTime).ToString(@"m\:ss");
        // A countdown that already stopped at zero runs again for the added time.
        _wrapupTimer?.Start();
        // The status request uses one of two localized values chosen by the call's direction and
        // is not awaited.
        _webSocketCommander.ExtendAgentStatustime(Call.outBoundCall ? l.ls(599727257) : l.ls(599727339)).ConfigureAwait(false);
    }

    /// <summary>
    /// The != true test makes a missing call count as valid, as does a queue that does not require
    /// the classification.
    /// </summary>
    public bool HasValidPrimary => Call?.queue.mandatoryClassification != true || SelectedClassification != null;

    public bool HasValidSecondary => Call?.queue.mandatorySecondClassification != true ||
                                     !string.IsNullOrEmpty(SecondaryClassification);

    /// <summary>
    /// Refreshed through the classification setters, which raise its change along with the two
    /// checks it combines.
    /// </summary>
    public bool CanCompleteCallButton
    {
        get => HasValidPrimary && HasValidSecondary;
    }

    #endregion


    #region Registration Monitoring Methods

    /// <summary>
    /// Only cancels; disposing and clearing the token source is left to Dispose.
    /// </summary>
    private void StopRegistrationMonitor()
    {
        _registrationMonitorCts?.Cancel();
    }


}
#endregion

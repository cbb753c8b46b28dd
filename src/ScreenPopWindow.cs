using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZalsaTor.Services;
using ZalsaTor.Services.ConnectionStatus;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using NLog;

namespace ZalsaTor
{
    [ExcludeFromCodeCoverage]
    public partial class ScreenPopWindow : Window
    {
        private static readonly ILogger Log = Services.Logger.GenLogger;

        private CancellationTokenSource? m_cts;
        private readonly MyWebSocket m_ws;
        private myContext m_context;
        private readonly INHSComms garradexComms; // to interact with the clinical system
        private readonly ConnectionStatusManager connectionManager; 
        private readonly EndpointManager endpointManager;
        private bool firstPatient = true;

        private int m_PrevRowIndex;

        private Router router; // to interact with the caller (native) app
        private bool isBeingShown = true;

        public ScreenPopWindow(Router router, myContext myContext, MyWebSocket m_ws, ConnectionStatusManager connectionManager)
        {
            this.connectionManager = connectionManager;
            this.garradexComms = router.garradexComms;
            this.router = router;
            this.m_ws = m_ws;
            Topmost = true;
            m_context = myContext;
            endpointManager = ((App)Application.Current).EndpointManager;

            InitializeComponent();

            GARRADEXConnectedText.Content = m_context.gpSystem; // display system name

            // Configure appearance of the displays of the different connection statuses
            connectionManager.OnGARRADEXConnectionStatusChange += OnGARRADEXConnectionStatusChanged;
            connectionManager.OnCcConnectionStatusChange += OnCcConnectionStatusChanged;
            SetConnectionStatusOnStartup();

            // The caller number is normalised to leading-zero form before searching, so "+447700"
            // is looked up as "07700"; a null incomingCli would throw here.
            var outcome = garradexComms.GetMatchedPatients(myContext.RemoveInternationalCountryCode(myContext.incomingCli!));
            GARRADEXErrors.DisplayErrorsIfAny(outcome, ErrorLabel, Log);

            NumberCliLabel.Content = myContext.incomingCli; // display caller id

            // On failure the grid stays empty and only the error label explains why.
            if (outcome.success)
            {
                // showing all patients associated with incoming cli
                FillDataGridValues(outcome.garradexData.patientSearch);
            }

            // taskbar initialization
            SearchTaskbarButton.Content = "↑ Hide";

            // initialize timer to update agent state every UIUpdatePeriodMillis
            CancellationTokenSource updaterCts = new();
            // Captured here, on the UI thread, so the updater's continuations can touch controls.
            TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // LongRunning gives the polling loop its own thread, because it blocks on Wait between
            // ticks for the life of the window.
            Task.Factory.StartNew(() => BackgroundUIUpdater(uiScheduler), updaterCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void SetConnectionStatusOnStartup()
        {
            // Paints the current status once, since the change events only fire on later
            // transitions.
            GARRADEXCircle.Fill = new SolidColorBrush(ConnectionStatusManager.GARRADEXStatusToColor(connectionManager.GARRADEXConnectionStatus));
            ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(connectionManager.CcConnectionStatus));
        }

        /// <summary>
        /// Sets the brush directly with no Dispatcher call, so this relies on the event being
        /// raised on the UI thread.
        /// </summary>
        private void OnGARRADEXConnectionStatusChanged(object? sender, GARRADEXConnectionStatusChangeEventArgs e)
        {
            // Directly update the UI component
            GARRADEXCircle.Fill = new SolidColorBrush(ConnectionStatusManager.GARRADEXStatusToColor(e.Status));
            // The logout button appears only on GARRADEX failure and is never hidden again here.
            if (e.Status == GARRADEXConnectionStatus.ConnectionFailed) {
                LogoutButton.Visibility = Visibility.Visible;
            }
        }

        private void OnCcConnectionStatusChanged(object? sender, ContactCentreConnectionStatusChangeEventArgs e)
        {
            // Marshalled through the Dispatcher because this status may change off the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Directly update the UI component
                ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatusManager.CcStatusToColor(e.Status));

                // For full details of errors, you will need to make use of Event Viewer
                if (e.Status == ContactCentreConnectionStatus.Failed || e.Status == ContactCentreConnectionStatus.TimedOut)
                {
                    ErrorLabel.Content =
                        $"Could not connect to {Properties.Settings.Default.ContactCentreName}. Please contact your system administrator.";
                }
                else if (e.Status == ContactCentreConnectionStatus.CouldNotObtainConnectionDetails)
                {
                    ErrorLabel.Content = $"Could not obtain {garradexComms.gpSystem} connection details. Please contact Support.";
                }
            }));
        }

        private void BackgroundUIUpdater(TaskScheduler uiScheduler)
        {
            // Any agent state outside this list closes the pop-up on the next tick.
            long[] statesToShowScreenPop = { AgentState.DIALLING, AgentState.ALERTING, AgentState.ON_CALL, AgentState.WRAP_UP, AgentState.DIALLING_CONTACT }; // wrapup state included because we always want to show the patient that was on the call, even afterwards

            // The token source is created lazily; CloseScreenPop cancels it, so the loop ends when
            // this screen pop is closed (the next call opens a new one).
            if (m_cts == null)
            {
                m_cts = new CancellationTokenSource();
            }

            // executed every UIUpdatePeriodMillis, must run on UI thread because updates the UI, which only the UI thread is allowed to make
            while (true)
            {
                // Throwing here ends the background task instead of returning.
                m_cts.Token.ThrowIfCancellationRequested();
                // wait UIUpdatePeriodMillis, starting from now
                Task.Delay(TimeSpan.FromMilliseconds(Properties.Settings.Default.UIUpdatePeriodMillis))
                    // then check the result, on the UI thread
                    .ContinueWith((d, e) =>
                    {
                        // An expired token shuts the application down, so the updates below may
                        // run against a closing window.
                        if (m_ws.m_tokenExpired)
                        {
                            System.Windows.MessageBox.Show(" ZalsaTor: Login token expired - application will close. Restart the application and in again");
                            Utils.Shutdown(garradexComms, "User closing application");
                        }
                        AgentNameLabel.Content = m_ws.agentName;
                        LabelAgentStateText.Content = m_ws.m_ctx.agentState_name;
                        ContactLabel.ToolTip = endpointManager?.SavedDomain?.Description;
                        AgentState.SetImageForAgentStatus((int)m_ws.m_ctx.agentState, AgentStateIcon);
                        ActivateActionButton();

                        // In particular, do not look to update the GARRADEX patient details in ScreenPop mode
                        // based upon the connection state.  This is probably too early and we will wipe out
                        // the details.
                        // If we are in Ringing mode, the globals should be set with useful information
                        // but likely (if not certain) to be unset if we are now connected and looking at the call!

                        if (!statesToShowScreenPop.Contains(m_context.agentState))
                        {
                            CloseScreenPop(false);
                        }
                    }, m_cts.Token, uiScheduler)
                    // without this line, this thread never checks the result, and so,
                    //      never updates the UI, despite the call to ContinueWith(...)
                    .Wait();
            }
        }
        #region datagrid methods

        private void hideDBIDColumn()
        {
            // Assumes DBID is the first column, as the XAML declares it; the id stays on the
            // Patient item for selection.
            PatientsDataGrid.Columns[0].Visibility = Visibility.Collapsed;
        }

        private string getSelectedPatientID()
        {
            // Single selection mode means the first selected cell gives the row; callers ensure a
            // cell is selected.
            Patient patient = (Patient)PatientsDataGrid.SelectedCells[0].Item;
            return patient.DBID;
        }

        private bool switchGARRADEX(string PatientId)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Blocks the UI thread during the swap; the wait cursor is the only feedback.
            GARRADEXOutcome outcome = garradexComms.SwapPatient(PatientId);
            GARRADEXErrors.DisplayErrorsIfAny(outcome, ErrorLabel, Log);
            Mouse.OverrideCursor = Cursors.Arrow;
            // On failure the grid returns to the last good row, so the selection keeps matching
            // the patient open in the clinical system.
            if (!outcome.success)
            {
                // restore previous item   
                object OldItem = PatientsDataGrid.Items[m_PrevRowIndex];
                PatientsDataGrid.SelectedItem = OldItem;
                return false;
            }
            else
            {
                m_PrevRowIndex = PatientsDataGrid.SelectedIndex;
                return true;
            }
        }

        private void FillDataGridValues(List<Patient> patients)
        {
            ObservableCollection<Patient> items = new ObservableCollection<Patient>();
            for (int i = 0; i < patients.Count; i++)
            {
                items.Add(patients[i]);
            }
            PatientsDataGrid.DataContext = items;

            // Only when gpSystem is exactly "GP" is the DBID column hidden; other systems show it.
            if (garradexComms.gpSystem == "GP")
            {
                hideDBIDColumn();
            }
        }
        #endregion

        #region UI interactions
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Close screenpop back down to toaster
            CloseScreenPop(true);
        }

        /// <summary>
        /// Closes this screen pop for good: its polling loop ends and it stops handling the
        /// connection manager's status changes, which outlive it.
        /// </summary>
        private void CloseScreenPop(bool ignoreThisCall)
        {
            router.CloseScreenPop(ignoreThisCall);
            m_cts?.Cancel();
            connectionManager.OnGARRADEXConnectionStatusChange -= OnGARRADEXConnectionStatusChanged;
            connectionManager.OnCcConnectionStatusChange -= OnCcConnectionStatusChanged;
        }

        // called when selecting different row
        private void PatientsDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // firstPatient forces the first selection through even at index 0, which matches the
            // initial m_PrevRowIndex.
            if ((m_PrevRowIndex != PatientsDataGrid.SelectedIndex) || firstPatient)
            {
                SwitchToSelectedPatient();
            }
        }

        private void PatientsDataGrid_LeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the already-selected row raises no selection change, so this re-opens that
            // patient in the clinical system.
            if (m_PrevRowIndex == PatientsDataGrid.SelectedIndex)
            {
                SwitchToSelectedPatient();
            }
        }

        private void SwitchToSelectedPatient()
        {
            if (PatientsDataGrid.SelectedCells.Count == 0)
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;

            string newPatientId = getSelectedPatientID(); // if result empty, system could not retrieve selected patient dbid
            var currentPatientResult = garradexComms.GetCurrentPatientID();
            GARRADEXErrors.DisplayErrorsIfAny(currentPatientResult, ErrorLabel, Log);

            // Without the current patient id the swap is skipped, so nothing may change in the
            // clinical system.
            if (!currentPatientResult.success)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                return;
            }

            // Skips the swap when the chosen patient is already open.
            if (!System.String.Equals(newPatientId, currentPatientResult.garradexData.patientRecord.DBID))
            {
                if (switchGARRADEX(newPatientId))
                    firstPatient = false;
            }
            // Recorded even when the swap was skipped or failed, so a repeat click on this row
            // goes through the mouse-down path.
            m_PrevRowIndex = PatientsDataGrid.SelectedIndex;
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void ExitIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Do you want to close ZalsaTor?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question)
            == MessageBoxResult.Yes)
            {
                Utils.Shutdown(garradexComms, "User closing application");
            }
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts a fresh copy of the application before this one shuts down, which acts as a
            // logout.
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Utils.Shutdown(garradexComms, "User closing application");
        }
        #endregion
        #region Taskbar buttons
        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            // if this window was minimized to show click that if active, then the maximize window to active window
            if (CallButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                Utils.MoveToClickToDial(router, this);
                return;
            }

            // toggle if not
            if (isBeingShown)
            {
                Animations.HideFormAnimation(router, this, Window.HeightProperty);
            }
            else
            {
                // The cast to object lets this compile against an unrelated window type; for a
                // ScreenPopWindow the else branch always runs.
                if ((object)this is ClickToDialWindow cWindow)
                {
                    //refresh garradex patient
                    Mouse.OverrideCursor = Cursors.Wait;
                    cWindow.RefreshGARRADEXPatient();
                    Mouse.OverrideCursor = Cursors.Arrow;
                    Animations.ShowFormAnimation(router, this, Window.HeightProperty, garradexComms.clickToDialOriginalHeight);
                }
                else
                {
                    // not the click to dial window, just move to clicktodial
                    Utils.MoveToClickToDial(router, this);
                }
            }
            // Flipped even when the branch only moved to another window.
            isBeingShown = !isBeingShown; // toggle visibility
        }

        private void SearchTaskbarButton_Click(object sender, RoutedEventArgs e)
        {
            // if this window was minimized to show manual search window, then the maximize window to active window
            if (SearchTaskbarButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                router.ShowManualSearch(m_ws.m_ctx, m_ws);
                return;
            }

            // toggle if not
            if (isBeingShown)
            {
                Animations.HideFormAnimation(router, this, Window.HeightProperty);
            }
            else
            {
                // if ScreenPop then show manual search window
                if (this is ScreenPopWindow)
                {
                    router.ShowManualSearch(m_ws.m_ctx, m_ws);
                    return;
                }
                Animations.ShowFormAnimation(router, this, Window.HeightProperty, garradexComms.clickToDialOriginalHeight);
            }
            isBeingShown = !isBeingShown; // toggle visibility
        }
        #endregion

        #region Actions for the different agent states
        private void Minimize_Icon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ActivateActionButton() // make clear to agent that this action is possible
        {
            // Only in connected or wrap-up does the icon become a clickable button; z-order keeps
            // the active control on top.
            if (m_ws.m_ctx.agentState == Const.agentState_connected || m_ws.m_ctx.agentState == Const.agentState_wrapup)
            {
                AgentState.SetImageForAgentStatusButton((int)m_ws.m_ctx.agentState, DisconnectButton);
                AgentStateIcon.Visibility = Visibility.Hidden;
                DisconnectButton.Visibility = Visibility.Visible;
                Panel.SetZIndex(AgentStateIcon, Const.idle);
                Panel.SetZIndex(DisconnectButton, Const.activeButton);
            }
            else
            {
                AgentStateIcon.Visibility = Visibility.Visible;
                DisconnectButton.Visibility = Visibility.Hidden;
                Panel.SetZIndex(AgentStateIcon, Const.activeButton);
                Panel.SetZIndex(DisconnectButton, Const.idle);
            }
        }

        /// <summary>
        /// Connected hangs up and wrap-up leaves wrap-up; any other state does nothing.
        /// </summary>
        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_ws.m_ctx.agentState == Const.agentState_connected)
            {
                m_ws.DisconnectCall();
            }
            else if (m_ws.m_ctx.agentState == Const.agentState_wrapup)
            {
                m_ws.ExitWrapup();
            }
        }

        #endregion
    }
}

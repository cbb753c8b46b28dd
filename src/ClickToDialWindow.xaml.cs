/*
 * Drives a topmost, draggable click-to-dial window that shows the patient open in the GP system
 * and lets the agent dial one of that patient's numbers through the contact-centre websocket. The
 * constructor subscribes to connection-status events, paints both status circles, blanks the
 * patient fields and starts a long-running loop that, every UIUpdatePeriodMillis, pushes agent
 * name, state and call-button enablement onto the UI thread. Patient data flows from
 * GetCurrentPatientRecord through refreshPatient into ShowPatientDetails and the shared
 * currentPatient and m_patient_selected fields, which SetCallButtons reads. A dial click takes the
 * number from currentPatient and the queue from the combo-box selection, then sends an outbound
 * call request over the socket.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Deployment.Application;
using NLog;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZalsaTor.Services;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using ConnectionStatus = ZalsaTor.Services.ConnectionStatus;



namespace ZalsaTor
{
    /// <summary>
    /// Interaction logic for ClickToDialWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ClickToDialWindow : Window
    {
        private static readonly NLog.ILogger Log = ZalsaTor.Services.Logger.GenLogger;
        /// <summary>
        /// Token for the background refresh loop; the loop checks it on each pass and every
        /// scheduled UI continuation is registered against it.
        /// </summary>
        CancellationTokenSource m_cts;
        private MyWebSocket m_ws = null;
        /// <summary>
        /// Record the four dial handlers read numbers from; refreshPatient overwrites it, including
        /// with null when lookup fails, which is what disables calling afterwards.
        /// </summary>
        private PatientRecord currentPatient { get; set; }

        private ZalsaTor.Services.Router router;
        private ZalsaTor.Services.GARRADEXCommunicationsBase.INHSComms garradexComms;
        private ZalsaTor.Services.ConnectionStatus.ConnectionStatusManager connectionManager;
        EndpointManager endpointManager;
        /// <summary>
        /// Set once a non-null record is shown; nothing here clears it, so SetCallButtons also
        /// relies on currentPatient being null to disable dialling.
        /// </summary>
        bool m_patient_selected = false;


        /*                          Constructor
         * *****************************************************************************
        */
        private Boolean isBeingShown = true;
        public ClickToDialWindow(MyWebSocket webSocket, Router router, INHSComms garradexComms, ConnectionStatus.ConnectionStatusManager connectionManager)
        {
            this.connectionManager = connectionManager;
            connectionManager.OnGARRADEXConnectionStatusChange += OnEmisConnectionStatusChanged;
            connectionManager.OnCcConnectionStatusChange += OnCcConnectionStatusChanged;

            this.Topmost = true;

            this.garradexComms = garradexComms;
            this.router = router;
            m_ws = webSocket;
            // InitializeComponent must run before any named control below is touched, otherwise
            // those fields are still null.
            endpointManager = ((App)Application.Current).EndpointManager;

            InitializeComponent();
            GARRADEXConnectedText.Content = garradexComms.gpSystem;

            // The window starts expanded (isBeingShown is true), so this button starts in its hide
            // role.
            this.CallButton.Content = "↑ Hide";
            // Paints the circles from the manager's current state, because the change events only
            // report later transitions.
            SetConnectionStatusOnStartup();
            clearPatientrecord();

            // start a background task that periodically refreshes the agent display
            m_cts = new CancellationTokenSource();
            // FromCurrentSynchronizationContext needs a synchronization context, so this window
            // must be constructed on the UI thread; the captured scheduler lets the background
            // loop post work back to it.
            var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();



            // LongRunning gives the loop its own thread, because BackgroundUIUpdater blocks on
            // uiRefresh.Wait() for each tick and would otherwise hold a pool thread indefinitely.
            Task.Factory.StartNew(() => { BackgroundUIUpdater(uiScheduler); },
            m_cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);


        }


        private void SetConnectionStatusOnStartup()
        {
            this.GARRADEXCircle.Fill = new SolidColorBrush(ConnectionStatus.ConnectionStatusManager.GARRADEXStatusToColor(connectionManager.GARRADEXConnectionStatus));
            this.ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatus.ConnectionStatusManager.CcStatusToColor(connectionManager.CcConnectionStatus));
        }

        /// <summary>
        /// Unlike the contact-centre handler, this one touches the controls directly with no
        /// Dispatcher hop, so the GARRADEX status event must be raised on the UI thread.
        /// </summary>
        private void OnEmisConnectionStatusChanged(object sender, ConnectionStatus.GARRADEXConnectionStatusChangeEventArgs e)
        {
            this.GARRADEXCircle.Fill = new SolidColorBrush(ConnectionStatus.ConnectionStatusManager.GARRADEXStatusToColor(e.Status));

            // Only ConnectionFailed reveals the logout button, and nothing here hides it again
            // once shown.
            if (e.Status == ConnectionStatus.GARRADEXConnectionStatus.ConnectionFailed)
                this.LogoutButton.Visibility = Visibility.Visible;
        }

        private void OnCcConnectionStatusChanged(object sender, ConnectionStatus.ContactCentreConnectionStatusChangeEventArgs e)
        {
            // BeginInvoke marshals to the UI thread, so this event may be raised from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

                this.ContactCentreCircle.Fill = new SolidColorBrush(ConnectionStatus.ConnectionStatusManager.CcStatusToColor(e.Status));

                // Failed and TimedOut share the administrator message, missing connection details
                // get the support message, and any other status clears the label.
                if (e.Status == ConnectionStatus.ContactCentreConnectionStatus.Failed || e.Status == ConnectionStatus.ContactCentreConnectionStatus.TimedOut)
                {
                    this.ErrorLabel.Content = "Could not connect to " + Properties.Settings.Default.ContactCentreName + ". Please contact your system administrator.";
                }
                else if (e.Status == ConnectionStatus.ContactCentreConnectionStatus.CouldNotObtainConnectionDetails)
                {
                    this.ErrorLabel.Content = "Could not obtain " + garradexComms.gpSystem + " connection details. Please contact Support.";

                }
                else
                {
                    this.ErrorLabel.Content = "";
                }
            }));
        }

        private void clearPatientrecord()
        {

            // Text labels get a single space and phone labels get placeholder text, which
            // ShowPatientDetails keeps whenever a number is empty.
            PatientNameLabel.Content = " ";
            PatientHomePhoneLabel.Content = " ";
            PatientRecordNumberStreet.Content = " ";
            PatientRecordVillageTown.Content = " ";
            PatientRecordCountyPostcode.Content = " ";
            PatientRecordHomePhone.Content = "No Home Phone Provided";
            PatientRecordMobile.Content = "No Mobile Phone Provided";
            PatientRecordWorkTelephone.Content = "No Work Phone Provided";
            PatientRecordAlternateTelephone.Content = "No Alternate Phone Provided";
        }

        public void ShowPatientDetails(PatientRecord patientRecord)
        {
            // Clearing first stops values from a previous patient surviving in fields the new
            // record leaves empty; a null record leaves the window blank and currentPatient
            // unchanged.
            clearPatientrecord();
            if (patientRecord == null) return;

            this.currentPatient = patientRecord;
            m_patient_selected = true;

            PatientNameLabel.Content = concatStrings(patientRecord.FirstNames, patientRecord.FamilyName);
            PatientRecordNumberStreet.Content = concatStrings(patientRecord.Address.HouseNameFlat, patientRecord.Address.Street);
            PatientRecordVillageTown.Content = concatStrings(patientRecord.Address.Village, patientRecord.Address.Town);
            PatientRecordCountyPostcode.Content = concatStrings(patientRecord.Address.County, patientRecord.Address.PostCode);
            // Each phone label is overwritten only when the record has that number, so its "No …
            // Provided" placeholder otherwise stays.
            if (!string.IsNullOrEmpty(patientRecord.HomeTelephone)) PatientRecordHomePhone.Content = patientRecord.HomeTelephone;
            if (!string.IsNullOrEmpty(patientRecord.Mobile)) PatientRecordMobile.Content = patientRecord.Mobile;
            if (!string.IsNullOrEmpty(patientRecord.WorkTelephone)) PatientRecordWorkTelephone.Content = patientRecord.WorkTelephone;
            if (!string.IsNullOrEmpty(patientRecord.AlternateTelephone)) PatientRecordAlternateTelephone.Content = patientRecord.AlternateTelephone;
        }

        /// <summary>
        /// Joins two parts with one space and skips empty ones, e.g. ("Flat 2", "High St") gives
        /// "Flat 2 High St", ("", "High St") gives "High St", ("Flat 2", null) gives "Flat 2"; two
        /// null or empty parts return firstPart.
        /// </summary>
        private string concatStrings(string firstPart, string secondPart)
        {
            string result = firstPart;
            if (string.IsNullOrEmpty(result))
            {
                result = secondPart;
            }
            else if (!string.IsNullOrEmpty(secondPart))
            {
                result = result + " " + secondPart;
            }
            return result;
        }


        /// <summary>
        /// Each pass schedules a delayed continuation on the UI scheduler and blocks until it
        /// finishes, so ticks never overlap and the next delay starts only after the UI update
        /// completes.
        /// </summary>
        private void BackgroundUIUpdater(TaskScheduler uiScheduler)
        {
            if (m_cts == null) m_cts = new CancellationTokenSource();

            while (true)
            {
                // Cancellation ends the loop here; cancelling during the delay instead cancels the
                // continuation, and the Wait below then throws.
                m_cts.Token.ThrowIfCancellationRequested();

                var uiRefresh = Task.Delay(TimeSpan.FromMilliseconds(Properties.Settings.Default.UIUpdatePeriodMillis))
                    .ContinueWith((d, e) =>
                    {
                        // runs on the UI thread
                        this.AgentNameLabel.Content = m_ws.agentName;
                        this.LabelAgentStateText.Content = m_ws.m_ctx.agentState_name;
                        this.ContactLabel.ToolTip = endpointManager?.SavedDomain?.Description;
                        AgentState.SetImageForAgentStatus((int)m_ws.m_ctx.agentState, this.AgentStateIcon);

                        // When the agent state allows calls, SetCallButtons decides per number;
                        // otherwise all four dial buttons are disabled regardless of the patient.
                        if (Utils.CanPlaceCallsWithCurrentAgentStatus(m_ws)) SetCallButtons();
                        else
                        {
                            this.CallMobileButton.IsEnabled = false;
                            this.CallHomeButton.IsEnabled = false;
                            this.CallWorkButton.IsEnabled = false;
                            this.CallAlternateButton.IsEnabled = false;
                        }
                        
                        // Re-run every tick so the agent icon and disconnect button follow
                        // agent-state changes.
                        ActivateActionButton();


                    }, null, m_cts.Token, TaskContinuationOptions.None, uiScheduler);
                uiRefresh.Wait();
            }
        }

        private async Task DialPatient(string PhoneNumber)
        {
            // The combo items are added in myQueues order, so the selected index maps straight to
            // a queue; this needs ComboBox_Loaded to have populated and selected one.
            int queueId = m_ws.m_ctx.myQueues[QueueComboBox.SelectedIndex].id;
            // The full number is kept on the router, while the log line masks its last four
            // characters through HideLastCharacters.
            this.router.numberBeingCalled = PhoneNumber; // remember number
            ZalsaTor.Services.Logger.StoreLog("Placing Outbound Call from Queue " + queueId + " to number " + Utils.HideLastCharacters(PhoneNumber,4), LoggingEventFrom.CONTACT);
            await this.CallCurrentPatient(queueId, PhoneNumber);
        }

        public async Task CallCurrentPatient(int QueueID, string PhoneNumber)
        {

            // The number is stripped by StripChars and then given an international country code by
            // myContext before it is sent in an outboundCall request with a fixed id of 1.
            dialRequest dialRequest = new dialRequest
            {
                type = "outboundCall",
                destination = myContext.AddInternationalCountryCode(myContext.StripChars(PhoneNumber)),
                queueId = QueueID,
                id = 1
            };

            await m_ws.sendMessageAsync(dialRequest, true);
        }


        //fill the queue combo box and select the first queue
        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // With no queues an error is shown and nothing is selected, leaving SelectedIndex at
            // -1.
            if (m_ws.m_ctx.myQueues.Count() == 0)
            {
                ErrorLabel.Content = "Cannot dial - no outbound queue configured";
                return;
            }
            for (int i = 0; i < m_ws.m_ctx.myQueues.Count(); i++)
            {
                QueueComboBox.Items.Add(m_ws.m_ctx.myQueues[i].name);
            }
            QueueComboBox.SelectedIndex = 0;

        }

        //Button Events
        private async void CallHomeButton_Click_1(object sender, RoutedEventArgs e)
        {
            // SetCallButtons enables each dial button only when the matching number is non-empty,
            // so these handlers run with a patient and a number present.
            await DialPatient(this.currentPatient.HomeTelephone);
        }

        private async void CallMobileButton_Click_1(object sender, RoutedEventArgs e)
        {
            await DialPatient(this.currentPatient.Mobile);
        }

        private async void CallWorkButton_Click_1(object sender, RoutedEventArgs e)
        {
            await DialPatient(this.currentPatient.WorkTelephone);
        }

        private async void CallAlternateButton_Click_1(object sender, RoutedEventArgs e)
        {
            await DialPatient(this.currentPatient.AlternateTelephone);
        }

        private void RefreshButton_Click_1(object sender, RoutedEventArgs e)
        {
            RefreshGARRADEXPatient();
        }

        public void RefreshGARRADEXPatient()
        {
            // The patient lookup runs synchronously on the UI thread, so the wait cursor covers
            // it; buttons are recomputed at once rather than on the next tick.
            Mouse.OverrideCursor = Cursors.Wait;
            this.refreshPatient();
            this.SetCallButtons();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        public void refreshPatient()
        {
            currentPatient = GetCurrentPatientRecord();
            ShowPatientDetails(currentPatient);
        }

        private PatientRecord GetCurrentPatientRecord()
        {
            // Two-step lookup: fetch the selected patient's id, then that patient's demographics;
            // any error in either step is shown and yields null.
            var patientId = garradexComms.GetCurrentPatientID();
            GARRADEXErrors.DisplayErrorsIfAny(patientId, ErrorLabel, Log);
            if (!patientId.success)
            {
                return null;
            }
            else if (patientId.garradexData.currentPatientId == "-1")
            {
                ErrorLabel.Content = "No Patient Selected";
                return null;
            }
            else
            {
                var patient = garradexComms.GetPatientDemographic(patientId.garradexData.currentPatientId);
                GARRADEXErrors.DisplayErrorsIfAny(patient, ErrorLabel, Log);
                if (!patient.success)
                {
                    return null;
                }
                else
                {
                    return patient.garradexData.patientRecord;
                }
            }

        }


        public void SetCallButtons()
        {
            // Calling needs a loaded patient, at least one queue and a patient having been shown;
            // each button is then enabled only if its number is non-empty and the agent status
            // allows calls.
            if (currentPatient != null &&  m_ws.m_ctx.myQueues.Count() > 0 && m_patient_selected)
            {
                if (string.IsNullOrEmpty(currentPatient.HomeTelephone))
                {
                    CallHomeButton.IsEnabled = false;
                }
                else { CallHomeButton.IsEnabled = Utils.CanPlaceCallsWithCurrentAgentStatus(m_ws); }

                if (string.IsNullOrEmpty(currentPatient.Mobile))
                {
                    CallMobileButton.IsEnabled = false;
                }
                else { CallMobileButton.IsEnabled = Utils.CanPlaceCallsWithCurrentAgentStatus(m_ws); }

                if (string.IsNullOrEmpty(currentPatient.WorkTelephone))
                {
                    CallWorkButton.IsEnabled = false;
                }
                else { CallWorkButton.IsEnabled = Utils.CanPlaceCallsWithCurrentAgentStatus(m_ws); }

                if (string.IsNullOrEmpty(currentPatient.AlternateTelephone))
                {
                    CallAlternateButton.IsEnabled = false;
                }
                else { CallAlternateButton.IsEnabled = Utils.CanPlaceCallsWithCurrentAgentStatus(m_ws); }
            }
            else
            {
                CallMobileButton.IsEnabled = false;
                CallHomeButton.IsEnabled = false;
                CallWorkButton.IsEnabled = false;
                CallAlternateButton.IsEnabled = false;
            }
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, hence the check.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed) this.DragMove();
        }

        private void ExitIcon_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var result = MessageBox.Show("Do you want to close ZalsaTor?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Utils.Shutdown(garradexComms, "User closing application");
            }
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Launches a new copy of this executable before shutting the current one down, so
            // logout acts as a restart.
            Process.Start(Application.ResourceAssembly.Location);
            Utils.Shutdown(garradexComms, "User closing application");
        }

        private void CallButton_Click(object sender, RoutedEventArgs e)
        {
            // Check if button is a hide button
            if (this.CallButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                // When this button is not the window's hide button it switches the display to
                // click-to-dial instead of toggling.
                Utils.MoveToClickToDial(router, this);
                return;
            }



            if (this.isBeingShown)
            {
                Animations.HideFormAnimation(router, this, ClickToDialWindow.HeightProperty);
            }
            else
            {
                var casted = this as ClickToDialWindow;
                if (casted != null)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    // Showing refreshes the patient before the expand animation so the details are
                    // current when the window opens.
                    casted.RefreshGARRADEXPatient();
                    Mouse.OverrideCursor = Cursors.Arrow;

                    Animations.ShowFormAnimation(router, this, ClickToDialWindow.HeightProperty, garradexComms.clickToDialOriginalHeight);
                    // Pins the error label 30 units above the bottom of the restored height, e.g.
                    // a height of 300 gives a top margin of 270.
                    this.ErrorLabel.Margin = new Thickness(0, (garradexComms.clickToDialOriginalHeight - 30), 0, 0);
                }
                else
                {
                    Utils.MoveToClickToDial(router, this);
                }
            }
            // Toggled after either branch, so the next click does the opposite.
            this.isBeingShown = !this.isBeingShown;
        }


        private void SearchTaskbarButton_Click(object sender, RoutedEventArgs e)
        {

            // Check if button is a hide button
            if (this.SearchTaskbarButton != Utils.GetButtonThatHidesWindow(router, this))
            {
                router.ShowManualSearch(m_ws.m_ctx, m_ws);
                return;
            }

            if (this.isBeingShown)
            {
                Animations.HideFormAnimation(router, this, ClickToDialWindow.HeightProperty); 
            }
            else
            {
                var casted = (object)this as ScreenPopWindow;
                if (casted != null)
                {
                    router.ShowManualSearch(m_ws.m_ctx, m_ws);
                    return;
                }
                // Unlike CallButton_Click, re-expanding here does not refresh the patient.
                Animations.ShowFormAnimation(router, this, ClickToDialWindow.HeightProperty, garradexComms.clickToDialOriginalHeight);
            }
            this.isBeingShown = !this.isBeingShown;
        }


        private void Minimize_Icon_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ActivateActionButton()
        {
            // During a call or wrap-up the disconnect button replaces the agent-state icon and is
            // raised above it; in any other state the icon is shown and raised instead.
            if (this.m_ws.m_ctx.agentState == AgentState.ON_CALL || this.m_ws.m_ctx.agentState == AgentState.WRAP_UP)  
            {
                AgentState.SetImageForAgentStatusButton((int)this.m_ws.m_ctx.agentState, this.DisconnectButton);

                AgentStateIcon.Visibility = Visibility.Hidden;
                DisconnectButton.Visibility = Visibility.Visible;
                Panel.SetZIndex(AgentStateIcon, 1);
                Panel.SetZIndex(DisconnectButton, 10);

            }
            else
            {
                AgentStateIcon.Visibility = Visibility.Visible;
                DisconnectButton.Visibility = Visibility.Hidden;
                Panel.SetZIndex(AgentStateIcon, 10);
                Panel.SetZIndex(DisconnectButton, 1);
            }
        }
        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            // The same button ends a live call or leaves wrap-up; in any other agent state a click
            // does nothing.
            if (this.m_ws.m_ctx.agentState == AgentState.ON_CALL)
                this.m_ws.DisconnectCall();

            else if (this.m_ws.m_ctx.agentState == AgentState.WRAP_UP)
                this.m_ws.ExitWrapup();

        }
    }
}

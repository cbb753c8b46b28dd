using ZalsaTor.Services.ConnectionStatus;
using ZalsaTor.Services.GARRADEXCommunicationsBase;
using ZalsaTor.Windows;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;

namespace ZalsaTor.Services
{
    /// <summary>
    /// Owns the app's windows and decides which single one is visible, moving each new one to the
    /// previous one's position.
    /// </summary>
    public class Router
    {
        // Windows
        MainWindow mainWindow;
        ClickToDialWindow ClickToDialWindow;
        ScreenPopWindow screenPopWindow;
        ManualSearchWindow manualSearchWindow;
        
        public INHSComms garradexComms;
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        public Window activeForm { get; set; }
        public bool connectedOk { get; set; }
        public bool showingScreenPop { get; set; }
        public bool displayScreenPopOnAnswer { get; set; }
        string callIdBeingIgnored { get; set; }
        string incomingCallId { get; set; }
        readonly ConnectionStatusManager connectionManager;

        public Router(MainWindow mainWindow, ConnectionStatusManager connectionManager, INHSComms garradexComms)
        {
            // Major version 6 and above; SetProcessDPIAware is called only on those versions.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                SetProcessDPIAware();
            }
            this.garradexComms = garradexComms;
            this.connectionManager = connectionManager;
            this.mainWindow = mainWindow;

            this.connectedOk = false;
            this.showingScreenPop = false;
            this.activeForm = mainWindow;
            Styling.SetStartPosition(activeForm, null);
        }

        /// <summary>
        /// Called when the connection has been established successfully
        /// </summary>
        public void HandleSuccessfulConnection(MyWebSocket m_ws)
        {
            // Prevent multiple calls to this
            if (connectedOk)
                return;

            connectedOk = true;

            this.ClickToDialWindow = new ClickToDialWindow(m_ws, this, garradexComms, connectionManager);
            mainWindow.HideMainWindowAfterSuccessfulConnection();
        }

        /// <summary>
        /// Called when the cc sends connection status message at the start of the connection
        /// </summary>
        public bool getConnectionDetails()
        {
            return false;
        }
        
        /// <summary>
        /// Called when certificate has been chosen to login to GARRADEX
        /// </summary>
        public void LoginToGARRADEX()
        {            
            mainWindow.loginToGARRADEX();            
        }


        public void BackToMainWindow()
        {
            SwitchToWindow(mainWindow);
        }

        public void NavigateToClickToDialForm()
        {
            Logger.WriteLogSeparatorLine();
            Logger.StoreLog("User moved to Click To Dial window", LoggingEventFrom.USER);
            SwitchToWindow(ClickToDialWindow);

            // Trigger in case there is patient selected on GARRADEX system
            ClickToDialWindow.RefreshGARRADEXPatient();
        }

        public void ShowScreenPop(myContext myContext, MyWebSocket m_ws)
        {
            incomingCallId = m_ws.m_ctx.incomingCallId;
            // A call dismissed with ignoreThisCall will not pop again while it keeps the same call
            // id.
            if (incomingCallId == callIdBeingIgnored)
                return;

            // Only one screen pop at a time; later calls are dropped until CloseScreenPop resets
            // the flag.
            if (showingScreenPop)
                return;

            showingScreenPop = true;

            Logger.WriteLogSeparatorLine();
            Logger.StoreLog("Showing Screen Pop window - incoming call from number " + Utils.HideLastCharacters(myContext.incomingCli, 4), LoggingEventFrom.CONTACT);
            screenPopWindow = new ScreenPopWindow(this, myContext, m_ws, connectionManager);
            
            SwitchToWindow(screenPopWindow);
        }

        public void ShowManualSearch(myContext myContext, MyWebSocket m_ws)
        {
            manualSearchWindow = new ManualSearchWindow(this, myContext, m_ws, connectionManager);
            
            Logger.WriteLogSeparatorLine();
            Logger.StoreLog("User moved to Manual Search window", LoggingEventFrom.USER);
            
            SwitchToWindow(manualSearchWindow);
        }
        
        /// <summary>
        /// Shows the new window before hiding the old one and waits 200 ms so the screen is never
        /// empty; async void means callers do not wait. activeForm changes at once, so a later switch
        /// within the delay hides this window and not the one it shows.
        /// </summary>
        async void SwitchToWindow(Window window)
        {
            var previousForm = activeForm;
            activeForm = window;
            Styling.SetStartPosition(window, previousForm);
            window.Show();
            await Task.Delay(200); // Wait a bit so app doesn't appear to be flickering between windows
            
            if (previousForm != activeForm)
                previousForm.Hide();
        }

        public void CloseScreenPop(bool ignoreThisCall = false)
        {
            if (ignoreThisCall)
                callIdBeingIgnored = incomingCallId;

            if (showingScreenPop == false)
                return;

            showingScreenPop = false;

            Logger.StoreLog("Closing Screen Pop window", LoggingEventFrom.CONTACT);
            BackToMainWindow();
        }

        public string numberBeingCalled { get; set; }
    }
}

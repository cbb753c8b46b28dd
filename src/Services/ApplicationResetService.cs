using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Threading;
using ZalsaTor.Services.ConnectionStatus;
using NLog;
using ILogger = NLog.ILogger;

namespace ZalsaTor.Services
{
    /// <summary>
    /// Service responsible for resetting ZalsaTor to login state
    /// Handles window replacement, object disposal, and garbage collection
    /// </summary>
    public class ApplicationResetService
    {
        private readonly ConnectionStatusManager connectionManager;
        private readonly Router router;

        /// <summary>
        /// Initializes a new instance of the ApplicationResetService
        /// </summary>
        /// <param name="connectionManager">Connection status manager for clearing connections</param>
        /// <param name="router">Router instance for clearing window references</param>
        public ApplicationResetService(ConnectionStatusManager connectionManager, Router router)
        {
            this.connectionManager = connectionManager;
            this.router = router;
        }

        /// <summary>
        /// Performs complete application reset to login state
        /// Clears all connections, cleans up windows, and resets to MainWindow
        /// </summary>
        public void ResetToLoginState()
        {
            // Clear notification icons first to prevent user confusion
            try
            {
                // Tray cleanup failing must not stop the reset, so it is caught and only logged.
                TrayNotificationService.ClearNotification();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Failed to clear tray notifications during reset:", ex.Message);
            }
            // Clear connection manager first to prevent any new connections
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Status changes are queued to the UI thread, so they run after this method
                // returns, not before the logout below.
                try
                {
                    // Clear ZalsaTor connections
                    this.connectionManager.ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.None);
                    this.connectionManager.GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus.NotStarted);
                    
                }
                catch (Exception ex)
                {
                    Log.Warn("Exception in connection status reset: " + ex.Message, ex);
                }
            }));

            // Logout from GARRADEX system with error handling
            try
            {
                // LogOutGARRADEX runs synchronously on the calling thread, ahead of the queued status
                // and window work.
                this.router.garradexComms.LogOutGARRADEX();
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to logout from GARRADEX system: " + ex.Message, ex);
                // Continue with reset even if logout fails
            }
            
            // Reset application to login state
            ShowLoginWindow();
        }

        /// <summary>
        /// Shows login window - creates new MainWindow and closes all other application windows
        /// </summary>
        private void ShowLoginWindow()
        {
            // Queued after the status reset, so the dispatcher runs the status changes first and
            // this cleanup second.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var oldMainWindow = Application.Current.MainWindow as MainWindow;
                    
                    // Close all non-MainWindow windows for clean slate
                    var windowsToClose = new List<Window>();
                    // Windows are collected into a list first because closing one while iterating
                    // Application.Current.Windows would alter the collection.
                    foreach (Window window in Application.Current.Windows)
                    {
                        if (!(window is MainWindow))
                        {
                            windowsToClose.Add(window);
                        }
                    }
                    
                    foreach (var windowToClose in windowsToClose)
                    {
                        try
                        {
                            windowToClose.Close();
                            Log.Debug("Closed window: " + windowToClose.GetType().Name);
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Failed to close window " + windowToClose.GetType().Name + ": " + ex.Message);
                        }
                    }
                    
                    // Clear old window reference
                    Application.Current.MainWindow = null;
                    
                    // Aggressive cleanup of old MainWindow and its non-window resources
                    if (oldMainWindow != null)
                    {
                        try
                        {
                            // Cancel CancellationTokenSource field using reflection to stop background operations
                            var ctsField = typeof(MainWindow).GetField("m_cts", BindingFlags.NonPublic | BindingFlags.Instance);
                            var cts = ctsField?.GetValue(oldMainWindow) as CancellationTokenSource;
                            cts?.Cancel();
                            
                            // Dispose old MainWindow if it implements IDisposable
                            if (oldMainWindow is IDisposable disposableWindow)
                            {
                                disposableWindow.Dispose();
                            }
                            
                            // Clear DataContext to break any data bindings
                            oldMainWindow.DataContext = null;
                            oldMainWindow.Content = null;
                            
                            // Hide but don't close to avoid XAML resource corruption
                            oldMainWindow.Hide();

                            Log.Debug("Old MainWindow cleaned up and hidden successfully");
                        }
                        catch (Exception ex)
                        {
                            Log.Warn("Failed to cleanup old MainWindow: " + ex.Message);
                        }
                    }
                    
                    // Explicit disposal of managed resources
                    try
                    {
                        // Dispose router if it implements IDisposable
                        if (this.router != null)
                        {
                            if (this.router is IDisposable disposableRouter)
                            {
                                disposableRouter.Dispose();
                                Log.Debug("Router disposed successfully");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to dispose router: " + ex.Message);
                    }

                    try
                    {
                        // Dispose connection manager
                        if (this.connectionManager != null)
                        {
                            if (this.connectionManager is IDisposable disposableConnectionManager)
                            {
                                disposableConnectionManager.Dispose();
                                Log.Debug("ConnectionManager disposed successfully");
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to dispose ConnectionManager: " + ex.Message);
                    }
                    
                    // Extended garbage collection
                    for (int i = 0; i < 3; i++)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    GC.Collect(); // Final collection
                    
                    // Create and show new MainWindow after cleanup delay
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // A fresh ConnectionStatusManager is used because the old one may just
                            // have been disposed.
                            var newMainWindow = new MainWindow(new ConnectionStatusManager());
                            Application.Current.MainWindow = newMainWindow;
                            newMainWindow.Show();
                            newMainWindow.Activate();
                            newMainWindow.WindowState = WindowState.Normal;
                            TrayNotificationService.ShowConnectionLostNotification();
                            Log.Info("Login window reset completed and activated");
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Failed to create new MainWindow: " + ex.Message, ex);
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                catch (Exception ex)
                {
                    Log.Error("Critical error during login window reset: " + ex.Message, ex);
                    
                    // Emergency fallback - try to show any MainWindow
                    try
                    {
                        // Only reached if the cleanup itself threw; skips all cleanup and just
                        // tries to put a login window on screen.
                        var emergencyWindow = new MainWindow(new ConnectionStatusManager());
                        Application.Current.MainWindow = emergencyWindow;
                        emergencyWindow.Show();
                        Log.Info("Emergency MainWindow created after reset failure");
                    }
                    catch (Exception emergencyEx)
                    {
                        Log.Fatal("Failed to create emergency window: " + emergencyEx.Message, emergencyEx);
                    }
                }
            }));
        }

        private static readonly ILogger Log = Services.Logger.GenLogger;
    }
}

using System;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;
using NLog;

namespace ZalsaTor.Services;

/// <summary>
/// Tells the agent about the contact-centre connection through Windows notifications; a failure
/// to show one is only logged.
/// </summary>
public static class TrayNotificationService
{
    private static readonly ILogger _logger = Logger.GenLogger;
    private static bool _registered;
    private static bool _reconnecting;

    public static void ShowReconnectingNotification()
    {
        _reconnecting = true;
        Show($"Connection to {Strings.ContactCentreName} lost, reconnecting...");
    }

    /// <summary>
    /// Shows a notice only when a reconnecting notice came before it.
    /// </summary>
    public static void NotifyConnectionRestored()
    {
        if (!_reconnecting)
        {
            return;
        }
        _reconnecting = false;
        Show($"Connection to {Strings.ContactCentreName} restored");
    }

    public static void ShowLoggedOutNotification()
    {
        _reconnecting = false;
        Show($"Logged out of {Strings.ContactCentreName}");
    }

    private static void Show(string text)
    {
        try
        {
            if (!_registered)
            {
                AppNotificationManager.Default.Register();
                _registered = true;
            }
            AppNotificationManager.Default.Show(new AppNotificationBuilder().AddText(text).BuildNotification());
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Could not show notification: " + text);
        }
    }
}

using ZalsaTor.Interfaces;
using System;
using System.Net;
namespace ZalsaTor.Services.ConnectionStatus;

/// <summary>
/// The ConnectionStatusManager class is responsible for managing the connection status of the GARRADEX and Contact Centre.
/// </summary>
public class ConnectionStatusManager : IConnectionStatusManager
{
    private GARRADEXConnectionStatus _garradexConnectionStatus;
    private ContactCentreConnectionStatus _ccConnectionStatus;
    private HttpStatusCode _httpStatusCode;

    /// <summary>
    /// Constructor
    /// </summary>
    public ConnectionStatusManager()
    {

    }

    /// <summary>
    /// Get the GARRADEX connection status
    /// </summary>
    public GARRADEXConnectionStatus GARRADEXConnectionStatus
    {
        get => _garradexConnectionStatus;
        set => _garradexConnectionStatus = value;
    }

    /// <summary>
    /// Get the Contact Centre connection status
    /// </summary>
    public ContactCentreConnectionStatus CcConnectionStatus
    {
        get => _ccConnectionStatus;
    }

    /// <summary>
    /// Sets the Contact Centre connection status
    /// </summary>
    /// <param name="status">ContactCentreConnectionStatus</param>
    private void CcConnectionStatusSet(ContactCentreConnectionStatus status)
    {
        // we only want to preserve the Http Status Codes, everything else should be explicit
        if (status != ContactCentreConnectionStatus.HttpStatusCode)
        {
            // The setter is used here, not the field; because OK raises no event, this clears any
            // stored error code without recursing.
            HttpStatusCode = HttpStatusCode.OK;
        }

        // The status is stored after the code is reset, so handlers of the event raised next see a
        // consistent pair.
        _ccConnectionStatus = status;
    }

    /// <summary>
    /// Get the HTTP Status Code
    /// </summary>
    /// <remarks>
    /// anything !=200 will set the ContactCentreConnectionStatus to HttpStatusCode
    /// </remarks>
    public HttpStatusCode HttpStatusCode
    {
        get => _httpStatusCode;
        set
        {
            // The code is stored first, so handlers of the event that a non-OK code raises through
            // ContactCentreConnectionStatusChanged read the new code. Because the HttpStatusCode
            // status skips the reset, this path does not loop back into the setter.
            _httpStatusCode = value;

            if (value != HttpStatusCode.OK)
            {
                ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus.HttpStatusCode);
            }
        }
    }

    /// <summary>
    /// GARRADEX Connection Status changed event 
    /// </summary>
    public event EventHandler<GARRADEXConnectionStatusChangeEventArgs>? OnGARRADEXConnectionStatusChange;

    /// <summary>
    /// Contact Centre Connection Status changed event
    /// </summary>
    public event EventHandler<ContactCentreConnectionStatusChangeEventArgs>? OnCcConnectionStatusChange;

    /// <summary>
    /// Set the GARRADEX ConnectionStatus and raise the <see cref="OnGARRADEXConnectionStatusChange"/> event.
    /// </summary>
    /// <param name="newStatus"><see cref="GARRADEXConnectionStatus"/> The new GARRADEX connection status.</param>
    public void GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus newStatus)
    {
        // The plain setter changes the status without raising any event; only this method notifies
        // subscribers.
        GARRADEXConnectionStatus = newStatus;
        RaiseGARRADEXConnectionStatusChangedEvent(new GARRADEXConnectionStatusChangeEventArgs(newStatus));
    }

    /// <summary>
    /// Raise the <see cref="OnGARRADEXConnectionStatusChange"/> event.
    /// </summary>
    /// <param name="args">GARRADEXConnectionStatusChangeEventArgs</param>
    protected virtual void RaiseGARRADEXConnectionStatusChangedEvent(GARRADEXConnectionStatusChangeEventArgs args)
    {
        OnGARRADEXConnectionStatusChange?.Invoke(this, args);
    }

    /// <summary>
    /// Set the Contact Centre ConnectionStatus and raise the <see cref="OnCcConnectionStatusChange"/> event.
    /// </summary>
    /// <param name="newStatus"><see cref="ContactCentreConnectionStatus"/> The new CC connection status.</param>
    public void ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus newStatus)
    {
        // Any status other than HttpStatusCode resets the stored code to OK; for example, moving
        // to Connected after a 503 makes HttpStatusCode read OK.
        CcConnectionStatusSet(newStatus);
        RaiseCcConnectionStatusChangedEvent(new ContactCentreConnectionStatusChangeEventArgs(newStatus));
    }

    /// <summary>
    /// Raise the <see cref="OnCcConnectionStatusChange"/> event.
    /// </summary>
    /// <param name="args">ContactCentreConnectionStatusChangeEventArgs</param>
    protected virtual void RaiseCcConnectionStatusChangedEvent(ContactCentreConnectionStatusChangeEventArgs args)
    {
        OnCcConnectionStatusChange?.Invoke(this, args);
    }

    /// <summary>
    /// Static Methods to parse the Connection status to a Windows Colour 
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    public static Windows.UI.Color GARRADEXStatusToColor(GARRADEXConnectionStatus status)
    {
        switch (status)
        {
            case GARRADEXConnectionStatus.NotStarted:
                return Microsoft.UI.Colors.LightGray;
            case GARRADEXConnectionStatus.MissingConnectionDetails:
                return Microsoft.UI.Colors.Red;
            case GARRADEXConnectionStatus.ConnectionFailed:
                return Microsoft.UI.Colors.Red;
            case GARRADEXConnectionStatus.Initialising:
                return Microsoft.UI.Colors.LightGray;
            case GARRADEXConnectionStatus.InitialisationFailed:
                return Microsoft.UI.Colors.Red;
            case GARRADEXConnectionStatus.Initialised:
                return Microsoft.UI.Colors.LimeGreen;
            default:
                return Microsoft.UI.Colors.Red;
        }
    }

    /// <summary>
    /// Static Methods to parse the Connection status to a Windows Colour 
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    public static Windows.UI.Color CcStatusToColor(ContactCentreConnectionStatus status)
    {
        switch (status)
        {
            case ContactCentreConnectionStatus.None:
                return Microsoft.UI.Colors.LightGray;
            case ContactCentreConnectionStatus.Connecting:
                return Microsoft.UI.Colors.LightGray;
            case ContactCentreConnectionStatus.Failed:
                return Microsoft.UI.Colors.Red;
            case ContactCentreConnectionStatus.HttpStatusCode:
                return Microsoft.UI.Colors.Red;
            case ContactCentreConnectionStatus.TimedOut:
                return Microsoft.UI.Colors.Red;
            case ContactCentreConnectionStatus.Connected:
                return Microsoft.UI.Colors.LimeGreen;
            case ContactCentreConnectionStatus.Refused:
                return Microsoft.UI.Colors.Red;
            case ContactCentreConnectionStatus.NoValidDomain:
                return Microsoft.UI.Colors.Red;
            default:
                return Microsoft.UI.Colors.Gray;
        }
    }
}

/// <summary>
/// ContactCentreConnectionStatusChangeEventArgs is a class that extends the EventArgs class and is used to hold the
/// Contact Centre Connection Status information for the OnCcConnectionStatusChange event.
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class ContactCentreConnectionStatusChangeEventArgs(ContactCentreConnectionStatus status) : EventArgs
{
    /// <summary>
    /// Get the Contact Centre Connection Status
    /// </summary>
    private readonly ContactCentreConnectionStatus _status = status;

    /// <summary>
    /// The Contact Centre Connection Status
    /// </summary>
    public ContactCentreConnectionStatus Status
    {
        get => _status;
    }
}

/// <summary>
/// GARRADEXConnectionStatusChangeEventArgs is a class that extends the EventArgs class and is used to hold the
/// GARRADEX Connection Status information for the OnGARRADEXConnectionStatusChange event.
/// </summary>
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public class GARRADEXConnectionStatusChangeEventArgs(GARRADEXConnectionStatus status) : EventArgs
{
    /// <summary>
    /// Get the GARRADEX Connection Status
    /// </summary>
    private readonly GARRADEXConnectionStatus _status = status;

    /// <summary>
    /// The GARRADEX Connection Status
    /// </summary>
    public GARRADEXConnectionStatus Status
    {
        get => _status;
    }
}

/*
 * Holds the clinical-system and contact-centre connection states and the last HTTP status, raising
 * a change event for each state so listeners can react.
 */
using ZalsaTor.Services.ConnectionStatus;
using System;
using System.Net;

namespace ZalsaTor.Interfaces;

public interface IConnectionStatusManager
{
    GARRADEXConnectionStatus GARRADEXConnectionStatus { get; set; }
    ContactCentreConnectionStatus CcConnectionStatus { get; }
    HttpStatusCode HttpStatusCode { get; set; }
    event EventHandler<GARRADEXConnectionStatusChangeEventArgs> OnGARRADEXConnectionStatusChange;
    event EventHandler<ContactCentreConnectionStatusChangeEventArgs> OnCcConnectionStatusChange;
    /// <summary>
    /// Sets the clinical-system status and raises OnGARRADEXConnectionStatusChange so listeners see the
    /// new value.
    /// </summary>
    void GARRADEXConnectionStatusChanged(GARRADEXConnectionStatus newStatus);

    /// <summary>
    /// CcConnectionStatus is read-only here, so callers using this interface can change the
    /// contact-centre state only through this method.
    /// </summary>
    void ContactCentreConnectionStatusChanged(ContactCentreConnectionStatus newStatus);
}

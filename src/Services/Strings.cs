/*
 * Gathers the app's user-facing text, protocol tokens and log-message fragments as constants,
 * grouped into nested static classes by screen or subject. Most members are compile-time
 * constants. The contact centre name is the exception: it is looked up in the app's local settings
 * on every read. Each text built from that name is a computed property rather than a constant, so
 * a changed setting shows up the next time the text is read. The remaining top-level strings are
 * fragments meant to be joined with values where they are used.
 */
using System;
using System.Collections.Generic;
using Windows.Storage;

namespace ZalsaTor.Services;

public static class Strings
{
    public const string Cancel = "Cancel";
    public const string Close = "Close";
    public const string Yes = "Yes";
    public const string No = "No";
    public const string OK = "OK";
    public const string MethodGet = "GET";
    public const string MethodPost = "POST";
    public const string ContentType = "application/json";
    public const string HeaderAuthorization = "Authorization";
    /// <summary>
    /// Ends in a space so that prefix plus token gives a valid header value; for example, "Bearer "
    /// + "abc" becomes "Bearer abc".
    /// </summary>
    public const string AuthBearer = "Bearer ";
    public const string ExceptionNotAuthentication = "Not authenticated: log in first.";
    /// <summary>
    /// Recomputed on each read with no caching, so every access goes back to local settings through
    /// ResolveContactCentreName.
    /// </summary>
    public static string ContactCentreName => ResolveContactCentreName();

    /// <summary>
    /// Never throws and never returns null, because any failure falls back to the default name.
    /// </summary>
    private static string ResolveContactCentreName()
    {
        try
        {
            // The null-conditional access turns a missing settings container into null at this
            // step instead of an exception.
            ApplicationDataContainer localSettings = ApplicationData.Current?.LocalSettings;
            // Reading Values through IDictionary throws when the key is absent, and the catch
            // below turns that into the default. A null container or a failed cast yields null
            // instead.
            object rawValue = (localSettings?.Values as IDictionary<string, object>)?["ContactCentreName"];
            // Only a string value is used: a stored "North Hub" is returned as is, while a stored
            // number gives null from the cast and so "Contact Centre".
            return rawValue as string ?? "Contact Centre";
        }
        catch
        {
            // Same default as the null case, so callers cannot tell a missing setting from a
            // failed read.
            return "Contact Centre";
        }
    }

    public static class Errors
    {
        /// <summary>
        /// A method because the system name varies per call; for example, "TPP" gives "Connection
        /// to TPP failed 😢".
        /// </summary>
        public static string GARRADEXConnectionFailed(string garradexSystem) { return $"Connection to {garradexSystem} failed 😢"; }
        /// <summary>
        /// These are properties rather than constants because they interpolate the settings-based
        /// name. With a stored name of "North Hub", LoginFailed reads "North Hub Login failed 😢".
        /// </summary>
        public static string ContactCentreConnectionFailed => $"Connection to {ContactCentreName} failed 😢";
        public static string LoginFailed => $"{ContactCentreName} Login failed 😢";
        public static string NoValidDomain => $"{ContactCentreName} Login failed 😢";
        /// <summary>
        /// A true constant, since no part of it comes from settings.
        /// </summary>
        public const string NoPermission = "This user does not have permission to use the app. Please purchase a ZalsaTor bolt on";
    }
    public static class MainWindow
    {
        /// <summary>
        /// Uses the same per-read lookup; for example, it gives "Connect as Contact Centre" when no
        /// name is stored.
        /// </summary>
        public static string ConnectButton => $"Connect as {ContactCentreName}";
        public const string Disconnect = "Disconnect";
        public const string RetryGARRADEX = "Retry";
        public const string Version = "Version";
        public const string CloseConfirmationTitle = "Confirmation";
        public const string CloseConfirmationMessage = "Do you want to close ZalsaTor?";
        public const string ShutdownGARRADEXTitle = "Shutting down...";
        public const string ErrorHandlerTitle = "Shutting down after an error";
        public const string ShutdownGARRADEXCompleteTitle = "Shut down";
        public const string EnterFullPhoneNumber = "Enter the full phone number";
        public const string SaveChanges = "Save changes";
        /// <summary>
        /// Region the full-number dialog parses numbers in.
        /// </summary>
        public const string USA = "US";
        /// <summary>
        /// Key of the status menu item style in App.xaml.
        /// </summary>
        public const string StatusFlyoutItem = "StatusFlyoutItem";
    }
    public static class WebRtc
    {
        public const string ZalsaTor = "ZalsaTor";
        public const string ActiveSessionDetected = "Another active WebRTC session was detected.";
        public const string SelectSessionForCalls = "Select session for calls";
        public const string Continue = "Continue";
        public const string AlreadyActiveTitle = "WebRTC is already active";
        public const string WebBrowser = "Web browser";
        public const string Session = "WebRTC session";
        public const string Preferred = "Preferred";
        public const string NotPreferred = "Not preferred";
        public const string SelectionGroupName = "WebRtcPreference";
        public const string ShortHold = "Short Hold";
        public const string AgentHardphonePreference = "Where should calls ring?";
        public const string AgentHardphonePreferenceText = "Another session can take your calls. Choose it, or put it on a short hold and take calls here.";
        /// <summary>
        /// Agent types of the other WebRTC clients, in the order they are preferred.
        /// </summary>
        public const string CallFlow = "CallFlow";
        public const string CallFlowClient = "CallFlowClient";
        public const string TelephonyInterfaceClient = "TelephonyInterfaceClient";
        public const string PresenceClient = "PresenceClient";
        public const string TelephonyClient = "TelephonyClient";
        public const string Unknown = "Unknown";
        public const string Active = "Active";
        public const string PreferredSuffix = "preferred";
        /// <summary>
        /// Builds on the Session constant, so display id 3 gives "WebRTC session (3)".
        /// </summary>
        public static string SessionWithDisplayId(int displayId) { return $"{Session} ({displayId})"; }
        /// <summary>
        /// Takes any label, so it can wrap the result of SessionWithDisplayId: ("WebRTC session
        /// (3)", "Preferred") gives "WebRTC session (3) (Preferred)".
        /// </summary>
        public static string SessionWithState(string session, string state) { return $"{session} ({state})"; }
    }
    public static class AgentStatus
    {
        public const string Available = "Available";
        public const string Dialling = "Dialling";
        public const string Alerting = "Alerting";
        public const string OnCall = "On Call";
        public const string WrapUp = "Wrap Up";
        public const string Offline = "Offline";
        public const string Unavailable = "Unavailable";
        public const string BreakReasonsStartValue = "On a Break";
    }
    public static class Buttons
    {
        public const string Call = "☏ Call";
        public const string Search = "🔍 Search";
        public const string Hide = "↑ Hide";
    }
    public static class CallStatus
    {
        public const string DiallingContact = "Dialling";
        public const string CallFailed = "Call Failed";
        public const string CallFailedNoPickup = "Call Failed - No Pickup";
        public const string CallFailedBusy = "Call Failed - Busy";
        public const string TapiDeviceBusy = "Busy";
        public const string LineAlerting = "Line Being Called";
        public const string LineOffHook = "Line Off Hook";
        public const string LineBusy = "Line Busy";
        public const string LineDND = "Line DND Set";
    }
    public static class ChannelHandling
    {
        public const string Email = "Handling an Email";
        public const string WorkItem = "Handling a Work Item";
        public const string Chat = "Handling a Chat";
        public const string SMS = "Handling an SMS";
    }
    public static class ConnectionStatus
    {
        public const string Connecting = "Connecting...";
        public const string Connected = "Connected";
        public const string Disconnected = "Disconnected";
        public const string Disconnecting = "Disconnecting...";
        public const string LoginResetRequired = "Login reset required";
        public const string GARRADEXLoginRequired = "GARRADEX login required";
    }
    public static class Teams
    {
        public const string Busy = "Teams: Busy";
        public const string DND = "Teams: DND";
    }

    // GP-system link (EmisComms, TPPComms)
    public const string EMIS = "EMIS";
    public const string EmisOrgTokenKey = "EmisOrgToken";
    /// <summary>
    /// The top-level strings from here on are fragments that carry their own leading or trailing
    /// spaces and punctuation, meant to be joined with values. For example, GetMatchedPatient + "0"
    /// + MatchedPatients + "2" gives "GetMatchedPatient retcode: 0, matched patients: 2".
    /// </summary>
    public const string GP = "GP: ";
    public const string PatientDeceased = "Patient is deceased, DBID: ";
    public const string GetMatchedPatient = "GetMatchedPatient retcode: ";
    public const string MatchedPatients = ", matched patients: ";
    public const string AwaitingAPIGetPAtientAppointment = "Awaiting GetPatientAppointments";
    public const string RetCodeFromGetPatientApp = "retcode from GetPatientAppointments: ";
    public const string Appointments = ", appointments: ";
    public const string GetPatientAppointsFailed = "GetPatientAppointments failed: ";
    /// <summary>
    /// Paired with cannotConvert around the failing text: "Could not convert `" + "abc" + " to an
    /// int" gives "Could not convert `abc to an int".
    /// </summary>
    public const string WarningFormatException = "Could not convert `";
    public const string cannotConvert = " to an int";

    /// <summary>
    /// Stand-ins for the hidden one-letter strings: each hands back its own key.
    /// </summary>
    public static string a => nameof(a);
    public static string b => nameof(b);
    public static string c => nameof(c);
    public static string d => nameof(d);
    public static string e => nameof(e);
    public static string f => nameof(f);
    public static string g => nameof(g);
    public static string h => nameof(h);
    public static string i => nameof(i);
    public static string j => nameof(j);
    public static string k => nameof(k);
    public static string l => nameof(l);
    public static string m => nameof(m);
    public static string n => nameof(n);
    public static string o => nameof(o);
    public static string p => nameof(p);
    public static string q => nameof(q);
    public static string r => nameof(r);
    public static string s => nameof(s);
    public static string y => nameof(y);
}

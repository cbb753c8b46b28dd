/*
 * Defines the numeric agent status codes and turns a code into an icon file name or a short
 * display text. Codes 0 to 6 cover call handling, 50 is dialling a contact, 100 to 111 cover
 * offline, backoff and line or Teams conditions, 151 to 154 cover work on other channels, and 1000
 * and above are break reasons. AgentStateInfo calls both methods with its current value. A new
 * code added here therefore shows as offline.png and Unknown until both switches get a case for
 * it.
 */
using System.Linq;

namespace ZalsaTor.Models.Data
{
    public static class AgentState
    {
        public const int AVAILABLE = 0;
        public const int DIALLING = 1;
        public const int ALERTING = 2;
        public const int ON_CALL = 3;
        public const int WRAP_UP = 4;
        public const int RESERVED_FOR_DIALLING = 5;
        public const int WAIT_FOR_CLASSIFICATION = 6;
        public const int DIALLING_CONTACT = 50;
        public const int OFFLINE = 100;
        public const int UNAVAILABLE = 101;
        public const int BACKOFF_CALL_FAILED = 102;
        public const int BACKOFF_CALL_FAILED_NO_PICKUP = 103;
        public const int BACKOFF_CALL_FAILED_BUSY = 104;
        public const int TAPI_DEVICE_BUSY = 105;
        public const int XSI_LINE_ALERTING = 106;
        public const int XSI_LINE_OFF_HOOK = 107;
        public const int XSI_LINE_BUSY = 108;
        public const int XSI_LINE_DND = 109;
        public const int MS_TEAMS_BUSY = 110;
        public const int MS_TEAMS_DND = 111;
        public const int HANDLING_EMAIL = 151;
        public const int HANDLING_WORK_ITEM = 152;
        public const int HANDLING_CHAT = 153;
        public const int HANDLING_SMS = 154;
        // ALL break reasons have a id of 1001 or more
        public const int BREAK_REASONS_START_VALUE = 1000;

        // The states the view models test, under the codes above.
        public const int LoggedOut = OFFLINE;
        /// <summary>
        /// LoggedIn equals UNAVAILABLE (101), not AVAILABLE (0), so a test against LoggedIn matches
        /// only code 101.
        /// </summary>
        public const int LoggedIn = UNAVAILABLE;
        public const int OnCall = ON_CALL;
        public const int WrapUp = WRAP_UP;
        /// <summary>
        /// WebRtcCall shares the value 1 with DIALLING, and AGENT_STATE_WORK_READY below shares 4
        /// with WrapUp, so neither pair can be told apart at run time.
        /// </summary>
        public const int WebRtcCall = DIALLING;
        public const int AGENT_STATE_WORK_READY = WRAP_UP;
        

        /// <summary>
        /// This method is there for compatibility. New clients should obtain the icon filename
        /// from UGIM.
        /// </summary>
        public static string GetImageFileNameForAgentStatus(int agentstatus)
        {
            // Checked before the switch with a strict comparison: 1001 and above return break.png
            // here, while exactly 1000 falls through to its own case below and gets the same
            // image.
            if (agentstatus > BREAK_REASONS_START_VALUE) return "break.png";
            // Several codes share an image: DIALLING, ALERTING, RESERVED_FOR_DIALLING and
            // DIALLING_CONTACT all give ringing.png, and WRAP_UP and WAIT_FOR_CLASSIFICATION both
            // give woffline.png.
            switch (agentstatus)
            {
                case AVAILABLE:
                    return "active.png";
                case DIALLING:
                case ALERTING:
                    return "ringing.png";
                case ON_CALL:
                    return "call.png";
                case WRAP_UP:
                case WAIT_FOR_CLASSIFICATION:
                    return "woffline.png";
                case RESERVED_FOR_DIALLING:
                    return "ringing.png";
                case DIALLING_CONTACT:
                    return "ringing.png";
                case OFFLINE:
                case UNAVAILABLE:
                case BACKOFF_CALL_FAILED:
                case BACKOFF_CALL_FAILED_NO_PICKUP:
                case BACKOFF_CALL_FAILED_BUSY:
                    return "offline.png";
                case TAPI_DEVICE_BUSY:
                    return "off_hook.png";
                case XSI_LINE_ALERTING:
                    return "xsi_ringing.png";
                case XSI_LINE_OFF_HOOK:
                    return "xsi_on_call.png";
                case XSI_LINE_BUSY:
                    return "off_hook.png";
                case XSI_LINE_DND:
                    return "dnd.png";
                case MS_TEAMS_BUSY:
                    return "off_hook.png";
                case MS_TEAMS_DND:
                    return "dnd.png";
                case HANDLING_EMAIL:
                    return "Email.png";
                case HANDLING_WORK_ITEM:
                    return "WorkItem.png";
                case HANDLING_CHAT:
                    return "Chat_Icon_20.png";
                case BREAK_REASONS_START_VALUE: //Return break image for generic break reason from UGIM.
                    return "break.png";
                case HANDLING_SMS:
                    return "SMS_Icon_20.png";
                // Any code with no case, such as 7, 200 or a negative number, shows as
                // offline.png, so this method never returns null.
                default:
                    return "offline.png";
            }
        }

        public static string GetAgentStatusTextSimple(int agentStateID)
        {
            // The text mapping follows the image switch: RESERVED_FOR_DIALLING shows as Alerting,
            // WAIT_FOR_CLASSIFICATION as Wrap Up and DIALLING_CONTACT as Dialling.
            switch (agentStateID)
            {
                case AVAILABLE: return "Available";
                case DIALLING: return "Dialling";
                case ALERTING: return "Alerting";
                case ON_CALL: return "On Call";
                case WRAP_UP: return "Wrap Up";
                case RESERVED_FOR_DIALLING: return "Alerting";
                case WAIT_FOR_CLASSIFICATION: return "Wrap Up";
                case DIALLING_CONTACT: return "Dialling";
                case OFFLINE: return "Offline";
                case UNAVAILABLE: return "Unavailable";
                case BACKOFF_CALL_FAILED: return "Backoff_call_failed";
                case BACKOFF_CALL_FAILED_NO_PICKUP: return "Backoff_call_failed_no_pickup";
                case BACKOFF_CALL_FAILED_BUSY: return "Backoff_call_failed_busy";
                case TAPI_DEVICE_BUSY: return "Tapi_device_busy";
                case XSI_LINE_ALERTING: return "Line alerting";
                case XSI_LINE_OFF_HOOK: return "Line Off-hook";
                case XSI_LINE_BUSY: return "Line busy";
                case XSI_LINE_DND: return "Line DND";
                case MS_TEAMS_BUSY: return "MS Teams busy";
                case MS_TEAMS_DND: return "MS Teams DND";
                case HANDLING_EMAIL: return "Handling email";
                case HANDLING_WORK_ITEM: return "Handling work item";
                case HANDLING_CHAT: return "Handling chat";
                case HANDLING_SMS: return "Messaging";
                default:
                    // Unlike the image method, the break test here is inclusive, so 1000 and 1005
                    // both give Break, while 200 or -1 give Unknown.
                    if (agentStateID >= BREAK_REASONS_START_VALUE)
                        return "Break";
                    return "Unknown";
            }
        }
    }
}

/*
 * Maps numeric agent states to display text and to icon images from the application's Resources
 * folder. GetImageFileNameForAgentStatus is the one mapping from state to file name. The two
 * setters turn its result into a pack URI and put it on an Image, or on a Button as a new Image. A
 * null file name means no icon, and the setters clear their target instead. Values from 1000 up
 * are break reasons rather than listed states.
 */
using NLog;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ILogger = NLog.ILogger;

namespace ZalsaTor.Services
{
    public static class AgentState
    {
        // 0=AVAILABLE, 1=DIALLING, 2=ALERTING, 3=ON_CALL, 4=WRAP_UP, 5=RESERVED_FOR_DIALLING, 6=WAIT_FOR_CLASSIFICATION, 50=DIALLING_CONTACT, 100=OFFLINE, 101=UNAVAILABLE where current_state_type is LoggedIn (4)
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
        /// <summary>
        /// Break reasons count from here. The icon lookup treats anything above 1000 as a break,
        /// and the text lookup treats 1000 or more as one, so 1003 gives the cafe icon and "On a
        /// Break".
        /// </summary>
        public const int BREAK_REASONS_START_VALUE = 1000;

        /// <summary>
        /// A null file name, returned for OFFLINE and UNAVAILABLE, clears the image rather than
        /// falling back to a default icon.
        /// </summary>
        public static void SetImageForAgentStatus(int agentstatus, Image image)
        {
            // Call the new method to get the image file name
            string fileName = GetImageFileNameForAgentStatus(agentstatus);

            // Check if a file name was retrieved
            if (fileName == null)
            {
                image.Source = null;
                return;
            }

            // Create the Uri with the specific file name
            string imagePath = "pack://application:,,,/Resources/" + fileName;
            // The pack URI resolves to a resource built into the application, so the file names in
            // the switch below must match resources under Resources.
            image.Source = new BitmapImage(new Uri(imagePath));
        }

        public static string GetImageFileNameForAgentStatus(int agentstatus)
        {
            // This test runs before the switch so every break reason above 1000 skips the case
            // list. 1000 itself still reaches its own case, which gives the same icon.
            if (agentstatus > AgentState.BREAK_REASONS_START_VALUE)
                return "local_cafe_indigo_icon.png";

            switch (agentstatus)
            {
                case AgentState.AVAILABLE: return "support_agent_green_icon.png";
                case AgentState.DIALLING: return "arrow_forward_red_icon.png";
                case AgentState.ALERTING: return "arrow_forward_orange_icon.png";
                case AgentState.ON_CALL: return "phone_in_talk_red_icon.png";
                case AgentState.WRAP_UP: return "edit_note_yellow_icon.png";
                case AgentState.WAIT_FOR_CLASSIFICATION: return "edit_note_yellow_icon.png";
                case AgentState.RESERVED_FOR_DIALLING: return "arrow_forward_orange_icon.png";
                case AgentState.DIALLING_CONTACT: return "arrow_forward_red_icon.png";
                // Null is the signal for no icon, and both setters test for it before building a
                // URI.
                case AgentState.OFFLINE: return null;
                case AgentState.UNAVAILABLE: return null;
                case AgentState.BACKOFF_CALL_FAILED: return "block_gray_icon.png";
                case AgentState.BACKOFF_CALL_FAILED_NO_PICKUP: return "block_gray_icon.png";
                case AgentState.BACKOFF_CALL_FAILED_BUSY: return "block_gray_icon.png";
                case AgentState.TAPI_DEVICE_BUSY: return "XSI-line-busy.png";
                case AgentState.XSI_LINE_ALERTING: return "arrow_forward_orange_icon.png";
                case AgentState.XSI_LINE_OFF_HOOK: return "arrow_forward_red_icon.png";
                case AgentState.XSI_LINE_BUSY: return "XSI-line-busy.png";
                case AgentState.XSI_LINE_DND: return "do_not_disturb_gray_icon.png";
                case AgentState.MS_TEAMS_BUSY: return "XSI-line-busy.png";
                case AgentState.MS_TEAMS_DND: return "do_not_disturb_gray_icon.png";
                case AgentState.HANDLING_EMAIL: return "handling-email.png";
                case AgentState.HANDLING_WORK_ITEM: return "handling-work-items.png";
                case AgentState.HANDLING_CHAT: return "handling-chat.png";
                case AgentState.BREAK_REASONS_START_VALUE: return "local_cafe_indigo_icon.png";
                case AgentState.HANDLING_SMS: return "handling-sms.png";

                // Unlisted values up to 1000, such as 7 or 99, get the gray block icon rather than
                // null, so something is still shown.
                default: return "block_gray_icon.png";
            }
        }

        /// <summary>
        /// Takes a long, unlike the icon methods. The logger is used only when the state is not
        /// recognised.
        /// </summary>
        public static string GetAgentStatusText(long agentStateID, ILogger log)
        {
            switch (agentStateID)
            {
                case AgentState.AVAILABLE: return "Available";
                case AgentState.DIALLING: return "Dialling";
                case AgentState.ALERTING: return "Alerting";
                case AgentState.ON_CALL: return "On Call";
                case AgentState.WRAP_UP: return "Wrap Up";
                // WAIT_FOR_CLASSIFICATION shares the "Wrap Up" text with WRAP_UP, as it shares the
                // same icon.
                case AgentState.WAIT_FOR_CLASSIFICATION: return "Wrap Up";
                case AgentState.RESERVED_FOR_DIALLING: return "Dialling";
                case AgentState.DIALLING_CONTACT: return "Dialling";
                case AgentState.OFFLINE: return "Offline";
                case AgentState.UNAVAILABLE: return "Unavailable";
                case AgentState.BACKOFF_CALL_FAILED: return "Call Failed";
                case AgentState.BACKOFF_CALL_FAILED_NO_PICKUP: return "Call Failed";
                case AgentState.BACKOFF_CALL_FAILED_BUSY: return "Call Failed";
                case AgentState.TAPI_DEVICE_BUSY: return "Busy";
                case AgentState.XSI_LINE_ALERTING: return "Line Being Called";
                case AgentState.XSI_LINE_OFF_HOOK: return "Line Off Hook";
                case AgentState.XSI_LINE_BUSY: return "Line Busy";
                case AgentState.XSI_LINE_DND: return "Line DND Set";
                case AgentState.MS_TEAMS_BUSY: return "Teams: Busy";
                case AgentState.MS_TEAMS_DND: return "Teams: DND";
                case AgentState.HANDLING_EMAIL: return "Handling an Email";
                case AgentState.HANDLING_WORK_ITEM: return "Handling a Work Item";
                case AgentState.HANDLING_CHAT: return "Handling a Chat";
                case AgentState.HANDLING_SMS: return "Handling an SMS";
                default:
                    // Here break reasons start at exactly 1000, so both 1000 and 1500 give "On a
                    // Break".
                    if (agentStateID >= AgentState.BREAK_REASONS_START_VALUE)
                        return "On a Break";
                    // Any other unlisted value, such as 7 or -1, is logged as an error and yields
                    // an empty string instead of throwing.
                    log.Error("setAgentState: Unhandled agent state " + agentStateID.ToString());
                    return "";
            }
        }
        
        /// <summary>
        /// Unlike SetImageForAgentStatus, this replaces the button's whole Content, so any text on
        /// the button is lost. A null file name leaves the button empty.
        /// </summary>
        public static void SetImageForAgentStatusButton(int agentstatus, Button button)
        {
            // Get the file name using the EXISTING shared method
            string fileName = GetImageFileNameForAgentStatus(agentstatus);

            // Check if a file name was retrieved
            if (fileName == null)
            {
                button.Content = null;
                return;
            }

            // Create the Uri with the specific file name
            string imagePath = "pack://application:,,,/Resources/" + fileName;


            // A new Image is built on every call and centred vertically inside the button.
            var image = new Image
            {
                Source = new BitmapImage(new Uri(imagePath)),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            button.Content = image;
        }

    }
}

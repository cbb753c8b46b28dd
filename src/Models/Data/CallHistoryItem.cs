using ZalsaTor.Enums;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Represents a call history item with selection and UI support
    /// </summary>
    public class CallHistoryItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Setters for callId, callTimestamp, outcome and callInfo raise no change notification, so
        /// bound text and icons only refresh when the whole item is rebound or when IsSelected
        /// changes.
        /// </summary>
        private string _callId;
        private long _callTimestamp;
        private CallOutcome _outcome;
        private Call _callInfo;

        /// <summary>
        /// Gets or sets the call ID associated with the CallHistoryItem
        /// </summary>
        public string callId
        {
            get => _callId;
            set => _callId = value;
        }
        /// <summary>
        /// Gets or sets the timestamp of the call in unix millisecond format
        /// </summary>
        public long callTimestamp
        {
            get => _callTimestamp;
            set => _callTimestamp = value;
        }
        /// <summary>
        /// Gets or sets the outcome of the call
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public CallOutcome outcome
        {
            get => _outcome;
            set => _outcome = value;
        }

        /// <summary>
        /// The underlying call object containing detailed call information
        /// </summary>
        public Call callInfo
        {
            get => _callInfo;
            set => _callInfo = value;
        }

        private bool _isSelected = false;

        /// <summary>
        /// Gets or sets whether this item is currently selected in the UI
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // Fire property changed events that the UI can bind to
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                    // OutcomeImageForSelection and ForegroundColor are computed from IsSelected,
                    // so they must be notified here too; without these two events the icon and
                    // text colour would stay on their old values after selection changes.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OutcomeImageForSelection)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ForegroundColor)));
                }
            }
        }
      

        /// <summary>
        /// Gets a formatted string representation of the call time, using relative dates (Today/Yesterday) when applicable
        /// </summary>
        public string DisplayCallTime
        {
            get
            {
                // The timestamp is read as Unix milliseconds and converted to local time, so Today
                // and Yesterday are judged against the local calendar date. A timestamp of 0 lands
                // in 1970 and takes the full-date branch.
                DateTime callDateTime = DateTimeOffset.FromUnixTimeMilliseconds(callTimestamp).LocalDateTime;

                if (callDateTime.Date == DateTime.Today)
                {
                    // Today: show "Today 10:44 AM"
                    return $"Today {callDateTime:hh:mm tt}";
                }
                else if (callDateTime.Date == DateTime.Today.AddDays(-1))
                {
                    // Yesterday: show "Yesterday 10:44 AM"
                    return $"Yesterday {callDateTime:hh:mm tt}";
                }
                else
                {
                    // Older dates: time and full date (e.g., "10:44 AM 14/01/2026")
                    return callDateTime.ToString("hh:mm tt d/MM/yyyy");
                }
            }
        }

        /// <summary>
        /// Gets the parsed phone number of the caller with international formatting information
        /// </summary>
        public ParsedPhoneNumber PhoneNumber 
        {
            get
            {
                // A new parsed number is built on every read; a missing callInfo or callerInfo
                // passes null rather than throwing.
                return new ParsedPhoneNumber(callInfo?.callerInfo?.cli, string.Empty);
            }
        }
        /// <summary>
        /// Gets the parsed phone number of the service dialled with international formatting information
        /// </summary>
        public ParsedPhoneNumber ServicePhoneNumber
        {
            get
            {
                return new ParsedPhoneNumber(callInfo?.callerInfo?.ServiceNumber, string.Empty);
            }
        }
        /// <summary>
        /// Gets a formatted display string for the called service number
        /// </summary>
        public string ServiceNumberDisplay
        {
            get 
            {
                // Wraps the local form in brackets, e.g. a Local value of "0123" becomes "(0123)";
                // brackets appear even when the number is missing.
                return $"({ServicePhoneNumber.Local})";
            }
        }
        /// <summary>
        /// Gets the display title, using contact name if available, otherwise the local phone number
        /// </summary>
        public string Title
        {
            get
            {
                // Only a null contact name falls back to the number; an empty name is shown as an
                // empty title.
                return callInfo?.callerInfo?.crmInfo?.contactName ?? PhoneNumber.Local;
            }
        }
        /// <summary>
        /// Gets the image source string path corresponding to the call outcome
        /// </summary>
        public string OutcomeImage 
        {
            get
            {
                // All unanswered and failed outcomes share the missed icon. Unlisted outcomes,
                // including transferred in CallIcon, fall back to the inbound icon.
                switch (this.outcome)
                {
                    case CallOutcome.answered:
                        return "ms-appx:///Assets/Caller_19.png";                      
                    case CallOutcome.noPickup:
                    case CallOutcome.callerCleared:
                    case CallOutcome.outboundNotAnswered:
                    case CallOutcome.failed:
                    case CallOutcome.callbackNotAnswered:
                        return "ms-appx:///Assets/Missed_19.png";
                    case CallOutcome.outboundAnswered:
                        return "ms-appx:///Assets/CallOut_19.png";                       
                    case CallOutcome.transferred:
                        return "ms-appx:///Assets/ForwardedOut_19.png";                        
                    default:
                        return "ms-appx:///Assets/Caller_19.png";
                }
            }
        }
        /// <summary>
        /// Unlisted outcomes yield an empty label rather than the enum name.
        /// </summary>
        public string OutcomeText { 
            get
            {
                switch (this.outcome)
                {
                    case CallOutcome.answered:
                        return "Answered Call";
                    case CallOutcome.noPickup:
                        return "No Answer / Voicemail";
                    case CallOutcome.transferred:
                        return "Transferred Out";
                    case CallOutcome.failed:
                        return "Call Failed";
                    case CallOutcome.callbackNotAnswered:
                        return "Callback No Answer";
                    case CallOutcome.callerCleared:
                        return "Missed Call";
                    case CallOutcome.outboundAnswered:
                        return "Outbound Answered";
                    case CallOutcome.outboundNotAnswered:
                        return "Outbound Not Answered";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Dark variants for the selected state; the grouping of outcomes must stay the same as
        /// OutcomeImage so selecting a row swaps only the shade.
        /// </summary>
        public string OutcomeImageSelected
        {
            get
            {
                switch (this.outcome)
                {
                    case CallOutcome.answered:
                        return "ms-appx:///Assets/Caller_On_Dark_19.png";
                    case CallOutcome.noPickup:
                    case CallOutcome.callerCleared:
                    case CallOutcome.outboundNotAnswered:
                    case CallOutcome.failed:
                    case CallOutcome.callbackNotAnswered:
                        return "ms-appx:///Assets/Missed_On_Dark_19.png";
                    case CallOutcome.outboundAnswered:
                        return "ms-appx:///Assets/CallOut_On_Dark_19.png";
                    case CallOutcome.transferred:
                        return "ms-appx:///Assets/ForwardedOut_On_Dark_19.png";
                    default:
                        return "ms-appx:///Assets/Caller_On_Dark_19.png";
                }
            }
        }
        public string CallIcon
        {
            get
            {
                switch (this.outcome)
                {
                    case CallOutcome.answered:
                        return "ms-appx:///Assets/Call_In_19.png";
                    case CallOutcome.noPickup:
                    case CallOutcome.callerCleared:
                    case CallOutcome.outboundNotAnswered:
                    case CallOutcome.failed:
                    case CallOutcome.callbackNotAnswered:
                        return "ms-appx:///Assets/Call_In_Miss_19.png";
                    case CallOutcome.outboundAnswered:
                        return "ms-appx:///Assets/Call_Out_19.png";
                    default:
                        return "ms-appx:///Assets/Call_In_19.png";
                }
            }
        }
        /// <summary>
        /// Gets the image source for the selection indicator (dark version when selected)
        /// </summary>
        public string OutcomeImageForSelection
        {
            get
            {
                return IsSelected ? OutcomeImageSelected : OutcomeImage;
            }            
            
        }
        /// <summary>
        /// Gets the foreground color for text: white when selected, light gray otherwise
        /// </summary>
        public string ForegroundColor
        {
            get
            {
                // Colours are returned as hex strings for binding.
                return IsSelected ? "#FFFFFF" : "#D9D9D9";
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}

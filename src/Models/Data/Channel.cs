/*
 * Holds a contact channel's availability flag, identifier and queue list for UI binding.
 * PropertyChanged is raised only when available or queues is set to a different value; setting id
 * raises nothing, so anything bound to ChannelLabel sees a new id only when it re-reads the
 * object. ChannelAvailabilityDto carries just the id and the flag. ChannelTypeExtensions.GetLabel
 * maps a ChannelType to the same labels that ChannelLabel returns.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ZalsaTor.Models.Data
{
    /// <summary>
    /// Represents a contact channel type supported by the system
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Channel : INotifyPropertyChanged
    {
        private bool _available;
        private ChannelType _id;
        private List<Queue> _queues;

        /// <summary>
        /// Gets or sets whether this channel is currently available
        /// </summary>
        public bool available
        {
            get => _available;
            set
            {
                // Setting the same value again is a no-op, so bindings are not told about
                // unchanged state.
                if (_available != value)
                {
                    _available = value;
                    OnPropertyChanged(nameof(available));
                }
            }
        }

        /// <summary>
        /// Gets or sets the channel identifier
        /// </summary>
        public ChannelType id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets the human-readable display label for this channel
        /// </summary>
        public string ChannelLabel
        {
            get
            {
                // Unlisted enum values fall back to their member name from ToString, so a new
                // ChannelType still gets a label even if no case is added for it.
                switch (id)
                {
                    case ChannelType.CALLS:
                        return "Calls";
                    case ChannelType.EMAIL:
                        return "Email";
                    case ChannelType.WORK_ITEMS:
                        return "Work Items";
                    case ChannelType.CHAT:
                        return "Chat";
                    case ChannelType.SMS:
                        return "SMS";
                    case ChannelType.PAY_BY_LINK:
                        return "Pay-by-Link";
                    case ChannelType.WHATSAPP:
                        return "WhatsApp";
                    default:
                        return id.ToString();
                }
            }
        }

        /// <summary>
        /// Gets or sets the collection of queues supported by this channel
        /// </summary>
        public List<Queue> queues
        {
            get => _queues;
            set
            {
                // This is a reference comparison: assigning the same list instance raises nothing.
                // Adding or removing items in place also raises nothing, because List<T> does not
                // notify; replace the list to refresh bindings.
                if (_queues != value)
                {
                    _queues = value;
                    OnPropertyChanged(nameof(queues));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// This is the single place that raises PropertyChanged for the available and queues
        /// setters.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Holds only the id and availability pair, with no change notification and no queues.
    /// </summary>
    public class ChannelAvailabilityDto
    {
        public ChannelType id { get; set; }
        public bool available { get; set; }
    }

    public static class ChannelTypeExtensions
    {
        /// <summary>
        /// This switch repeats the one in Channel.ChannelLabel case for case; change both together
        /// so the labels stay identical.
        /// </summary>
        public static string GetLabel(this ChannelType id)
        {
            switch (id)
            {
                case ChannelType.CALLS:
                    return "Calls";
                case ChannelType.EMAIL:
                    return "Email";
                case ChannelType.WORK_ITEMS:
                    return "Work Items";
                case ChannelType.CHAT:
                    return "Chat";
                case ChannelType.SMS:
                    return "SMS";
                case ChannelType.PAY_BY_LINK:
                    return "Pay-by-Link";
                case ChannelType.WHATSAPP:
                    return "WhatsApp";
                default:
                    return id.ToString();
            }
        }
    }

}

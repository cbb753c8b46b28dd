using ZalsaTor.Converters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ZalsaTor.Models.Data
{
    [ExcludeFromCodeCoverage]
    public class Queue : INotifyPropertyChanged
    {
        private int _id;
        /// <summary>
        /// Default type when the incoming data carries none.
        /// </summary>
        private QueueType _type = QueueType.CallQueue;
        private string _name;
        private string _description;
        private List<int> _agentIds;
        /// <summary>
        /// Kept as an int rather than a bool, so any value is taken as it is sent and no mapping to
        /// true or false is done here.
        /// </summary>
        private int _allowOutbound;
        /// <summary>
        /// When the configuration is null, every wrap-up value below reads as 0 and every
        /// classification flag reads as false, so a queue without configuration behaves as having
        /// no wrap-up time and no mandatory classification.
        /// </summary>
        private QueueConfiguration _configuration;
        private bool _available;

        public Queue() { }

        /// <summary>
        /// Internal identification
        /// </summary>
        public int id { get => _id; set => _id = value; }

        /// <summary>
        /// Queue type
        /// </summary>
        public QueueType type { get => _type; set => _type = value; }

        /// <summary>
        /// Queue name
        /// </summary>
        public string name { get => _name; set => _name = value; }

        /// <summary>
        /// Queue description
        /// </summary>
        public string description { get => _description; set => _description = value; }

        /// <summary>
        /// Agents that all the queue has
        /// </summary>
        public List<int> agentIds { get => _agentIds; set => _agentIds = value; }

        /// <summary>
        /// Can make outbound calls using the queue configurations
        /// </summary>
        public int allowOutbound { get => _allowOutbound; set => _allowOutbound = value; }

        /// <summary>
        /// Queue configurations
        /// </summary>
        [JsonProperty("configuration")]
        [JsonConverter(typeof(QueueConfigurationConverter))]
        public QueueConfiguration Configuration { get => _configuration; set => _configuration = value; }

        /// <summary>
        /// Inbound wrap up time
        /// </summary>
        public int inboundWrapup => Configuration?.InboundCallWrapUpTimeout ?? 0;

        /// <summary>
        /// Inbound wrap up increment
        /// </summary>
        public int inboundWrapIncement => Configuration?.InboundCallWrapUpExtensionTime ?? 0;

        /// <summary>
        /// Inbound wrap up extension limit time
        /// </summary>
        public int inboundWrapExtensionLimit => Configuration?.InboundCallWrapUpExtensionTimeLimit ?? 0;

        /// <summary>
        /// Outbound wrap up time
        /// </summary>
        public int outboundWrapup => Configuration?.OutboundCallWrapUpTimeout ?? 0;

        /// <summary>
        /// Outbound wrap up increment
        /// </summary>
        public int outboundWrapIncement => Configuration?.OutboundCallWrapUpExtensionTime ?? 0;

        /// <summary>
        /// Outbound wrap up extension limit time
        /// </summary>
        public int outboundWrapExtensionLimit => Configuration?.OutboundCallWrapUpExtensionTimeLimit ?? 0;

        /// <summary>
        /// Mandatory classification enabled or not
        /// </summary>
        public bool mandatoryClassification => Configuration?.MandatoryClassification ?? false;

        /// <summary>
        /// Mandatory second classification enabled
        /// </summary>
        public bool mandatorySecondClassification => Configuration?.MandatorySecondClassification ?? false;

        /// <summary>
        /// Second classification enabled or not
        /// </summary>
        public bool secondClassification => Configuration?.EnabledSecondClassification ?? false;

        /// <summary>
        /// Queue availability
        /// </summary>
        public bool available 
        { 
            get => _available;
            set
            {
                // Only a real change is reported, so setting the same value again neither raises
                // PropertyChanged nor refreshes bound UI.
                if (_available != value)
                {
                    _available = value;
                    // Raise only after the field is stored, so handlers that read available see
                    // the new value rather than the old one.
                    OnPropertyChanged(nameof(available));
                }
            }
        }

        /// <summary>
        /// Only available raises this event; changes to name, type, agentIds or Configuration are
        /// not reported, so bindings to those values show whatever was set when they were first
        /// read.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The handler is read once, so removing the last subscriber at the same moment cannot
            // leave a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

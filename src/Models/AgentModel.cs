/*
 * Gathers the signed-in agent's live state for the UI: name, current AgentStateInfo, selectable
 * status items, contact method, queues, SMS addresses, queues and templates, call history,
 * channels and call classifications. The setters of agentState, agentname, StatusItems,
 * ContactMethod, myChannels and CallClassifications raise PropertyChanged so bindings refresh. The
 * remaining properties are plain storage, so assigning a new list to them is not announced and
 * views must read them again. Every collection starts empty except myQueues and channelQueues,
 * which stay null until assigned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using ZalsaTor.Models.Data;
using System.ComponentModel;
using Microsoft.UI.Xaml.Media.Imaging;
using ZalsaTor.Enums;
using SIPSorcery.Net;
using System.Runtime.CompilerServices;

namespace ZalsaTor.Models
{
    public class AgentModel : INotifyPropertyChanged
    {
    /// <summary>
    /// States in which a logged-in agent counts as available; their values are the agent state
    /// codes they are compared with.
    /// </summary>
    public enum AgentStateEnum
    {
        /// <summary>
        /// Members carry implicit values counting from 0 in declaration order, so Available is 0,
        /// NotReady is 10 and OutboundOffhook is 20.
        /// </summary>
        Available, LoggedIn, Receiving, Ready, Connected, Established, Initiated, ACWork, Complete, Connect,
        NotReady, ContactDnd, AfterCallWork, LogoutHandoff, ACWorkUntilLogout, WrapUp, OutboundNotListed,
        Preview, OutboundRequested, OutboundMalfunctioning, OutboundOffhook
    }

    private string _agentname;
    /// <summary>
    /// Starts as a fresh AgentStateInfo, whose default value is AgentState.OFFLINE (100), so a new
    /// model reads as Offline before any state is assigned.
    /// </summary>
    private AgentStateInfo _agentState = new ZalsaTor.Models.Data.AgentStateInfo();
    private ObservableCollection<AgentStatusItem> _statusItems = new ObservableCollection<AgentStatusItem>();

    private ContactMethod _contactMethod;

    /// <summary>
    /// Assigning a new instance raises agentState, not Value; handlers attached to the old
    /// AgentStateInfo's own PropertyChanged keep listening to that old object.
    /// </summary>
    public AgentStateInfo agentState
    {
        get => _agentState;
        set
        {
            if (_agentState != value)
            {
                _agentState = value;
                OnPropertyChanged(nameof(agentState));
            }
        }
    }  

    public string agentname
    {
        get => _agentname;
        set
        {
            if (_agentname != value)
            {
                _agentname = value;
                OnPropertyChanged(nameof(agentname));
            }
        }
    }

        private bool _autoAnswer;
        /// <summary>
        /// Stored without notification, so a bound toggle does not refresh when code changes this
        /// value.
        /// </summary>
        public bool AutoAnswer
        {
            get => _autoAnswer;
            set
            {
                _autoAnswer = value;
            }
        }

    public ObservableCollection <AgentStatusItem> StatusItems
    {
        get => _statusItems;
        set
        {
            if (_statusItems != value)
            {
                _statusItems = value;
                OnPropertyChanged(nameof(StatusItems));
            }
        }
    }

    public ContactMethod ContactMethod
    {
        get => _contactMethod;
        set
        {
            if (_contactMethod != value)
            {
                _contactMethod = value;
                OnPropertyChanged(nameof(ContactMethod));
            }
        }
    }
     
    /// <summary>
    /// Null until assigned, so readers must check for null before iterating.
    /// </summary>
    private List<Queue> _myQueues;
    public List<Queue> myQueues
    {
        get => _myQueues;
        set
        {
            _myQueues = value;
        }
    }

    private List<Queue> _channelQueues;
    public List<Queue> channelQueues
    {
        get => _channelQueues;
        set
        {
            _channelQueues = value;
        }
    }

    private List<SMSOriginationAddress> _SmsOriginationAddresses = new List<SMSOriginationAddress>();
    public List<SMSOriginationAddress> SmsOriginationAddresses
    {
        get => _SmsOriginationAddresses;
        set => _SmsOriginationAddresses = value;
    }

    private List<SMSQueue> _SmsQueues = new List<SMSQueue>();
    public List<SMSQueue> SmsQueues
    {
        get => _SmsQueues;
        set => _SmsQueues = value;
    }

    private List<TextBlock> _SmsTemplates = new List<TextBlock>();
    public List<TextBlock> SmsTemplates
    {
        get => _SmsTemplates;
        set => _SmsTemplates = value;
    }


    /// <summary>
    /// Adding or removing items raises the collection's own change events, but assigning a whole
    /// new collection here is not announced.
    /// </summary>
    private ObservableCollection<CallHistoryItem> _callHistory = new ObservableCollection<CallHistoryItem>();
    public ObservableCollection<CallHistoryItem> callHistory
    {
        get => _callHistory;
        set => _callHistory = value;
    }


    private ObservableCollection<Channel> _myChannels = new ObservableCollection<Channel>();
    public ObservableCollection<Channel> myChannels
    {
        get => _myChannels;
        set 
        {
            if (_myChannels != value)
            {
                _myChannels = value;
                OnPropertyChanged(nameof(myChannels));
            }
        }
    }


    private ObservableCollection<ClassificationData>_CallClassifications = new ObservableCollection<ClassificationData>();
    public ObservableCollection<ClassificationData> CallClassifications
    {
        get => _CallClassifications;
        // Unlike the other notifying setters this one has no equality check, so even assigning the
        // same collection raises CallClassifications again.
        set
        {
            _CallClassifications=value;
            OnPropertyChanged(nameof(CallClassifications));
        }
    }
    public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
